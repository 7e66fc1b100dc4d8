using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EnterpriseDT.Net.Ftp;
using Lorronex.Vs.Php.RemoteServices.UI.Properties;

namespace Lorronex.Vs.Php.RemoteServices.UI
{
    public partial class DownloadFolderDialog : Form
    {
        #region Fields
        string progressMessage;
        int progressValue = 0;

        char separator;

        string localPath;
        string remotePath;

        long totalBytes = 0;
        long totalFiles = 0;
        long currentBytes = 0;
        long currentFiles = 0;
        long currentFileBytes = 0;

        SecureFTPConnection exFTPConnection;

        bool cancelDownload = false;
        Queue buildListQueue = new Queue();
        #endregion

        #region Constructors
        public DownloadFolderDialog(SecureFTPConnection conn, string remotePath, string localPath)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();            
                  
            //Assign the FTP Connection for this object
            exFTPConnection = conn;
            this.remotePath = remotePath;
            this.localPath = localPath;
            cancelDownload = false;
            
            //Add custom handlers for the download events
            exFTPConnection.Downloading += new EnterpriseDT.Net.Ftp.FTPFileTransferEventHandler(exFTPConnection_Downloading);
            exFTPConnection.Downloaded += new EnterpriseDT.Net.Ftp.FTPFileTransferEventHandler(exFTPConnection_Downloaded);
            exFTPConnection.BytesTransferred += new EnterpriseDT.Net.Ftp.BytesTransferredHandler(exFTPConnection_BytesTransferred);
        }
        #endregion

        #region Private Event Handlers
        private void exFTPConnection_BytesTransferred(object sender, EnterpriseDT.Net.Ftp.BytesTransferredEventArgs e)
        {
            // BytesTransferred reports the running byte count of the current file, so only the
            // increase since the last event is added to the overall total. For example, events of
            // 4096 and then 10240 add 4096 and then 6144.
            currentBytes += (e.ByteCount - currentFileBytes);
            currentFileBytes = e.ByteCount;
            // When totalBytes is 0, the division gives NaN or infinity and the cast can come out
            // negative. The check below keeps a negative value off the progress bar, and more
            // bytes than the scan counted (files that grew) show as 100.
            int percent = (int)(((double)currentBytes / (double)totalBytes) * 100);
            if (percent >= 0)
            {
                progressValue = Math.Min(percent, 100);
            }
            UpdateProgress();
        }
        private void exFTPConnection_Downloaded(object sender, EnterpriseDT.Net.Ftp.FTPFileTransferEventArgs e)
        {
            // The count is raised after each file finishes, so the Downloading message shows how
            // many files are already done.
            currentFiles++;

            //Pass on the cancel request
            e.Cancel = cancelDownload;

            //Files downloaded with this FTP client should be read-only
            System.IO.FileInfo fi = new System.IO.FileInfo(e.LocalPath);

            // OR-ing the flag keeps the file's other attributes.
            fi.Attributes |= System.IO.FileAttributes.ReadOnly;
        }
        private void exFTPConnection_Downloading(object sender, EnterpriseDT.Net.Ftp.FTPFileTransferEventArgs e)
        {
            // Resetting here makes the first BytesTransferred event of each file count from zero.
            currentFileBytes = 0;
            progressMessage = String.Format(Resources.DownloadProgress, e.RemoteFile, currentFiles, totalFiles);

            //Pass on the cancel request
            e.Cancel = cancelDownload;
            UpdateProgress();
        }
        private void DownloadFolderDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                //Determine the system this server is running
                if (remotePath.IndexOf('/') >= 0)
                {
                    //UNIX Based Server
                    separator = '/';
                }
                else
                {
                    separator = '\\';
                }

                buildListQueue.Enqueue(remotePath);
                BuildFileList();
            }
            catch (Exception ex)
            {
                //Show Error message
                MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw (ex);
            }
        }
        #endregion

        #region Public Callbacks
        public void DownloadCallback(IAsyncResult res)
        {
            // After a cancel the dialog is already closed, so the callback neither closes it again
            // nor continues.
            if (cancelDownload)
            {
                return;
            }

            if (res.IsCompleted)
            {
                //Close the dialog; a failed download is shown, and the dialog closes without OK
                try
                {
                    exFTPConnection.EndDownloadMultiple(res);
                    this.DialogResult = DialogResult.OK;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.DialogResult = DialogResult.Abort;
                }
                Close();
            }
        }
        public void BuildListCallback(IAsyncResult res)
        {
            // After a cancel the scan stops here, and no further folders are listed.
            if (cancelDownload)
            {
                return;
            }

            if (res.IsCompleted)
            {
                string parentFolder = ((string)res.AsyncState);
                FTPFile[] fileinfos = exFTPConnection.EndGetFileInfos(res);
                foreach (FTPFile fileinfo in fileinfos)
                {
                    // The "." and ".." entries are skipped so the scan never queues the same
                    // folder or its parent again.
                    if ((fileinfo.Dir) && (fileinfo.Name != "..") && (fileinfo.Name != "."))
                    {
                        buildListQueue.Enqueue(parentFolder + separator + fileinfo.Name);
                    }
                    else if (!fileinfo.Dir)
                    {
                        totalFiles++;
                        totalBytes += fileinfo.Size;
                    }
                }
                // During the scan the bar cycles from 0 to 100 as an activity indicator. It does
                // not show a real percentage.
                if (progressValue < 100)
                {
                    progressValue++;
                }
                else
                {
                    progressValue = 0;
                }
                UpdateProgress();
                //Build the list of other files
                BuildFileList();
            }
        }
        #endregion

        #region Private Event Handlers
        private void cancelButton_Click(object sender, EventArgs e)
        {
            cancelDownload = true;
            // DialogResult is set before Close so the caller sees Cancel.
            DialogResult = DialogResult.Cancel;
            if (exFTPConnection.IsTransferring)
            {
                exFTPConnection.CancelTransfer();
            }
            Close();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each call lists one queued folder, and BuildListCallback queues its subfolders and calls
        /// back here. The result is a breadth-first scan, and the download starts once the queue is
        /// empty.
        /// </summary>
        void BuildFileList()
        {
            if (buildListQueue.Count > 0)
            {
                string folder = (string)buildListQueue.Dequeue();
                // Sizes above 1 MiB are shown in whole MB, otherwise in whole KB. For example,
                // 3,500,000 bytes shows as 3 MB.
                if (totalBytes > (1024 * 1024))
                {
                    progressMessage = String.Format(Resources.DownloadStageOneMB, totalBytes / (1024 * 1024), folder);
                }
                else
                {
                    progressMessage = string.Format(Resources.DownloadStageOneKB, totalBytes / 1024, folder);
                }
                UpdateProgress();
                AsyncCallback buildCallback = new AsyncCallback(BuildListCallback);
                // BuildListCallback goes on with the scan, and starts the download once the queue
                // is empty, even when the listing completes at once.
                this.exFTPConnection.BeginGetFileInfos(folder, buildCallback, folder);
            }
            else
            {
                DownloadFiles();
            }
        }
        void DownloadFiles()
        {
            //Download the Folder
            progressValue = 0;
            UpdateProgress();
            AsyncCallback downloadCallback = new AsyncCallback(DownloadCallback);
            // This downloads the whole remote folder recursively with mask "*". It uses the
            // original remotePath, not the scanned list.
            IAsyncResult asyncResult = this.exFTPConnection.BeginDownloadMultiple(this.localPath, this.remotePath, "*", true, downloadCallback, this);
        }
        void UpdateProgress()
        {
            //We can't update the progress bar in a background thread -- So need to queue it up in the main window thread
            if (this.downloadProgress.InvokeRequired)
            {
                // Invoke blocks the FTP thread until the UI thread has applied the value.
                this.downloadProgress.Invoke(new MethodInvoker(UpdateProgressValue));
            }
            else
            {
                UpdateProgressValue();
            }

            //We can't update the progress label in a background thread -- So need to queue it up in the main window thread
            if (this.downloadLabel.InvokeRequired)
            {
                this.downloadLabel.Invoke(new MethodInvoker(UpdateProgressMessage));
            }
            else
            {
                UpdateProgressMessage();
            }
        }

        void UpdateProgressMessage()
        {
            string temp = progressMessage;
            // Resource strings hold a literal backslash-n, which is turned into a real line break
            // here.
            downloadLabel.Text = temp.Replace(@"\n", Environment.NewLine);
        }

        void UpdateProgressValue()
        {
            this.downloadProgress.Value = progressValue;
        }
        #endregion       
    }
}
