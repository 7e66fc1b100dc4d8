namespace Lorronex.Vs.Php.RemoteServices.UI
{
    partial class RemoteFileOpenDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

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
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // fileNameTextBox
            // 
            resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.TextChanged += new System.EventHandler(this.fileNameTextBox_TextChanged);
            // 
            // fileTypeComboBox
            // 
            resources.ApplyResources(this.fileTypeComboBox, "fileTypeComboBox");
            this.fileTypeComboBox.FormattingEnabled = true;
            this.fileTypeComboBox.Name = "fileTypeComboBox";
            this.fileTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.fileTypeComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // remoteFileList
            // 
            this.remoteFileList.AllowContextMenu = false;
            this.remoteFileList.AllowCreateDirectory = false;
            this.remoteFileList.AllowDelete = false;
            this.remoteFileList.AllowDownload = false;
            this.remoteFileList.AllowDrop = true;
            this.remoteFileList.AllowRename = false;
            this.remoteFileList.AllowUpload = false;
            resources.ApplyResources(this.remoteFileList, "remoteFileList");
            this.remoteFileList.ColumnDate.DisplayIndex = ((int)(resources.GetObject("remoteFileList.ColumnDate.DisplayIndex")));
            this.remoteFileList.ColumnDate.Text = resources.GetString("remoteFileList.ColumnDate.Text");
            this.remoteFileList.ColumnDate.Width = ((int)(resources.GetObject("remoteFileList.ColumnDate.Width")));
            this.remoteFileList.ColumnName.DisplayIndex = ((int)(resources.GetObject("remoteFileList.ColumnName.DisplayIndex")));
            this.remoteFileList.ColumnName.Text = resources.GetString("remoteFileList.ColumnName.Text");
            this.remoteFileList.ColumnName.Width = ((int)(resources.GetObject("remoteFileList.ColumnName.Width")));
            this.remoteFileList.ColumnSize.DisplayIndex = ((int)(resources.GetObject("remoteFileList.ColumnSize.DisplayIndex")));
            this.remoteFileList.ColumnSize.Text = resources.GetString("remoteFileList.ColumnSize.Text");
            this.remoteFileList.ColumnSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("remoteFileList.ColumnSize.TextAlign")));
            // 
            // remoteFileList.DirectoryLabel
            // 
            this.remoteFileList.DirectoryLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteFileList.DirectoryLabel.Dock")));
            this.remoteFileList.DirectoryLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("remoteFileList.DirectoryLabel.ImeMode")));
            this.remoteFileList.DirectoryLabel.Location = ((System.Drawing.Point)(resources.GetObject("remoteFileList.DirectoryLabel.Location")));
            this.remoteFileList.DirectoryLabel.Name = "DirectoryLabel";
            this.remoteFileList.DirectoryLabel.Size = ((System.Drawing.Size)(resources.GetObject("remoteFileList.DirectoryLabel.Size")));
            this.remoteFileList.DirectoryLabel.TabIndex = ((int)(resources.GetObject("remoteFileList.DirectoryLabel.TabIndex")));
            this.remoteFileList.DirectoryLabel.Text = resources.GetString("remoteFileList.DirectoryLabel.Text");
            this.remoteFileList.DirectoryLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("remoteFileList.DirectoryLabel.TextAlign")));
            // 
            // remoteFileList.DirectoryPanel
            // 
            this.remoteFileList.DirectoryPanel.Controls.Add(this.remoteFileList.DirectoryTextBox);
            this.remoteFileList.DirectoryPanel.Controls.Add(this.remoteFileList.DirectoryLabel);
            this.remoteFileList.DirectoryPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteFileList.DirectoryPanel.Dock")));
            this.remoteFileList.DirectoryPanel.Location = ((System.Drawing.Point)(resources.GetObject("remoteFileList.DirectoryPanel.Location")));
            this.remoteFileList.DirectoryPanel.Name = "DirectoryPanel";
            this.remoteFileList.DirectoryPanel.Size = ((System.Drawing.Size)(resources.GetObject("remoteFileList.DirectoryPanel.Size")));
            this.remoteFileList.DirectoryPanel.TabIndex = ((int)(resources.GetObject("remoteFileList.DirectoryPanel.TabIndex")));
            this.remoteFileList.DirectoryPanelVisible = true;
            this.remoteFileList.ListBackColor = System.Drawing.SystemColors.Window;
            // 
            // remoteFileList menu items
            // 
            this.remoteFileList.MenuItemCreateDirectory.Index = 3;
            this.remoteFileList.MenuItemCreateDirectory.Text = resources.GetString("remoteFileList.MenuItemCreateDirectory.Text");
            this.remoteFileList.MenuItemDelete.Index = 2;
            this.remoteFileList.MenuItemDelete.Text = resources.GetString("remoteFileList.MenuItemDelete.Text");
            this.remoteFileList.MenuItemDownload.Index = 0;
            this.remoteFileList.MenuItemDownload.Text = resources.GetString("remoteFileList.MenuItemDownload.Text");
            this.remoteFileList.MenuItemRename.Index = 1;
            this.remoteFileList.MenuItemRename.Text = resources.GetString("remoteFileList.MenuItemRename.Text");
            this.remoteFileList.MenuItemUpload.Index = -1;
            this.remoteFileList.MenuItemUpload.Text = resources.GetString("remoteFileList.MenuItemUpload.Text");
            this.remoteFileList.Name = "remoteFileList";
            this.remoteFileList.PromptOnDelete = true;
            this.remoteFileList.ReadOnly = true;
            this.remoteFileList.Sorting = System.Windows.Forms.SortOrder.None;
            this.remoteFileList.SelectedIndexChanged += new System.EventHandler(this.ftpRemoteFileList1_SelectedIndexChanged);
            // 
            // RemoteFileOpenDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.remoteFileList);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.fileTypeComboBox);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteFileOpenDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox fileNameTextBox;
        private System.Windows.Forms.ComboBox fileTypeComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private EnterpriseDT.Net.Ftp.Forms.FTPRemoteFileList remoteFileList;
    }
}
