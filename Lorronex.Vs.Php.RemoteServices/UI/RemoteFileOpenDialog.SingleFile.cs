/*
 * Shows a dialog for picking a remote file, directory or either, through an FTP connection the
 * caller passes in. The constructor saves the connection's current server directory, moves it to
 * the requested one and binds the list control to it; OnFormClosed puts the old directory back.
 * List selections and typed text both update the directory and fileName fields, with text changes
 * also flowing through the text box's TextChanged handler. OK asks the server whether the chosen
 * path exists before closing with DialogResult.OK, after which FileName and Directory hold the
 * result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ftp.Forms;
using Lorronex.Vs.Php.RemoteServices.Plugins;
using Lorronex.Vs.Php.RemoteServices.UI.Properties;

namespace Lorronex.Vs.Php.RemoteServices.UI
{
	public class RemoteFileOpenDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox fileNameTextBox;
		private System.Windows.Forms.ComboBox fileTypeComboBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private FTPRemoteFileList remoteFileList;

		private BasicServer server;
		private EnterpriseDT.Net.Ftp.SecureFTPConnection exFTPConnection;
		/// <summary>
		/// Server directory of the connection at construction, restored when the form closes.
		/// </summary>
		private string old_directory;
		private string directory;
		/// <summary>
		/// Joined with directory by FileName, with server.GetSlash() between them.
		/// </summary>
		private string fileName;
		private bool selectDir;
		private bool selectFile;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteFileOpenDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.fileNameTextBox = new System.Windows.Forms.TextBox();
			this.fileTypeComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.remoteFileList = new EnterpriseDT.Net.Ftp.Forms.FTPRemoteFileList();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// fileNameTextBox
			// 
			this.fileNameTextBox.AccessibleDescription = null;
			this.fileNameTextBox.AccessibleName = null;
			resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
			this.fileNameTextBox.BackgroundImage = null;
			this.fileNameTextBox.Font = null;
			this.fileNameTextBox.Name = "fileNameTextBox";
			this.fileNameTextBox.TextChanged += new System.EventHandler(this.fileNameTextBox_TextChanged);
			// 
			// fileTypeComboBox
			// 
			this.fileTypeComboBox.AccessibleDescription = null;
			this.fileTypeComboBox.AccessibleName = null;
			resources.ApplyResources(this.fileTypeComboBox, "fileTypeComboBox");
			this.fileTypeComboBox.BackgroundImage = null;
			this.fileTypeComboBox.Font = null;
			this.fileTypeComboBox.FormattingEnabled = true;
			this.fileTypeComboBox.Name = "fileTypeComboBox";
			this.fileTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.fileTypeComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// okButton
			// 
			this.okButton.AccessibleDescription = null;
			this.okButton.AccessibleName = null;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.BackgroundImage = null;
			this.okButton.Font = null;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.AccessibleDescription = null;
			this.cancelButton.AccessibleName = null;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.BackgroundImage = null;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Font = null;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// remoteFileList
			// 
			this.remoteFileList.AccessibleDescription = null;
			this.remoteFileList.AccessibleName = null;
			this.remoteFileList.AllowContextMenu = false;
			this.remoteFileList.AllowCreateDirectory = false;
			this.remoteFileList.AllowDelete = false;
			this.remoteFileList.AllowDownload = false;
			this.remoteFileList.AllowDrop = true;
			this.remoteFileList.AllowRename = false;
			this.remoteFileList.AllowUpload = false;
			resources.ApplyResources(this.remoteFileList, "remoteFileList");
			this.remoteFileList.BackgroundImage = null;
			this.remoteFileList.ColumnDate.Text = resources.GetString("remoteFileList.ColumnDate.Text");
			this.remoteFileList.ColumnDate.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("remoteFileList.ColumnDate.TextAlign")));
			this.remoteFileList.ColumnDate.Width = ((int)(resources.GetObject("remoteFileList.ColumnDate.Width")));
			this.remoteFileList.ColumnName.Text = resources.GetString("remoteFileList.ColumnName.Text");
			this.remoteFileList.ColumnName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("remoteFileList.ColumnName.TextAlign")));
			this.remoteFileList.ColumnName.Width = ((int)(resources.GetObject("remoteFileList.ColumnName.Width")));
			this.remoteFileList.ColumnSize.Text = resources.GetString("remoteFileList.ColumnSize.Text");
			this.remoteFileList.ColumnSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("remoteFileList.ColumnSize.TextAlign")));
			this.remoteFileList.ColumnSize.Width = ((int)(resources.GetObject("remoteFileList.ColumnSize.Width")));
			this.remoteFileList.DirectoryLabel.AccessibleDescription = null;
			this.remoteFileList.DirectoryLabel.AccessibleName = null;
			this.remoteFileList.DirectoryLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("remoteFileList.DirectoryLabel.Anchor")));
			this.remoteFileList.DirectoryLabel.AutoSize = ((bool)(resources.GetObject("remoteFileList.DirectoryLabel.AutoSize")));
			this.remoteFileList.DirectoryLabel.BackgroundImageLayout = ((System.Windows.Forms.ImageLayout)(resources.GetObject("remoteFileList.DirectoryLabel.BackgroundImageLayout")));
			this.remoteFileList.DirectoryLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteFileList.DirectoryLabel.Dock")));
			this.remoteFileList.DirectoryLabel.Font = null;
			this.remoteFileList.DirectoryLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("remoteFileList.DirectoryLabel.ImageAlign")));
			this.remoteFileList.DirectoryLabel.ImageIndex = ((int)(resources.GetObject("remoteFileList.DirectoryLabel.ImageIndex")));
			this.remoteFileList.DirectoryLabel.ImageKey = resources.GetString("remoteFileList.DirectoryLabel.ImageKey");
			this.remoteFileList.DirectoryLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("remoteFileList.DirectoryLabel.ImeMode")));
			this.remoteFileList.DirectoryLabel.Location = ((System.Drawing.Point)(resources.GetObject("remoteFileList.DirectoryLabel.Location")));
			this.remoteFileList.DirectoryLabel.Name = "DirectoryLabel";
			this.remoteFileList.DirectoryLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("remoteFileList.DirectoryLabel.RightToLeft")));
			this.remoteFileList.DirectoryLabel.Size = ((System.Drawing.Size)(resources.GetObject("remoteFileList.DirectoryLabel.Size")));
			this.remoteFileList.DirectoryLabel.TabIndex = ((int)(resources.GetObject("remoteFileList.DirectoryLabel.TabIndex")));
			this.remoteFileList.DirectoryLabel.Text = resources.GetString("remoteFileList.DirectoryLabel.Text");
			this.remoteFileList.DirectoryLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("remoteFileList.DirectoryLabel.TextAlign")));
			this.remoteFileList.DirectoryPanel.AccessibleDescription = null;
			this.remoteFileList.DirectoryPanel.AccessibleName = null;
			this.remoteFileList.DirectoryPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("remoteFileList.DirectoryPanel.Anchor")));
			this.remoteFileList.DirectoryPanel.AutoScroll = ((bool)(resources.GetObject("remoteFileList.DirectoryPanel.AutoScroll")));
			this.remoteFileList.DirectoryPanel.AutoSize = ((bool)(resources.GetObject("remoteFileList.DirectoryPanel.AutoSize")));
			this.remoteFileList.DirectoryPanel.AutoSizeMode = ((System.Windows.Forms.AutoSizeMode)(resources.GetObject("remoteFileList.DirectoryPanel.AutoSizeMode")));
			this.remoteFileList.DirectoryPanel.BackgroundImage = null;
			this.remoteFileList.DirectoryPanel.BackgroundImageLayout = ((System.Windows.Forms.ImageLayout)(resources.GetObject("remoteFileList.DirectoryPanel.BackgroundImageLayout")));
			this.remoteFileList.DirectoryPanel.Controls.Add(this.remoteFileList.DirectoryTextBox);
			this.remoteFileList.DirectoryPanel.Controls.Add(this.remoteFileList.DirectoryLabel);
			this.remoteFileList.DirectoryPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteFileList.DirectoryPanel.Dock")));
			this.remoteFileList.DirectoryPanel.Font = null;
			this.remoteFileList.DirectoryPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("remoteFileList.DirectoryPanel.ImeMode")));
			this.remoteFileList.DirectoryPanel.Location = ((System.Drawing.Point)(resources.GetObject("remoteFileList.DirectoryPanel.Location")));
			this.remoteFileList.DirectoryPanel.Name = "DirectoryPanel";
			this.remoteFileList.DirectoryPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("remoteFileList.DirectoryPanel.RightToLeft")));
			this.remoteFileList.DirectoryPanel.Size = ((System.Drawing.Size)(resources.GetObject("remoteFileList.DirectoryPanel.Size")));
			this.remoteFileList.DirectoryPanel.TabIndex = ((int)(resources.GetObject("remoteFileList.DirectoryPanel.TabIndex")));
			this.remoteFileList.DirectoryPanelVisible = true;
			this.remoteFileList.DirectoryTextBox.AccessibleDescription = null;
			this.remoteFileList.DirectoryTextBox.AccessibleName = null;
			this.remoteFileList.DirectoryTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("remoteFileList.DirectoryTextBox.Anchor")));
			this.remoteFileList.DirectoryTextBox.BackgroundImage = null;
			this.remoteFileList.DirectoryTextBox.BackgroundImageLayout = ((System.Windows.Forms.ImageLayout)(resources.GetObject("remoteFileList.DirectoryTextBox.BackgroundImageLayout")));
			this.remoteFileList.DirectoryTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteFileList.DirectoryTextBox.Dock")));
			this.remoteFileList.DirectoryTextBox.Font = null;
			this.remoteFileList.DirectoryTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("remoteFileList.DirectoryTextBox.ImeMode")));
			this.remoteFileList.DirectoryTextBox.Location = ((System.Drawing.Point)(resources.GetObject("remoteFileList.DirectoryTextBox.Location")));
			this.remoteFileList.DirectoryTextBox.MaxLength = ((int)(resources.GetObject("remoteFileList.DirectoryTextBox.MaxLength")));
			this.remoteFileList.DirectoryTextBox.Multiline = ((bool)(resources.GetObject("remoteFileList.DirectoryTextBox.Multiline")));
			this.remoteFileList.DirectoryTextBox.Name = "DirectoryTextBox";
			this.remoteFileList.DirectoryTextBox.PasswordChar = ((char)(resources.GetObject("remoteFileList.DirectoryTextBox.PasswordChar")));
			this.remoteFileList.DirectoryTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("remoteFileList.DirectoryTextBox.RightToLeft")));
			this.remoteFileList.DirectoryTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("remoteFileList.DirectoryTextBox.ScrollBars")));
			this.remoteFileList.DirectoryTextBox.Size = ((System.Drawing.Size)(resources.GetObject("remoteFileList.DirectoryTextBox.Size")));
			this.remoteFileList.DirectoryTextBox.TabIndex = ((int)(resources.GetObject("remoteFileList.DirectoryTextBox.TabIndex")));
			this.remoteFileList.DirectoryTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("remoteFileList.DirectoryTextBox.TextAlign")));
			this.remoteFileList.DirectoryTextBox.WordWrap = ((bool)(resources.GetObject("remoteFileList.DirectoryTextBox.WordWrap")));
			this.remoteFileList.Font = null;
			this.remoteFileList.ListBackColor = System.Drawing.SystemColors.Window;
			this.remoteFileList.MenuItemCreateDirectory.Enabled = ((bool)(resources.GetObject("remoteFileList.MenuItemCreateDirectory.Enabled")));
			this.remoteFileList.MenuItemCreateDirectory.Index = 3;
			this.remoteFileList.MenuItemCreateDirectory.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("remoteFileList.MenuItemCreateDirectory.Shortcut")));
			this.remoteFileList.MenuItemCreateDirectory.ShowShortcut = ((bool)(resources.GetObject("remoteFileList.MenuItemCreateDirectory.ShowShortcut")));
			this.remoteFileList.MenuItemCreateDirectory.Text = resources.GetString("remoteFileList.MenuItemCreateDirectory.Text");
			this.remoteFileList.MenuItemCreateDirectory.Visible = ((bool)(resources.GetObject("remoteFileList.MenuItemCreateDirectory.Visible")));
			this.remoteFileList.MenuItemDelete.Enabled = ((bool)(resources.GetObject("remoteFileList.MenuItemDelete.Enabled")));
			this.remoteFileList.MenuItemDelete.Index = 2;
			this.remoteFileList.MenuItemDelete.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("remoteFileList.MenuItemDelete.Shortcut")));
			this.remoteFileList.MenuItemDelete.ShowShortcut = ((bool)(resources.GetObject("remoteFileList.MenuItemDelete.ShowShortcut")));
			this.remoteFileList.MenuItemDelete.Text = resources.GetString("remoteFileList.MenuItemDelete.Text");
			this.remoteFileList.MenuItemDelete.Visible = ((bool)(resources.GetObject("remoteFileList.MenuItemDelete.Visible")));
			this.remoteFileList.MenuItemDownload.Enabled = ((bool)(resources.GetObject("remoteFileList.MenuItemDownload.Enabled")));
			this.remoteFileList.MenuItemDownload.Index = 0;
			this.remoteFileList.MenuItemDownload.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("remoteFileList.MenuItemDownload.Shortcut")));
			this.remoteFileList.MenuItemDownload.ShowShortcut = ((bool)(resources.GetObject("remoteFileList.MenuItemDownload.ShowShortcut")));
			this.remoteFileList.MenuItemDownload.Text = resources.GetString("remoteFileList.MenuItemDownload.Text");
			this.remoteFileList.MenuItemDownload.Visible = ((bool)(resources.GetObject("remoteFileList.MenuItemDownload.Visible")));
			this.remoteFileList.MenuItemRename.Enabled = ((bool)(resources.GetObject("remoteFileList.MenuItemRename.Enabled")));
			this.remoteFileList.MenuItemRename.Index = 1;
			this.remoteFileList.MenuItemRename.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("remoteFileList.MenuItemRename.Shortcut")));
			this.remoteFileList.MenuItemRename.ShowShortcut = ((bool)(resources.GetObject("remoteFileList.MenuItemRename.ShowShortcut")));
			this.remoteFileList.MenuItemRename.Text = resources.GetString("remoteFileList.MenuItemRename.Text");
			this.remoteFileList.MenuItemRename.Visible = ((bool)(resources.GetObject("remoteFileList.MenuItemRename.Visible")));
			this.remoteFileList.MenuItemUpload.Enabled = ((bool)(resources.GetObject("remoteFileList.MenuItemUpload.Enabled")));
			this.remoteFileList.MenuItemUpload.Index = -1;
			this.remoteFileList.MenuItemUpload.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("remoteFileList.MenuItemUpload.Shortcut")));
			this.remoteFileList.MenuItemUpload.ShowShortcut = ((bool)(resources.GetObject("remoteFileList.MenuItemUpload.ShowShortcut")));
			this.remoteFileList.MenuItemUpload.Text = resources.GetString("remoteFileList.MenuItemUpload.Text");
			this.remoteFileList.MenuItemUpload.Visible = ((bool)(resources.GetObject("remoteFileList.MenuItemUpload.Visible")));
			this.remoteFileList.Name = "remoteFileList";
			this.remoteFileList.PromptOnDelete = true;
			this.remoteFileList.ReadOnly = true;
			this.remoteFileList.Sorting = System.Windows.Forms.SortOrder.None;
			this.remoteFileList.SelectedIndexChanged += new System.EventHandler(this.ftpRemoteFileList1_SelectedIndexChanged);
			// 
			// RemoteFileOpenDialog
			// 
			this.AcceptButton = this.okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.remoteFileList);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.fileTypeComboBox);
			this.Controls.Add(this.fileNameTextBox);
			this.Controls.Add(this.label1);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemoteFileOpenDialog";
			this.ShowIcon = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public RemoteFileOpenDialog(BasicServer server, 
			EnterpriseDT.Net.Ftp.SecureFTPConnection conn, 
			string directory, 
			bool selectDir,
			bool selectFile)
		{
			this.server = server;
			this.selectDir = selectDir;
			this.selectFile = selectFile;

			exFTPConnection = conn;

			old_directory = exFTPConnection.ServerDirectory; 
			exFTPConnection.ServerDirectory = directory;
			// A name typed before any entry is picked is taken from this directory.
			this.directory = exFTPConnection.ServerDirectory;

			InitializeComponent();

			// At least one mode must be on; with both false the constructor throws after the
			// controls are built.
			if(selectFile == true && selectDir == true) Text = Resources.OpenRemoteFileDir;
			else if(selectFile == true) Text = Resources.OpenRemoteFile;
			else if(selectDir == true) Text = Resources.OpenRemoteDir;
			else
			{
				System.Diagnostics.Trace.WriteLine("RemoteFile and RemoteDir can not be false");
				throw new Exception("RemoteFile and RemoteDir can not be false");
			}

			// The list shows the connection's current directory, which the lines above already
			// moved to the requested one.
			this.remoteFileList.Connection = exFTPConnection;

			fileTypeComboBox.Items.Add("All files (*.*)");

			// Single selection keeps FocusedFile the only chosen entry.
			remoteFileList.MultiSelect = false;
		}

		public string FileName
		{
			get {return directory + server.GetSlash() + fileName;}
		}
		public string Directory
		{
			get{return directory;}
		}

		/// <summary>
		/// Setting fileNameTextBox.Text below raises TextChanged when the text differs, which
		/// copies the text into fileName and, in directory-only mode, rebuilds directory from it.
		/// </summary>
		private void ftpRemoteFileList1_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if(remoteFileList.FocusedFile == null) return;
				if(remoteFileList.FocusedFile.FileInfo.Dir == false)
				{
					if(selectFile == true)
					{
						fileName = remoteFileList.FocusedFile.FileInfo.Name;
						directory = exFTPConnection.ServerDirectory; 					
					
						this.fileNameTextBox.Text = fileName;
					}
					else
					{
						fileName = null;
						directory = exFTPConnection.ServerDirectory; 					
					
						this.fileNameTextBox.Text = "";
					}
				}
				else
				{
					if(selectDir == true)
					{
						// The ".." entry never becomes the result; it only clears the typed name.
						if(remoteFileList.FocusedFile.FileInfo.Name != "..")
						{
							fileName = remoteFileList.FocusedFile.FileInfo.Name;
							// A chosen folder is folded into directory, so Directory names the
							// folder itself rather than its parent.
							directory = exFTPConnection.ServerDirectory + server.GetSlash() + fileName;
							this.fileNameTextBox.Text = fileName;
						}
						else
						{
							this.fileNameTextBox.Text = "";					
						}
					}
					else
					{
						fileName = null;
						directory = exFTPConnection.ServerDirectory;
						this.fileNameTextBox.Text = "";					
					}
				}				
			}
			catch (Exception ex)
			{
				// Errors are shown to the user instead of escaping the event handler.
				MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void fileTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Reloads the listing from the connection.
				remoteFileList.RefreshFileList();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// The file check runs first; in combined mode a path that is not a file falls through
			// to the directory check.
			if(selectFile == true && fileName != null && server.FileExists(FileName, true))
			{
				DialogResult = DialogResult.OK;
				Close();
				return;
			}
			if(selectDir == true && directory != null && server.DirectoryExists(Directory, true))
			{
				DialogResult = DialogResult.OK;			
				Close();
				return;
			}

			// In combined mode, when neither check passes, both messages are shown one after the
			// other and the dialog stays open.
			if(selectFile == true) MessageBox.Show("File does not exist on the server");
			if(selectDir == true) MessageBox.Show("Directory does not exist on the server");
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Closes with Cancel, so OnFormClosed still restores the connection's directory.
			DialogResult = DialogResult.Cancel;
			Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The caller's connection goes back to the directory it had before the dialog.
			exFTPConnection.ServerDirectory = old_directory;
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Typed text replaces fileName but leaves directory as last selected, so OK checks that
		/// name in that directory. In directory-only mode the text names a folder of the current
		/// directory.
		/// </summary>
		private void fileNameTextBox_TextChanged(object sender, System.EventArgs e)
		{
			fileName = fileNameTextBox.Text;
			if(selectDir == true && selectFile == false && fileName.Length > 0)
				directory = exFTPConnection.ServerDirectory + server.GetSlash() + fileName;
			// OK stays disabled while no name is typed or selected.
			okButton.Enabled = (fileNameTextBox.Text != null && fileNameTextBox.Text.Length > 0);
		}
	}
}
