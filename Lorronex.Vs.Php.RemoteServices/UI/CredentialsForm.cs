/*
 * Shows a fixed-size dialog that asks for a user name and password for the server named by the url
 * passed to the constructor. The constructor builds the controls, adds the url to the server
 * label, ticks the save box and shows the information box only for the "FTP" and "HTTP Basic"
 * protocols. After the dialog closes, the caller reads Username, Password and SaveCredentials,
 * which return the current control values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lorronex.Vs.Php.RemoteServices.UI {
    /// <summary>
    /// Summary description for CredentialsForm.
    /// </summary>
    public partial class CredentialsForm : Form {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button okButton;
        private Button cancelBtn;
        private Divelements.WizardFramework.InformationBox informationBox1;
        private TextBox password;
        private Label label3;
        private Label serverName;
        private CheckBox saveCredentials;
        private Label label2;
        private TextBox userName;
        private PictureBox pictureBox1;

        public CredentialsForm(String protocol, 
				String url) {
            //
            // Required for Windows Form Designer support			
            //
			InitializeComponent();
            // Joins the label text from resources and the url with one space, so label "Server:"
            // and url "host" give "Server: host".
            serverName.Text = serverName.Text + " " + url;
            saveCredentials.Checked = true;
			// The comparison is exact and case-sensitive, so "ftp" or any other string hides the
			// information box.
			if (protocol == "FTP") {
				informationBox1.Visible = true;				
			} else if (protocol == "HTTP Basic") {
				informationBox1.Visible = true;
            } else {
                informationBox1.Visible = false;
            } 
		}

        public String Username {
            get {
                return userName.Text;
            }		
        }
        
        public String Password {
            get {
                return password.Text;
            }		
        }
        
        public bool SaveCredentials {
            get {
                return saveCredentials.Checked;
            }		
        }

        /// <summary>
        /// Hiding leaves Checked unchanged, so SaveCredentials still returns true unless the user
        /// cleared the box first.
        /// </summary>
        public void HideSaveCredentials() {
            saveCredentials.Hide();
        }
        
        /// <summary>
        /// DialogResult is set before Close so that ShowDialog returns OK to the caller.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }
        
        private void cancelBtn_Click(object sender, System.EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
