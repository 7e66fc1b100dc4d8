namespace Lorronex.Vs.Php.RemoteServices.UI {
    using System;
    partial class CredentialsForm {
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

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsForm));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.informationBox1 = new Divelements.WizardFramework.InformationBox();
            this.password = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.serverName = new System.Windows.Forms.Label();
            this.saveCredentials = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.userName = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackgroundImage = null;
            this.okButton.Name = "okButton";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.AccessibleDescription = null;
            this.cancelBtn.AccessibleName = null;
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.BackgroundImage = null;
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // informationBox1
            // 
            this.informationBox1.AccessibleDescription = null;
            this.informationBox1.AccessibleName = null;
            resources.ApplyResources(this.informationBox1, "informationBox1");
            this.informationBox1.BackgroundImage = null;
            this.informationBox1.Icon = Divelements.WizardFramework.SystemIconType.Information;
            this.informationBox1.Name = "informationBox1";
            // 
            // password
            // 
            this.password.AccessibleDescription = null;
            this.password.AccessibleName = null;
            resources.ApplyResources(this.password, "password");
            this.password.BackgroundImage = null;
            this.password.Name = "password";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // serverName
            // 
            this.serverName.AccessibleDescription = null;
            this.serverName.AccessibleName = null;
            resources.ApplyResources(this.serverName, "serverName");
            this.serverName.Name = "serverName";
            // 
            // saveCredentials
            // 
            this.saveCredentials.AccessibleDescription = null;
            this.saveCredentials.AccessibleName = null;
            resources.ApplyResources(this.saveCredentials, "saveCredentials");
            this.saveCredentials.BackgroundImage = null;
            this.saveCredentials.Name = "saveCredentials";
            this.saveCredentials.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // userName
            // 
            this.userName.AccessibleDescription = null;
            this.userName.AccessibleName = null;
            resources.ApplyResources(this.userName, "userName");
            this.userName.BackgroundImage = null;
            this.userName.Name = "userName";
            // 
            // pictureBox1
            // 
            this.pictureBox1.AccessibleDescription = null;
            this.pictureBox1.AccessibleName = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackgroundImage = null;
            this.pictureBox1.Font = null;
            this.pictureBox1.Image = global::Lorronex.Vs.Php.RemoteServices.Properties.Resources.network;
            this.pictureBox1.ImageLocation = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // CredentialsForm
            // 
            this.AcceptButton = this.okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImage = null;
            this.CancelButton = this.cancelBtn;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.saveCredentials);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.informationBox1);
            this.Controls.Add(this.password);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.userName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.serverName);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialsForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
