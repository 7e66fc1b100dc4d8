/*
 * Downloads a remote folder tree over a shared FTP connection and shows progress while it runs.
 * When the dialog is shown it walks the tree breadth-first: it lists each folder asynchronously,
 * queues the subfolders, sums file counts and sizes, and starts the next listing from the
 * callback. Once the queue is empty, one multi-file download of the whole tree starts, and the
 * connection's transfer events drive the bar and label through UpdateProgress. The download
 * callback closes the dialog with OK or Abort; the cancel button sets a flag that the callbacks
 * and per-file events check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lorronex.Vs.Php.RemoteServices;
using EnterpriseDT.Net.Ftp;

namespace Lorronex.Vs.Php.RemoteServices.UI
{
	public partial class DownloadFolderDialog : Form
	{
		#region state 
		//-------------------------
		private string progressMessage;
		/// <summary>
		/// Bar position from 0 to 100. During the scan it climbs one step per listed folder and
		/// wraps; during the download it is the byte percentage.
		/// </summary>
		private int progressValue;
		/// <summary>
		/// Joins folder names into child paths, and is picked from the root path in
		/// DownloadFolderDialog_Shown.
		/// </summary>
		private char separator;
		
		private string localPath;
		private string remotePath;
		
		/// <summary>
		/// The scan fills these before the download starts, and totalBytes is the denominator of
		/// the download percentage.
		/// </summary>
		private long totalBytes = 0;
		private long totalFiles = 0;
		/// <summary>
		/// currentBytes counts across all files. currentFileBytes holds the last cumulative count
		/// reported for the file in transfer and is reset when each file starts.
		/// </summary>
		private long currentBytes = 0;
		private long currentFiles = 0;
		private long currentFileBytes = 0;

		
		private SecureFTPConnection exFTPConnection;
		/// <summary>
		/// Set only by the cancel button. The async callbacks and per-file events check it so that
		/// work stops once the dialog has closed.
		/// </summary>
		private bool cancelDownload;

		
		/// <summary>
		/// Folders still to be listed, as full remote paths; BuildFileList takes them out one at a
		/// time.
		/// </summary>
		private Queue buildListQueue = new Queue();
		//--------------------------
		#endregion
		#region constructor
		public DownloadFolderDialog(SecureFTPConnection conn, string remotePath, string localPath)
		{
			InitializeComponent();
			this.exFTPConnection = conn;
			this.remotePath = remotePath;
			this.localPath = localPath;
			this.cancelDownload = false;
			
			// These handlers update this dialog's counters and controls for transfers on the
			// passed connection.
			this.exFTPConnection.Downloading +=new FTPFileTransferEventHandler(exFTPConnection_Downloading);
			this.exFTPConnection.Downloaded +=new FTPFileTransferEventHandler(exFTPConnection_Downloaded);
			this.exFTPConnection.BytesTransferred+=new BytesTransferredHandler(exFTPConnection_BytesTransferred);
		}
		#endregion
		 
		#region FTP events
		//---------------------------------------------------------------------------
		private void exFTPConnection_BytesTransferred(object sender, BytesTransferredEventArgs e)
		{
			// ByteCount is cumulative for the current file, so only the growth since the last
			// event is added. For reports of 4096 then 10240, currentBytes grows by 4096 then
			// 6144; with totalBytes 20480 the bar shows 50.
			this.currentBytes+=(e.ByteCount-this.currentFileBytes);
			this.currentFileBytes=e.ByteCount;
			// Percentage of the whole tree. A negative result is ignored and the previous value
			// stays; more bytes than the scan counted (files that grew) show as 100.
			int newValue = (int)(((double)this.currentBytes/ this.totalBytes) * 100.0);
			if (newValue >= 0) 
			{
				this.progressValue = Math.Min(newValue, 100);
			}
			this.UpdateProgress();
		}
		//---------------------------------------------------------------------------
		private void exFTPConnection_Downloaded(object sender, FTPFileTransferEventArgs e)
		{
			// Counted after each file completes, so the Downloading message shows files already
			// finished, for example 0 of 12 for the first file.
			this.currentFiles++;
			e.Cancel = this.cancelDownload;
		}
		//---------------------------------------------------------------------------	
		private void exFTPConnection_Downloading(object sender, FTPFileTransferEventArgs e)
		{
			this.currentFileBytes = 0;
			progressMessage =String.Format(Properties.Resources.DownloadProgress, e.RemoteFile, currentFiles, totalFiles);
			// Copying the flag into e.Cancel lets a cancel stop the transfer at the next file
			// boundary.
			e.Cancel = this.cancelDownload;
			UpdateProgress();
		}
		//------------------------------------------------------------
		#endregion
		#region Dialog events
		//------------------------------------------------------------
		private void DownloadFolderDialog_Shown(object sender, EventArgs e)
		{
			try
			{
				// A root like /www/site yields '/', so a subfolder img is queued as /www/site/img.
				// A path with no '/' uses a backslash.
				if (remotePath.IndexOf('/')>=0)
				{
					this.separator = '/';
				}
				else
				{
					this.separator = '\\';
				}

				// Seeds the scan with the root folder; from then on BuildListCallback keeps the
				// chain going.
				this.buildListQueue.Enqueue(remotePath);
				BuildFileList();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw ex;
			}
		}
		//-------------------------------------------------------------------------
		public void DownloadCallback(IAsyncResult res)
		{
			// After a cancel the dialog has already closed, so the result is not collected.
			if (this.cancelDownload)
			{
				return;
			}
			if (res.IsCompleted==true)
			{
				// A failed download is shown, and the dialog closes without OK.
				try
				{
					this.exFTPConnection.EndDownloadMultiple(res);
					this.DialogResult = DialogResult.OK;
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.DialogResult = DialogResult.Abort;
				}
				Close();
			}
		}
		//----------------------------------------------------------------------
		public void BuildListCallback (IAsyncResult res)
		{
			if (this.cancelDownload)
			{
				return;
			}
			if (res.IsCompleted==true)
			{
				string path=(string)res.AsyncState;
				FTPFile[] files = this.exFTPConnection.EndGetFileInfos(res);
				foreach (FTPFile file in files)
				{
					// The '.' and '..' entries are skipped so the walk does not list the same
					// folder or its parent again. Other folders are queued, and files are counted
					// and sized.
					if (file.Dir && file.Name != ".." && file.Name != ".")
					{
						//enque list to build
						this.buildListQueue.Enqueue(path+this.separator+file.Name);
					}
					else if (file.Dir == false)
					{
						this.totalFiles++;
						this.totalBytes+=file.Size;
					}
				}

				// The total is not known during the scan, so the bar steps once per folder and
				// wraps from 100 back to 0 to show activity.
				if (this.progressValue < 100)
				{
					this.progressValue++;
				}
				else
				{
					this.progressValue =0 ;
				}
				this.UpdateProgress();
				//build the rest of the file list
				BuildFileList();
			}
		}
		//----------------------------------------------------------------------
		private void cancelButton_Click(object sender, EventArgs e)
		{
			// The flag is set before the transfer is cancelled, so callbacks fired by that cancel
			// return early.
			this.cancelDownload = true;
			// Tell any FTP connections in progress to cancel
            this.DialogResult = DialogResult.Cancel;
			if (exFTPConnection.IsTransferring)
			{
				exFTPConnection.CancelTransfer();
			}
			Close();
		}
		//---------------------------------
		#endregion
		#region private methods
		private void BuildFileList()
		{
			if (this.buildListQueue.Count > 0)
			{
				string pathToGetFileListOf = (string)this.buildListQueue.Dequeue();
				// Shows the running total in whole MB above 1 MiB, else in KB: 3,500,000 bytes
				// show as 3 MB and 900,000 bytes as 878 KB.
				if (totalBytes > 1048576)
				{
					this.progressMessage = String.Format( Properties.Resources.DownloadStageOneMB, totalBytes/1048576, pathToGetFileListOf);
				}
				else
				{
					this.progressMessage = String.Format( Properties.Resources.DownloadStageOneKB, totalBytes/1024, pathToGetFileListOf);
				}
				this.UpdateProgress();
				
				AsyncCallback callback = new AsyncCallback(BuildListCallback);
				// The path travels as the async state so BuildListCallback knows which folder the
				// listing belongs to. The callback goes on with the scan, and starts the download
				// once the queue is empty, even when the listing completes at once.
				this.exFTPConnection.BeginGetFileInfos(pathToGetFileListOf, callback, pathToGetFileListOf);
			}
			else
			{
				DownloadFiles();
			}
		}//end method
		//----------------------------------------------------------------------
		private void DownloadFiles()
		{
			// Switches the bar from its scan stepping to the byte percentage.
			this.progressValue =0 ;
			this.UpdateProgress();
			
			AsyncCallback callback = new AsyncCallback(DownloadCallback);
			FileFilter filter = new FileFilter(this.hasAccess);
			// Downloads the remote folder into localPath in one call and passes each entry through
			// hasAccess; DownloadCallback runs when it ends.
			exFTPConnection.BeginDownloadMultiple(this.localPath, this.remotePath,  filter, true, callback, this);
		}//end method
		//--------------------------
		private bool hasAccess(FTPFile file)
		{
			// An entry with no permission text is allowed. Otherwise index 4 of an ls-style string
			// such as -rwxr-xr-x is the group read flag, and only entries with it set are
			// downloaded.
			if (file.Permissions == null) {return true;}
			if (file.Permissions == "") {return true;}
			if (file.Permissions[4] == 'r') {return true;}
			if (file.Permissions[4] == 'R') { return true;}
			return false;
		}//end method
		//------------------------------------------------------------------
		private void UpdateProgress()
		{
			// FTP events and async callbacks can arrive off the UI thread, so each control update
			// goes through Invoke when the control requires it.
			if (this.downloadProgress.InvokeRequired)
			{
				this.downloadProgress.Invoke(new MethodInvoker(UpdateProgressValue));
			}
			else
			{
				UpdateProgressValue();
			}

			if (this.downloadLabel.InvokeRequired)
			{
				this.downloadLabel.Invoke(new MethodInvoker(UpdateProgressMessage));
			}
			else
			{
				UpdateProgressMessage();
			}
		}
		//------------------------------------------------------------------
		private void UpdateProgressMessage()
		{
			// A two-character \n sequence in the message becomes a real line break.
			downloadLabel.Text =this.progressMessage.Replace(@"\n", System.Environment.NewLine);
		}
		//--------------------------------------------------------------
		private void UpdateProgressValue()
		{
			this.downloadProgress.Value = this.progressValue;
		}
        #endregion
    }//end class
}//end namespace
