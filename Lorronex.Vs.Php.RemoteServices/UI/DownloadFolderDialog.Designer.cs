namespace Lorronex.Vs.Php.RemoteServices.UI
{
    partial class DownloadFolderDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadFolderDialog));
            this.downloadProgress = new System.Windows.Forms.ProgressBar();
            this.downloadLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // downloadProgress
            // 
            this.downloadProgress.AccessibleDescription = null;
            this.downloadProgress.AccessibleName = null;
            resources.ApplyResources(this.downloadProgress, "downloadProgress");
            this.downloadProgress.BackColor = System.Drawing.SystemColors.Window;
            this.downloadProgress.BackgroundImage = null;
            this.downloadProgress.Font = null;
            this.downloadProgress.Name = "downloadProgress";
            this.downloadProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // downloadLabel
            // 
            this.downloadLabel.AccessibleDescription = null;
            this.downloadLabel.AccessibleName = null;
            resources.ApplyResources(this.downloadLabel, "downloadLabel");
            this.downloadLabel.AutoEllipsis = true;
            this.downloadLabel.Name = "downloadLabel";
            // 
            // cancelButton
            // 
            this.cancelButton.AccessibleDescription = null;
            this.cancelButton.AccessibleName = null;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.BackgroundImage = null;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // DownloadFolderDialog
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImage = null;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.downloadLabel);
            this.Controls.Add(this.downloadProgress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadFolderDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.DownloadFolderDialog_Shown);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ProgressBar downloadProgress;
        private System.Windows.Forms.Label downloadLabel;
        private System.Windows.Forms.Button cancelButton;
    }
}
