/*
 * Lets the user pick a remote file, a remote folder, or either one from a browsable FTP listing.
 * The constructor moves the shared connection to the starting folder, and OnFormClosed moves it
 * back. Picking an entry in the list or typing a name updates the fileName and directory fields,
 * which the FileName and Directory properties combine. OK asks the server whether the chosen file
 * or folder exists and closes with OK only if it does.
 */
using System;
using System.Windows.Forms;
using Lorronex.Vs.Php.RemoteServices;
using EnterpriseDT.Net.Ftp;

namespace Lorronex.Vs.Php.RemoteServices.UI
{
    public partial class RemoteFileOpenDialog : Form
    {
        #region state - constructor
        //-----------------------------------------------------------
        private BasicServer server;
        private SecureFTPConnection exFTPConnection;

        /// <summary>
        /// The connection's directory from before the dialog opened; OnFormClosed restores it.
        /// </summary>
        private string old_directory;
        /// <summary>
        /// directory is the folder the result refers to, and fileName is the last picked or typed
        /// entry name. In folder mode a picked folder is appended to directory, so Directory names
        /// the folder itself.
        /// </summary>
        private string directory;
        private string fileName;

        bool selectDir; //show and allow user to select directories
        bool selectFile; //show and allow user to select files
        //-----------------------------------------------------------
        public RemoteFileOpenDialog(
            BasicServer server,
            SecureFTPConnection conn,
            string directory, 
            bool selectDir, 
            bool selectFile)
        {
            // constractor variables
            this.server = server;
            this.selectDir = selectDir;
            this.selectFile = selectFile;
            this.exFTPConnection = conn;
            // other variables
            old_directory = this.exFTPConnection.ServerDirectory; //save connection directory
            this.exFTPConnection.ServerDirectory = directory; //switch to this directory
            // A name typed before any entry is picked is taken from this directory.
            this.directory = this.exFTPConnection.ServerDirectory;
            
            //set title
            InitializeComponent();

            // At least one mode must be on. With both off the constructor throws before the list
            // is bound to the connection.
            if (selectFile && selectDir)
            {
                this.Text = Properties.Resources.OpenRemoteFileDir;
            }
            else if (selectFile)
            {
                this.Text = Properties.Resources.OpenRemoteFile;
            }
            else if (selectDir)
            {
                this.Text = Properties.Resources.OpenRemoteDir;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("RemoteFile and RemoteDir can not be false");
                throw new System.Exception("RemoteFile and RemoteDir can not be false");
            }

            //connect the ftpControl to this connection
            this.remoteFileList.Connection = this.exFTPConnection;

            //setup the file filter choices
            this.fileTypeComboBox.Items.Add("All files (*.*)");
            // Single selection keeps FocusedFile as the one entry the handlers read.
            this.remoteFileList.MultiSelect = false;
        }
        #endregion
        #region properties
        //-----------------------------------------------------------
        /// <summary>
        /// Read only
        /// </summary>
        public string FileName
        {
            // Joins with whatever GetSlash returns: directory /www and fileName index.php give
            // /www/index.php when it returns '/'.
            get { return directory + server.GetSlash() + fileName; }
        }
        //-----------------------------------------------------------
        /// <summary>
        /// Read only
        /// </summary>
        public string Directory
        {
            get { return directory; }
        }
        #endregion
        #region interal state event handlers
        /// <summary>
        /// You changed the file selected.
        /// </summary>
        private void ftpRemoteFileList1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Setting fileNameTextBox.Text below fires fileNameTextBox_TextChanged when the
                // text changes. That handler stores the same text in fileName and turns OK on or
                // off.
                if (remoteFileList.FocusedFile == null) { return; } //no focused file
                else if (remoteFileList.FocusedFile.FileInfo.Dir == false)
                {
                    if (selectFile)
                    {
                        fileName = remoteFileList.FocusedFile.FileInfo.Name;
                        directory = exFTPConnection.ServerDirectory;
                        fileNameTextBox.Text = fileName;
                    }
                    else
                    {
                        // A file picked in folder-only mode is not a valid answer, so the name is
                        // cleared and directory falls back to the listed folder.
                        fileName = null;
                        directory = exFTPConnection.ServerDirectory;
                        fileNameTextBox.Text = "";
                    }
                }
                else if (selectDir)
                {
                    // Picking '..' is not taken as a choice. The box is cleared, which disables
                    // OK, and directory keeps its last value.
                    if (remoteFileList.FocusedFile.FileInfo.Name != "..")
                    {
                        fileName = remoteFileList.FocusedFile.FileInfo.Name;
                        // In folder mode, picking img while listing /www gives a directory of
                        // /www/img.
                        directory = exFTPConnection.ServerDirectory + server.GetSlash() + fileName;
                        fileNameTextBox.Text = fileName;
                    }
                    else
                    {
                        fileNameTextBox.Text = "";
                    }
                }
                else
                {
                    fileName = null;
                    directory = exFTPConnection.ServerDirectory;
                    fileNameTextBox.Text = "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        //-----------------------------------------------------------
        private void fileTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only one filter entry exists, so a change just reloads the listing.
                remoteFileList.RefreshFileList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        //-----------------------------------------------------------
        private void okButton_Click(object sender, EventArgs e)
        {
            //check that entries are valid
            if (selectFile && fileName != null && server.FileExists(FileName, true))
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
            else if (selectDir && directory != null && server.DirectoryExists(Directory, true))
            {
                // Reached when file mode is off or the file check failed; in combined mode a
                // folder is accepted here.
                this.DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                //file doesn't exist
                if (selectFile) { MessageBox.Show("File does not exist on the server"); }
                // With both modes on, a choice that matches neither shows both messages in turn
                // and the dialog stays open.
                if (selectDir) { MessageBox.Show("Directory does not exist on the server"); }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The caller's connection goes back to the directory it had before the dialog.
            this.exFTPConnection.ServerDirectory = old_directory;
            base.OnFormClosed(e);
        }

        private void fileNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Typed text overrides the name taken from the list, and FileName uses it; in
            // directory-only mode it names a folder of the current directory. OK is enabled only
            // while the box is non-empty.
            this.fileName = fileNameTextBox.Text;
            // In folder-only mode, typing img while listing /www makes Directory /www/img. An
            // empty box leaves directory as it was.
            if (selectDir && !selectFile && fileName.Length > 0)
            {
                directory = exFTPConnection.ServerDirectory + server.GetSlash() + fileName;
            }
            if
            (
                fileNameTextBox.Text != null
                && fileNameTextBox.Text.Length > 0
            )
            {
                this.okButton.Enabled = true;
            }
            else
            {
                this.okButton.Enabled = false;
            }
        }
        #endregion
    }//end class
}//end namespace
