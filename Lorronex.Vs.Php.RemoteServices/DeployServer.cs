/*
 * Collects a list of local file paths and copies them to a deployment target, either a directory
 * reached through the file system (SMB) or a server reached over FTP, SFTP or FTPS through the
 * inherited BasicServer helpers. Init validates the protocol and both paths, then initializes the
 * base connection under a wait cursor. AddFile and ClearFileList maintain the shared files list,
 * and Deploy then picks the local or remote routine from the protocol field. Each file must lie
 * under LocalPath, and its target path is RemotePath plus the rest of the local path. Messages go
 * through ProgressUpdate to the Progress event, whose handler can ask to cancel; errors are
 * reported as error progress and then rethrown.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using PHPProjectExtLib;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Lorronex.Vs.Php.RemoteServices.UI;
using System.Windows.Forms;

#endregion

namespace Lorronex.Vs.Php.RemoteServices
{
    /// <summary>
    /// Remote Server with deploy support
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BA89F171-8B06-4ba4-8552-6B464C949950")]
    [ComSourceInterfaces(typeof(_IVSPhpDeployEvents))]
    public class DeployServer : BasicServer, IVSPhpDeploy
    {
        /// <summary>
        /// Paths queued by AddFile and read in order by DeployLocal and DeployRemote. Duplicates
        /// are kept, so a path added twice is processed twice. A deploy does not empty the list;
        /// only ClearFileList does.
        /// </summary>
        protected StringCollection files;

        #region Events

        /// <summary>
        /// Raised by ProgressUpdate with a message and an error flag: 0 for information, 1 for a
        /// failure. A handler that sets its out value to 1 is asking to cancel.
        /// </summary>
        public event ProgressDelegate Progress;

        #endregion

        #region Constructor

        public DeployServer()
        {
            files = new StringCollection();
        }

        #endregion

        #region Deploy Methods

        /// <summary>
        /// Any protocol other than FTP, SFTP, FTPS or SMB throws before the base is touched, and so
        /// does a null localPath or directory. An empty string passes these null checks.
        /// </summary>
        public void Init(VSPhpRemoteProtocol protocol, string server, int port, string username, string password, string directory, string options, string localPath)
        {
            Trace.WriteLine("DeployServer::Init");

            if (protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_FTP && protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP && protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_FTPS && protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_SMB)
            {
                throw new Exception(RemoteServices.Properties.Resources.Only_FTP_SFTP_FTPS_SMB_Allowed);
            }

            if (localPath == null)
            {
                throw new Exception(RemoteServices.Properties.Resources.DeployServer_localpath_null);
            }

            if (directory == null)
            {
                throw new Exception(RemoteServices.Properties.Resources.DeployServer_remotepath_null);
            }

            // The remote directory is normalized before it reaches the base, because RemotePath is
            // later used as a prefix when remote file paths are built.
            directory = this.removeTrailingSlash(directory);

            // The previous cursor is restored on both the success path and the failure path, so a
            // throwing Initialize does not leave the wait cursor showing.
            Cursor defaultCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                base.Initialize(protocol, server, port, username, password, directory, options, localPath);
                Cursor.Current = defaultCursor;
            }
            catch (Exception e)
            {
                Cursor.Current = defaultCursor;
                throw e;
            }
        }
        
        /// <summary>
        /// Adds a file to the list of files to deploy
        /// </summary>
        public void AddFile(string fileName)
        {
            Trace.WriteLine("DeployServer::AddFile");
            // No existence or location check is made here. Files outside LocalPath are only found
            // at deploy time, where they are reported and skipped rather than thrown.
            files.Add(fileName);
        }

        /// <summary>
        /// Clears the list of files to deploy
        /// </summary>
        public void ClearFileList()
        {
            Trace.WriteLine("DeployServer::ClearFileList");
            files.Clear();
        }

        /// <summary>
        /// Deploys files to the remote location
        /// </summary>
        virtual public void Deploy(Int32 force)
        {
            Trace.WriteLine("DeployServer::Deploy");
            // The flag is an int for the COM caller: any nonzero value forces the copy, and 0
            // keeps the timestamp checks.
            bool forceDeploy = force != 0;
            // SMB targets are treated as a directory path and copied with System.IO, while the
            // three network protocols use the base class remote operations. Any other protocol
            // value makes Deploy do nothing.
            if (protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_SMB)
            {
                DeployLocal(forceDeploy);
            }
            else if (protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_FTP || protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP || protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_FTPS)
            {
                DeployRemote(forceDeploy);
            }
        }

        /// <summary>
        /// Deploys files to a local directory
        /// </summary>
        public void DeployLocal(bool forceDeploy)
        {
            Trace.WriteLine("DeployServer::DeployLocal");
            try
            {
                // The local root must exist or the whole deploy fails through the catch below. The
                // remote root is created if it is missing.
                DirectoryInfo local = new DirectoryInfo(LocalPath);
                if (!local.Exists)
                {
                    string error = string.Format(RemoteServices.Properties.Resources.LocalPathDoesNotExists, LocalPath);
                    throw new Exception(error);
                }

                DirectoryInfo remote = new DirectoryInfo(RemotePath);
                if (!remote.Exists)
                {
                    remote.Create();
                }

                foreach (string fileName in files)
                {
                    FileInfo localFile = new FileInfo(fileName);

                    // The comparison is case-sensitive, so a path that differs only in case is
                    // reported as outside LocalPath.
                    if (!fileName.StartsWith(LocalPath, StringComparison.Ordinal))
                    {
                        string msg1 = string.Format(RemoteServices.Properties.Resources.FileNotInLocalDirectory, fileName, LocalPath);
                        // A false result means the Progress handler asked to cancel, and
                        // DeployCancel is called then. The loop still moves on to the next file
                        // with continue.
                        if (!this.ProgressUpdate(msg1, 0))
                        {
                            DeployCancel();
                        }
                        continue;
                    }

                    // Example: LocalPath "C:\site", RemotePath "\\srv\www" and file
                    // "C:\site\inc\a.php" give the remainder "\inc\a.php", so the target is
                    // "\\srv\www\inc\a.php".
                    FileInfo remoteFile = new FileInfo(RemotePath + fileName.Substring(LocalPath.Length));
                    if (remoteFile.Exists)
                    {
                        // Without force, a target newer than the local file (compared in UTC) is
                        // skipped with a message, and equal timestamps are reported as in sync and
                        // skipped. A local file that is newer, or any file when forced, is copied.
                        if (!forceDeploy && remoteFile.LastWriteTimeUtc > localFile.LastWriteTimeUtc)
                        {
                            string msg2 = string.Format(RemoteServices.Properties.Resources.FileOnRemoteServerNewer, fileName);
                            if (!this.ProgressUpdate(msg2, 0))
                            {
                                DeployCancel();
                            }
                        }
                        else if (!forceDeploy && remoteFile.LastWriteTimeUtc == localFile.LastWriteTimeUtc)
                        {
                            string msg3 = string.Format(RemoteServices.Properties.Resources.FileInSync, fileName);
                            if (!this.ProgressUpdate(msg3, 0))
                            {
                                DeployCancel();
                            }
                        }
                        else
                        {
                            // The original attributes are saved and reset to Normal so that a
                            // read-only target can be overwritten. They are put back after the
                            // copy.
                            FileAttributes attribs = remoteFile.Attributes;
                            remoteFile.Attributes = FileAttributes.Normal;

                            string msg4 = string.Format(RemoteServices.Properties.Resources.CopyFileTo, fileName, remoteFile.FullName);
                            if (!this.ProgressUpdate(msg4, 0))
                            {
                                DeployCancel();
                            }

                            // Overwrite is true here because the target is known to exist.
                            localFile.CopyTo(remoteFile.FullName, true);
                            remoteFile.Attributes = attribs;

                        }
                    }
                    else
                    {
                        // The target's parent folder is created when it is missing, so nested
                        // relative paths deploy into new subfolders.
                        remote = remoteFile.Directory;
                        if (!remote.Exists)
                        {
                            string msg5 = string.Format(RemoteServices.Properties.Resources.CreateDirectory, remote.FullName);
                            remote.Create();
                        }
                        
                        string msg6 = string.Format(RemoteServices.Properties.Resources.CopyFileTo, fileName, remoteFile.FullName);
                        if (!this.ProgressUpdate(msg6, 0)){
                            DeployCancel();
                        }

                        // Overwrite is false because the target was just found absent. If the file
                        // appears before the copy, CopyTo throws and the catch reports it.
                        localFile.CopyTo(remoteFile.FullName, false);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing local root, is sent to the handler with error
                // flag 1 before it is rethrown. The handler's cancel answer is ignored at this
                // point.
                ProgressUpdate(e.Message, 1);
                throw e;
                
            }
        }

        /// <summary>
        /// Traces the message, then raises Progress. It returns false only when a handler sets
        /// retVal to 1, and true for any other value or when no handler is attached.
        /// </summary>
        override protected bool ProgressUpdate(string msg, int error)
        {
            Trace.WriteLine("DeployServer::ProgressUpdate");
            Trace.WriteLine(msg);
            if (this.Progress != null)
            {
                int retVal = 0;
                this.Progress(msg, error, out retVal);
                if (retVal == 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Deploys files to a remote location
        /// </summary>
        public void DeployRemote(bool forceDeploy)
        {
            Trace.WriteLine("DeployServer::DeployRemote");
            try
            {
                DirectoryInfo local = new DirectoryInfo(LocalPath);
                // A new Hashtable replaces dirCache on each remote deploy, so entries from an
                // earlier run do not carry over.
                dirCache = new System.Collections.Hashtable();

                if (!local.Exists)
                {
                    string error = string.Format(RemoteServices.Properties.Resources.LocalPathDoesNotExists, LocalPath);
                    throw new Exception(error);
                }

                // The same true flag is passed to every remote path helper in this method, and all
                // of them receive paths built from RemotePath.
                if (!DirectoryExists(RemotePath, true))
                {
                    CreateDirectory(RemotePath, true);
                }


                foreach (string fileName in files)
                {
                    FileInfo localFile = new FileInfo(fileName);

                    if (!fileName.StartsWith(LocalPath, StringComparison.Ordinal))
                    {
                        string msg1 = string.Format(RemoteServices.Properties.Resources.FileNotInLocalDirectory, fileName, LocalPath);
                        if (!this.ProgressUpdate(msg1, 0))
                        {
                            DeployCancel();
                        }
                        continue;
                    }
                    // Example: LocalPath "C:\site", RemotePath "/www" and file "C:\site\inc\a.php"
                    // give "/www\inc\a.php", which is passed through CleanPath before any remote
                    // call.
                    string relativePath = fileName.Substring(LocalPath.Length);
                    string remotefile = RemotePath + relativePath;
                    remotefile = CleanPath(remotefile);
                    
                    string remoteDirectory = GetFileDirectory(remotefile);
                    bool remoteDirectoryExists = this.DirectoryExists(remoteDirectory, true);
                    // The file is only checked when its directory exists, and a missing directory
                    // sends the file to the create-and-upload branch.
                    if (remoteDirectoryExists && FileExists(remotefile, true))
                    {
                        DateTime modifiedDate = FileModifiedTime(remotefile, true);
                        // Unlike DeployLocal, this compares local times and allows 15 seconds. A
                        // remote file 20 s newer is skipped, while one only 10 s newer is uploaded
                        // again. Equal timestamps are uploaded too, as there is no in-sync case
                        // here.
                        TimeSpan ts = modifiedDate - localFile.LastWriteTime;
                        Trace.WriteLine(string.Format("{0} - local {1} - remote {2}", remotefile, localFile.LastWriteTime, modifiedDate));
                        if (!forceDeploy && ts.TotalSeconds > 15)
                        {
                            string msg2 = string.Format(RemoteServices.Properties.Resources.FileOnRemoteServerNewer, fileName);
                            if (!this.ProgressUpdate(msg2, 0))
                            {
                                DeployCancel();
                            }
                        }
                        else
                        {
                            string msg4 = string.Format(RemoteServices.Properties.Resources.CopyFileTo, fileName, remotefile);
                            if (!this.ProgressUpdate(msg4, 0))
                            {
                                DeployCancel();
                            }
                            PutFile(fileName, remotefile);
                        }
                    }
                    else
                    {
                        // The remote directory is created before the upload so that PutFile has a
                        // parent folder to write into.
                        if (!remoteDirectoryExists)
                        {
                            string msg5 = string.Format(RemoteServices.Properties.Resources.CreateDirectory, remoteDirectory);
                            CreateDirectory(remoteDirectory, true);
                        }
                        string msg6 = string.Format(RemoteServices.Properties.Resources.CopyFileTo, fileName, remotefile);
                        if (!this.ProgressUpdate(msg6, 0))
                        {
                            DeployCancel();
                        }
                        PutFile(fileName, remotefile);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are reported with error flag 1 and rethrown, as in DeployLocal.
                ProgressUpdate(e.Message, 1);
                throw e;
            }
        }

        #endregion

        /// <summary>
        /// Request the user name, password and save credentials if the connect failed.
        /// </summary>
        /// <param name="SaveCredentials">
        /// Indicates whether the credentials were saved.
        /// </param>
        public override DialogResult RequestCredentialsConnect(ref bool SaveCredentials)
        {
            // Deployment never prompts. Instead of showing a credentials dialog, this override
            // always throws.
            Trace.WriteLine("DeployServer::RequestCredentialsConnect");
            throw new Exception("Missing credentials");
        }

        /// <summary>
        /// Show the website copy dialog
        /// </summary>
        /// <param name="dirty"></param>
        public void ShowWebsiteCopy(ref int dirty)
        {
            // The connection's local and server folders are set from this server's paths before
            // the connection is handed to the dialog.
            Connection.LocalDirectory = localPath;
            Connection.ServerDirectory = RemotePath;
            using (WebCopyDialog dialog = new UI.WebCopyDialog(Connection))
            {
                dialog.ShowDialog();
            }
            // dirty is always reset to 0 after the dialog closes, whatever the user did in it.
            dirty = 0;
        }

        #region IVSPhpDeploy Members

        /// <summary>
        /// The COM interface's Close is forwarded to the base implementation.
        /// </summary>
        void IVSPhpDeploy.Close()
        {
            base.Close();
        }

        #endregion
    }
}
