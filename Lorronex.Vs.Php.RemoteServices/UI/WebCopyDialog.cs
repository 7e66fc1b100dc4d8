/*
 * Shows a local file list and a remote file list side by side in an inner split container, with a
 * synchronize view below them in the outer split container. The constructor builds the controls
 * and then gives all three views one shared connection.
 */
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using EnterpriseDT.Net.Ftp;

namespace Lorronex.Vs.Php.RemoteServices.UI {
    public class WebCopyDialog : Form {
        private IContainer components;
        private SplitContainer splitContainer2;
        private SplitContainer splitContainer1;
        private EnterpriseDT.Net.Ftp.Forms.FTPSynchronizeView syncView;
        private EnterpriseDT.Net.Ftp.Forms.FTPRemoteFileList remoteList;
        private EnterpriseDT.Net.Ftp.Forms.FTPLocalFileList localList;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebCopyDialog));
            this.splitContainer2 = new SplitContainer();
            this.localList = new EnterpriseDT.Net.Ftp.Forms.FTPLocalFileList();
            this.remoteList = new EnterpriseDT.Net.Ftp.Forms.FTPRemoteFileList();
            this.splitContainer1 = new SplitContainer();
            this.syncView = new EnterpriseDT.Net.Ftp.Forms.FTPSynchronizeView();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.localList);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.remoteList);
            // 
            // localList
            // 
            this.localList.AllowDrop = true;
            this.localList.ColumnDate.DisplayIndex = ((int)(resources.GetObject("localList.ColumnDate.DisplayIndex")));
            this.localList.ColumnDate.Text = resources.GetString("localList.ColumnDate.Text");
            this.localList.ColumnDate.Width = ((int)(resources.GetObject("localList.ColumnDate.Width")));
            this.localList.ColumnName.DisplayIndex = ((int)(resources.GetObject("localList.ColumnName.DisplayIndex")));
            this.localList.ColumnName.Text = resources.GetString("localList.ColumnName.Text");
            this.localList.ColumnName.Width = ((int)(resources.GetObject("localList.ColumnName.Width")));
            this.localList.ColumnSize.DisplayIndex = ((int)(resources.GetObject("localList.ColumnSize.DisplayIndex")));
            this.localList.ColumnSize.Text = resources.GetString("localList.ColumnSize.Text");
            this.localList.ColumnSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("localList.ColumnSize.TextAlign")));
            this.localList.DirectoryButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("localList.DirectoryButton.Dock")));
            this.localList.DirectoryButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("localList.DirectoryButton.ImeMode")));
            this.localList.DirectoryButton.Location = ((System.Drawing.Point)(resources.GetObject("localList.DirectoryButton.Location")));
            this.localList.DirectoryButton.Name = "DirectoryButton";
            this.localList.DirectoryButton.Size = ((System.Drawing.Size)(resources.GetObject("localList.DirectoryButton.Size")));
            this.localList.DirectoryButton.TabIndex = ((int)(resources.GetObject("localList.DirectoryButton.TabIndex")));
            this.localList.DirectoryButton.Text = resources.GetString("localList.DirectoryButton.Text");
            this.localList.DirectoryLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("localList.DirectoryLabel.Dock")));
            this.localList.DirectoryLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("localList.DirectoryLabel.ImeMode")));
            this.localList.DirectoryLabel.Location = ((System.Drawing.Point)(resources.GetObject("localList.DirectoryLabel.Location")));
            this.localList.DirectoryLabel.Name = "DirectoryLabel";
            this.localList.DirectoryLabel.Size = ((System.Drawing.Size)(resources.GetObject("localList.DirectoryLabel.Size")));
            this.localList.DirectoryLabel.TabIndex = ((int)(resources.GetObject("localList.DirectoryLabel.TabIndex")));
            this.localList.DirectoryLabel.Text = resources.GetString("localList.DirectoryLabel.Text");
            this.localList.DirectoryLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("localList.DirectoryLabel.TextAlign")));
            this.localList.DirectoryPanel.BackColor = System.Drawing.SystemColors.Control;
            this.localList.DirectoryPanel.Controls.Add(this.localList.DirectoryTextBox);
            this.localList.DirectoryPanel.Controls.Add(this.localList.DirectoryButton);
            this.localList.DirectoryPanel.Controls.Add(this.localList.DirectoryLabel);
            this.localList.DirectoryPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("localList.DirectoryPanel.Dock")));
            this.localList.DirectoryPanel.Location = ((System.Drawing.Point)(resources.GetObject("localList.DirectoryPanel.Location")));
            this.localList.DirectoryPanel.Name = "DirectoryPanel";
            this.localList.DirectoryPanel.Size = ((System.Drawing.Size)(resources.GetObject("localList.DirectoryPanel.Size")));
            this.localList.DirectoryPanel.TabIndex = ((int)(resources.GetObject("localList.DirectoryPanel.TabIndex")));
            this.localList.DirectoryPanelVisible = true;
            resources.ApplyResources(this.localList, "localList");
            this.localList.ListBackColor = System.Drawing.SystemColors.Window;
            this.localList.MenuItemCreateDirectory.Index = 3;
            this.localList.MenuItemCreateDirectory.Text = resources.GetString("localList.MenuItemCreateDirectory.Text");
            this.localList.MenuItemDelete.Index = 2;
            this.localList.MenuItemDelete.Text = resources.GetString("localList.MenuItemDelete.Text");
            this.localList.MenuItemDownload.Index = -1;
            this.localList.MenuItemDownload.Text = resources.GetString("localList.MenuItemDownload.Text");
            this.localList.MenuItemRename.Index = 1;
            this.localList.MenuItemRename.Text = resources.GetString("localList.MenuItemRename.Text");
            this.localList.MenuItemUpload.Index = 0;
            this.localList.MenuItemUpload.Text = resources.GetString("localList.MenuItemUpload.Text");
            this.localList.Name = "localList";
            this.localList.PromptOnDelete = true;
            this.localList.Sorting = System.Windows.Forms.SortOrder.None;
            // 
            // remoteList
            // 
            this.remoteList.AllowDrop = true;
            this.remoteList.ColumnDate.DisplayIndex = ((int)(resources.GetObject("remoteList.ColumnDate.DisplayIndex")));
            this.remoteList.ColumnDate.Text = resources.GetString("remoteList.ColumnDate.Text");
            this.remoteList.ColumnDate.Width = ((int)(resources.GetObject("remoteList.ColumnDate.Width")));
            this.remoteList.ColumnName.DisplayIndex = ((int)(resources.GetObject("remoteList.ColumnName.DisplayIndex")));
            this.remoteList.ColumnName.Text = resources.GetString("remoteList.ColumnName.Text");
            this.remoteList.ColumnName.Width = ((int)(resources.GetObject("remoteList.ColumnName.Width")));
            this.remoteList.ColumnSize.DisplayIndex = ((int)(resources.GetObject("remoteList.ColumnSize.DisplayIndex")));
            this.remoteList.ColumnSize.Text = resources.GetString("remoteList.ColumnSize.Text");
            this.remoteList.ColumnSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("remoteList.ColumnSize.TextAlign")));
            this.remoteList.DirectoryLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteList.DirectoryLabel.Dock")));
            this.remoteList.DirectoryLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("remoteList.DirectoryLabel.ImeMode")));
            this.remoteList.DirectoryLabel.Location = ((System.Drawing.Point)(resources.GetObject("remoteList.DirectoryLabel.Location")));
            this.remoteList.DirectoryLabel.Name = "DirectoryLabel";
            this.remoteList.DirectoryLabel.Size = ((System.Drawing.Size)(resources.GetObject("remoteList.DirectoryLabel.Size")));
            this.remoteList.DirectoryLabel.TabIndex = ((int)(resources.GetObject("remoteList.DirectoryLabel.TabIndex")));
            this.remoteList.DirectoryLabel.Text = resources.GetString("remoteList.DirectoryLabel.Text");
            this.remoteList.DirectoryLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("remoteList.DirectoryLabel.TextAlign")));
            this.remoteList.DirectoryPanel.Controls.Add(this.remoteList.DirectoryTextBox);
            this.remoteList.DirectoryPanel.Controls.Add(this.remoteList.DirectoryLabel);
            this.remoteList.DirectoryPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("remoteList.DirectoryPanel.Dock")));
            this.remoteList.DirectoryPanel.Location = ((System.Drawing.Point)(resources.GetObject("remoteList.DirectoryPanel.Location")));
            this.remoteList.DirectoryPanel.Name = "DirectoryPanel";
            this.remoteList.DirectoryPanel.Size = ((System.Drawing.Size)(resources.GetObject("remoteList.DirectoryPanel.Size")));
            this.remoteList.DirectoryPanel.TabIndex = ((int)(resources.GetObject("remoteList.DirectoryPanel.TabIndex")));
            this.remoteList.DirectoryPanelVisible = true;
            resources.ApplyResources(this.remoteList, "remoteList");
            this.remoteList.ListBackColor = System.Drawing.SystemColors.Window;
            this.remoteList.MenuItemCreateDirectory.Index = 3;
            this.remoteList.MenuItemCreateDirectory.Text = resources.GetString("remoteList.MenuItemCreateDirectory.Text");
            this.remoteList.MenuItemDelete.Index = 2;
            this.remoteList.MenuItemDelete.Text = resources.GetString("remoteList.MenuItemDelete.Text");
            this.remoteList.MenuItemDownload.Index = 0;
            this.remoteList.MenuItemDownload.Text = resources.GetString("remoteList.MenuItemDownload.Text");
            this.remoteList.MenuItemRename.Index = 1;
            this.remoteList.MenuItemRename.Text = resources.GetString("remoteList.MenuItemRename.Text");
            this.remoteList.MenuItemUpload.Index = -1;
            this.remoteList.MenuItemUpload.Text = resources.GetString("remoteList.MenuItemUpload.Text");
            this.remoteList.Name = "remoteList";
            this.remoteList.PromptOnDelete = true;
            this.remoteList.Sorting = System.Windows.Forms.SortOrder.None;
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.syncView);
            // 
            // syncView
            // 
            this.syncView.BackColor = System.Drawing.SystemColors.Control;
            this.syncView.ColumnAction.Text = resources.GetString("syncView.ColumnAction.Text");
            this.syncView.ColumnAction.Width = ((int)(resources.GetObject("syncView.ColumnAction.Width")));
            this.syncView.ColumnFileName.Text = resources.GetString("syncView.ColumnFileName.Text");
            this.syncView.ColumnFileName.Width = ((int)(resources.GetObject("syncView.ColumnFileName.Width")));
            this.syncView.ColumnLocalDate.Text = resources.GetString("syncView.ColumnLocalDate.Text");
            this.syncView.ColumnLocalDate.Width = ((int)(resources.GetObject("syncView.ColumnLocalDate.Width")));
            this.syncView.ColumnLocalSize.Text = resources.GetString("syncView.ColumnLocalSize.Text");
            this.syncView.ColumnLocalSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("syncView.ColumnLocalSize.TextAlign")));
            this.syncView.ColumnLocalSize.Width = ((int)(resources.GetObject("syncView.ColumnLocalSize.Width")));
            this.syncView.ColumnMatch.Text = resources.GetString("syncView.ColumnMatch.Text");
            this.syncView.ColumnMatch.Width = ((int)(resources.GetObject("syncView.ColumnMatch.Width")));
            this.syncView.ColumnRemoteDate.Text = resources.GetString("syncView.ColumnRemoteDate.Text");
            this.syncView.ColumnRemoteDate.Width = ((int)(resources.GetObject("syncView.ColumnRemoteDate.Width")));
            this.syncView.ColumnRemoteSize.Text = resources.GetString("syncView.ColumnRemoteSize.Text");
            this.syncView.ColumnRemoteSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("syncView.ColumnRemoteSize.TextAlign")));
            this.syncView.ColumnRemoteSize.Width = ((int)(resources.GetObject("syncView.ColumnRemoteSize.Width")));
            this.syncView.Direction = EnterpriseDT.Net.Ftp.TransferDirection.DOWNLOAD;
            this.syncView.DirectionButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("syncView.DirectionButton.Dock")));
            this.syncView.DirectionButton.ImageIndex = ((int)(resources.GetObject("syncView.DirectionButton.ImageIndex")));
            this.syncView.DirectionButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("syncView.DirectionButton.ImeMode")));
            this.syncView.DirectionButton.Location = ((System.Drawing.Point)(resources.GetObject("syncView.DirectionButton.Location")));
            this.syncView.DirectionButton.Name = "directionButton";
            this.syncView.DirectionButton.Size = ((System.Drawing.Size)(resources.GetObject("syncView.DirectionButton.Size")));
            this.syncView.DirectionButton.TabIndex = ((int)(resources.GetObject("syncView.DirectionButton.TabIndex")));
            resources.ApplyResources(this.syncView, "syncView");
            this.syncView.FullRowSelect = true;
            this.syncView.ListBackColor = System.Drawing.SystemColors.Window;
            this.syncView.LocalDirLabel.AutoSize = ((bool)(resources.GetObject("syncView.LocalDirLabel.AutoSize")));
            this.syncView.LocalDirLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("syncView.LocalDirLabel.Dock")));
            this.syncView.LocalDirLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("syncView.LocalDirLabel.ImeMode")));
            this.syncView.LocalDirLabel.Location = ((System.Drawing.Point)(resources.GetObject("syncView.LocalDirLabel.Location")));
            this.syncView.LocalDirLabel.Name = "localDirLabel";
            this.syncView.LocalDirLabel.Size = ((System.Drawing.Size)(resources.GetObject("syncView.LocalDirLabel.Size")));
            this.syncView.LocalDirLabel.TabIndex = ((int)(resources.GetObject("syncView.LocalDirLabel.TabIndex")));
            this.syncView.LocalDirLabel.Text = resources.GetString("syncView.LocalDirLabel.Text");
            this.syncView.LocalDirLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("syncView.LocalDirLabel.TextAlign")));
            this.syncView.LocalDirTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.syncView.LocalDirTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("syncView.LocalDirTextBox.Dock")));
            this.syncView.LocalDirTextBox.Location = ((System.Drawing.Point)(resources.GetObject("syncView.LocalDirTextBox.Location")));
            this.syncView.LocalDirTextBox.Name = "localDir";
            this.syncView.LocalDirTextBox.ReadOnly = true;
            this.syncView.LocalDirTextBox.Size = ((System.Drawing.Size)(resources.GetObject("syncView.LocalDirTextBox.Size")));
            this.syncView.LocalDirTextBox.TabIndex = ((int)(resources.GetObject("syncView.LocalDirTextBox.TabIndex")));
            this.syncView.LocalDirTextBox.TabStop = false;
            this.syncView.Name = "syncView";
            this.syncView.RemoteDirLabel.AutoSize = ((bool)(resources.GetObject("syncView.RemoteDirLabel.AutoSize")));
            this.syncView.RemoteDirLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("syncView.RemoteDirLabel.Dock")));
            this.syncView.RemoteDirLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("syncView.RemoteDirLabel.ImeMode")));
            this.syncView.RemoteDirLabel.Location = ((System.Drawing.Point)(resources.GetObject("syncView.RemoteDirLabel.Location")));
            this.syncView.RemoteDirLabel.Name = "remoteDirLabel";
            this.syncView.RemoteDirLabel.Size = ((System.Drawing.Size)(resources.GetObject("syncView.RemoteDirLabel.Size")));
            this.syncView.RemoteDirLabel.TabIndex = ((int)(resources.GetObject("syncView.RemoteDirLabel.TabIndex")));
            this.syncView.RemoteDirLabel.Text = resources.GetString("syncView.RemoteDirLabel.Text");
            this.syncView.RemoteDirLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("syncView.RemoteDirLabel.TextAlign")));
            this.syncView.RemoteDirTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.syncView.RemoteDirTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("syncView.RemoteDirTextBox.Dock")));
            this.syncView.RemoteDirTextBox.Location = ((System.Drawing.Point)(resources.GetObject("syncView.RemoteDirTextBox.Location")));
            this.syncView.RemoteDirTextBox.Name = "remoteDir";
            this.syncView.RemoteDirTextBox.ReadOnly = true;
            this.syncView.RemoteDirTextBox.Size = ((System.Drawing.Size)(resources.GetObject("syncView.RemoteDirTextBox.Size")));
            this.syncView.RemoteDirTextBox.TabIndex = ((int)(resources.GetObject("syncView.RemoteDirTextBox.TabIndex")));
            this.syncView.RemoteDirTextBox.TabStop = false;
            this.syncView.SynchronizeButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("syncView.SynchronizeButton.Dock")));
            this.syncView.SynchronizeButton.Enabled = ((bool)(resources.GetObject("syncView.SynchronizeButton.Enabled")));
            this.syncView.SynchronizeButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("syncView.SynchronizeButton.ImeMode")));
            this.syncView.SynchronizeButton.Location = ((System.Drawing.Point)(resources.GetObject("syncView.SynchronizeButton.Location")));
            this.syncView.SynchronizeButton.Name = "sync";
            this.syncView.SynchronizeButton.Size = ((System.Drawing.Size)(resources.GetObject("syncView.SynchronizeButton.Size")));
            this.syncView.SynchronizeButton.TabIndex = ((int)(resources.GetObject("syncView.SynchronizeButton.TabIndex")));
            this.syncView.SynchronizeButton.Text = resources.GetString("syncView.SynchronizeButton.Text");
            this.syncView.SyncLocalDateAfterDownload = true;
            // 
            // WebCopyDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.MaximizeBox = false;
            this.Name = "WebCopyDialog";
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// InitializeComponent must run first because it creates the three views; assigning the
        /// connection before that would use null fields.
        /// </summary>
        public WebCopyDialog(SecureFTPConnection connection) {
            InitializeComponent();
            syncView.Connection = connection;
            remoteList.Connection = connection;
            localList.Connection = connection;
        }
    }
}
