namespace Lorronex.Vs.Php.RemoteServices.UI {
	partial class CredentialsForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsForm));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.informationBox1 = new Divelements.WizardFramework.InformationBox();
			this.password = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.serverName = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.saveCredentials = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.userName = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelBtn, "cancelBtn");
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// informationBox1
			// 
			this.informationBox1.Icon = Divelements.WizardFramework.SystemIconType.Information;
			resources.ApplyResources(this.informationBox1, "informationBox1");
			this.informationBox1.Name = "informationBox1";
			// 
			// password
			// 
			resources.ApplyResources(this.password, "password");
			this.password.Name = "password";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// serverName
			// 
			resources.ApplyResources(this.serverName, "serverName");
			this.serverName.Name = "serverName";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Image = global::Lorronex.Vs.Php.RemoteServices.UI.Properties.Resources.secure;
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// saveCredentials
			// 
			resources.ApplyResources(this.saveCredentials, "saveCredentials");
			this.saveCredentials.Name = "saveCredentials";
			this.saveCredentials.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// userName
			// 
			resources.ApplyResources(this.userName, "userName");
			this.userName.Name = "userName";
			// 
			// CredentialsForm
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.Controls.Add(this.saveCredentials);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.informationBox1);
			this.Controls.Add(this.password);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.userName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.serverName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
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

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelBtn;
		private Divelements.WizardFramework.InformationBox informationBox1;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label serverName;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.CheckBox saveCredentials;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox userName;
	}
}
