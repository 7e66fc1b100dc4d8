/*
 * Collects a username, password and save choice in a modal dialog and exposes them as read-only
 * properties once it closes. The constructor appends the url to the server label, checks the save
 * box and shows the information box only for the exact, case-sensitive protocol strings "FTP" and
 * "HTTP Basic".
 */
using System;
using System.Windows.Forms;

namespace Lorronex.Vs.Php.RemoteServices.UI {
	public partial class CredentialsForm : Form {
	    public CredentialsForm(string protocol, string url) {
			InitializeComponent();
			serverName.Text += " " + url;
			saveCredentials.Checked = true;
			if (protocol == "FTP") {
                informationBox1.Visible = true;
			} else if (protocol == "HTTP Basic") {
                informationBox1.Visible = true;
			} else {
				informationBox1.Visible = false;
			}

		}
	    public string Username {
	        get { return userName.Text; }
	    }

	    public string Password {
	        get { return password.Text; }
	    }

	    public bool SaveCredentials {
	        get { return saveCredentials.Checked; }
	    }
        /// <summary>
        /// Hiding does not uncheck the box, so SaveCredentials still returns the constructor's true
        /// unless the user changed it first.
        /// </summary>
        public void HideSaveCredentials() {
            saveCredentials.Hide();

        }

		private void okButton_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancelBtn_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.Cancel;
			Close();
		}
    }
}
