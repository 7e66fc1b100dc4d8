/*
 * Gives FTP, SFTP and FTPS browsing and file operations to the IVSPhpRemoteServer COM interface,
 * built on the BasicServer connection. Init validates the protocol and initializes the base. Each
 * operation then calls CheckConnection, works through the shared exFTPConnection and, on a
 * SocketException, sets exFTPConnection to null before rethrowing. Listings come back as
 * comma-terminated strings or arrays. Downloads to an existing local file go through a temp file,
 * so unchanged content is left untouched, and library downloads land in a hidden ".libraries"
 * folder. The class also prompts for FTP and HTTP credentials in retry loops, and its explicit
 * interface members forward to the base.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PHPProjectExtLib;
using System.Windows.Forms;
using Lorronex.Vs.Php.RemoteServices.Properties;
using Lorronex.Vs.Php.RemoteServices.UI;
using Microsoft.Win32;
using System.Net.Sockets;

#endregion

namespace Lorronex.Vs.Php.RemoteServices
{

    /// <summary>
    /// Remote Server access without deploy support
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8D4EDCB6-F715-4c7b-869C-9354BB29739D")]
    public class RemoteServer : BasicServer, IVSPhpRemoteServer
    {
        /// <summary>
        /// This static flag is shared by every instance in the process, so the validation callback
        /// is attached only once however many RemoteServer objects are created.
        /// </summary>
        private static bool certificatePolicySet = false;

        /// <summary>
        /// Constructor - Initializes the class
        /// </summary>
        public
            RemoteServer()
        {
            // Saving credentials is on by default, and the SaveCredentials property exposes it as
            // 1 or 0.
            saveCredentials = true;

            if (!certificatePolicySet)
            {
                // The callback accepts a server certificate only when there are no SSL policy
                // errors. Because ServicePointManager is process-wide, it affects every connection
                // in the process that relies on it, not just this object.
                ServicePointManager.ServerCertificateValidationCallback
                    += delegate(
                        Object sender,
                        X509Certificate certificate,
                        X509Chain chain,
                        System.Net.Security.SslPolicyErrors sslPolicyErrors)
                        {
                            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                        };
                certificatePolicySet = true;
            }
        }

        #region Implementation of IVSPhpRemoteServer

        public void Init(VSPhpRemoteProtocol protocol, string server, int port, string username, string password)
        {
            // This short overload passes empty strings for the directory, options and local path.
            this.Init(protocol, server, port, username, password, "", "", "");
        }

        /// <summary>
        /// Initializes the class
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="directory"></param>
        public
            void
            Init(VSPhpRemoteProtocol protocol, string server, int port, string username, string password, string directory, string options, string localPath)
        {
            Trace.WriteLine("RemoteServer::Init");
            // SMB, which DeployServer accepts, is rejected here.
            if (protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_FTP && protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP && protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_FTPS)
            {
                throw new Exception("Only FTP, SFTP and FTP/S are allowed");
            }
            
            base.Initialize(protocol, server, port, username, password, directory, options, localPath);
        }
        
        /// <summary>
        /// Gets a remote directory file list
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public
            string
            GetFileList(string directory)
        {
            Trace.WriteLine("RemoteServer::GetFileList");
            try
            {
                CheckConnection();
                // Only entries that are not directories are kept, each followed by a comma, as in
                // "a.php,b.txt,". An empty directory gives "".
                EnterpriseDT.Net.Ftp.FTPFile[] remoteFiles = exFTPConnection.GetFileInfos(CleanPath(directory));
                StringBuilder sb = new StringBuilder();
                foreach (EnterpriseDT.Net.Ftp.FTPFile remoteFile in remoteFiles)
                {
                    if (!remoteFile.Dir)
                    {
                        sb.Append(remoteFile.Name);
                        sb.Append(",");
                    }
                }

                return sb.ToString();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // After a socket failure the connection is dropped, so the next CheckConnection
                // starts a fresh one instead of reusing a broken socket.
                exFTPConnection = null;
                throw e;
            }
        }

        /// <summary>
        /// Gets a remote directory directory list
        /// </summary>
        public 
            string
            GetDirectoryList(string directory)
        {
            Trace.WriteLine("RemoteServer::GetDirectoryList");
            try
            {
                CheckConnection();
                EnterpriseDT.Net.Ftp.FTPFile[] remoteFiles = exFTPConnection.GetFileInfos(CleanPath(directory));
                StringBuilder sb = new StringBuilder();
                foreach (EnterpriseDT.Net.Ftp.FTPFile remoteFile in remoteFiles)
                {
                    // Directories other than "." and ".." are kept, each followed by "/,", as in
                    // "inc/,lib/,".
                    if (remoteFile.Dir && remoteFile.Name != ".." && remoteFile.Name != ".")
                    {
                        sb.Append(remoteFile.Name);
                        sb.Append("/,");
                    }
                }

                return sb.ToString();
            }
            catch (SocketException e)
            {
                Trace.WriteLine("RemoteServer::GetDirectoryList - error: " + e.Message);
                exFTPConnection = null;
                throw e;
            }
            catch (Exception e)
            {
                // Errors other than socket errors are traced and rethrown, but the connection is
                // kept.
                Trace.WriteLine("RemoteServer::GetDirectoryList - error: " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Gets a remote directory file list
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public
        string[]
            GetDirectoryListArray(string directory)
        {
            Trace.WriteLine("RemoteServer::GetDirectoryListArray");
            try
            {
                CheckConnection();
                // This uses the same filter as GetDirectoryList but returns bare names. The
                // collection is copied into an array of exactly its size, so an empty directory
                // gives an empty array.
                StringCollection sc = new StringCollection();
                EnterpriseDT.Net.Ftp.FTPFile[] remoteFiles = exFTPConnection.GetFileInfos(CleanPath(directory));
                foreach (EnterpriseDT.Net.Ftp.FTPFile remoteFile in remoteFiles)
                {
                    if (remoteFile.Dir && remoteFile.Name != ".." && remoteFile.Name != ".")
                    {
                        sc.Add(remoteFile.Name);
                    }
                }

                string[] sa = new string[sc.Count];
                sc.CopyTo(sa, 0);
                return sa;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }
        
        public
            void RenameFile(string oldName, string newName)
        {
            Trace.WriteLine("RemoteServer::RenameFile");
            try
            {
                CheckConnection();
                // The configured remote directory must be non-empty. It becomes the working
                // directory, so the cleaned names are resolved against it.
                if (directory.Length == 0)
                {
                    throw new Exception("Remote directory property not set");
                }
                exFTPConnection.ChangeWorkingDirectory(directory);
                oldName = CleanPath(oldName);
                newName = CleanPath(newName);
                exFTPConnection.RenameFile(oldName,newName);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }

        public
            void RenameDirectory(string oldName, string newName)
        {
            Trace.WriteLine("RemoteServer::RenameDirectory");
            try
            {
                CheckConnection();
                if (directory.Length == 0)
                {
                    throw new Exception("Remote directory property not set");
                }
                // This follows the same sequence as RenameFile, including the call to
                // exFTPConnection.RenameFile.
                exFTPConnection.ChangeWorkingDirectory(directory);
                oldName = CleanPath(oldName);
                newName = CleanPath(newName);
                exFTPConnection.RenameFile(oldName,newName);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
            
        }

        /// <summary>
        /// Get Remote File
        /// </summary>
        /// <param name="remoteFile"></param>
        public
            void GetFile(string remoteFile)
        {
            Trace.WriteLine("RemoteServer::GetFile");
            try
            {
                CheckConnection();
                if (directory.Length == 0)
                {
                    throw new Exception("Remote directory property not set");
                }
                exFTPConnection.ChangeWorkingDirectory(directory);
                // The local target is built from the raw argument before CleanPath runs. For
                // example, localPath "C:\site" and "inc/a.php" give "C:\site\inc/a.php".
                FileInfo local = new FileInfo(localPath + "\\" + remoteFile);
                remoteFile = CleanPath(remoteFile);
                if (!local.Exists)
                {
                    // When there is no local copy, the file is downloaded straight to its final
                    // place.
                    exFTPConnection.DownloadFile(local.FullName, remoteFile);
                }
                else
                {
                    // Download file to temp file to check if new file or existing file
                    FileInfo temp = new FileInfo(Path.GetTempFileName());
                    try
                    {
                        exFTPConnection.DownloadFile(temp.FullName, remoteFile);
                        // The download goes to a temp file first, and the local copy is rewritten
                        // only if its content differs. An unchanged file therefore keeps its
                        // timestamp. The temp file is deleted even when the download throws.
                        if (!BasicServer.FilesEqual(temp.FullName, local.FullName))
                        {
                            temp.CopyTo(local.FullName, true);
                        }
                    }
                    finally
                    {
                        temp.Delete();
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }

        /// <summary>
        /// Retrieves a remote file to a specified local file
        /// </summary>
        /// <param name="remoteFile"></param>
        /// <param name="localFile"></param>
        public
            void GetFile2(string remoteFile, string localFile)
        {
            Trace.WriteLine("RemoteServer::GetFile2");
            try
            {
                CheckConnection();
                // The working directory is set to the root, so remoteFile is resolved from "/"
                // rather than from the configured directory. The local target is localFile exactly
                // as given.
                exFTPConnection.ChangeWorkingDirectory("/");
                remoteFile = CleanPath(remoteFile);
                FileInfo local = new FileInfo(localFile);
                if (!local.Exists)
                {
                    exFTPConnection.DownloadFile(localFile, remoteFile);
                }
                else
                {
                    // Download file to temp file to check if new file or existing file
                    FileInfo temp = new FileInfo(Path.GetTempFileName());
                    try
                    {
                        exFTPConnection.DownloadFile(temp.FullName, remoteFile);
                        // This uses the same temp-file comparison as GetFile: localFile is
                        // overwritten only when its content differs, and the temp file is removed
                        // in every case.
                        if (!BasicServer.FilesEqual(temp.FullName, localFile))
                        {
                            temp.CopyTo(localFile, true);
                        }
                    }
                    finally
                    {
                        temp.Delete();
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }
        
        /// <summary>
        /// Deletes a remote directory and its contents
        /// </summary>
        /// <param name="remoteFolder"></param>
        public    
            void 
            DeleteDirectory(string remoteFolder)
        {
            // false: remoteFolder is relative to the remote directory.
            Trace.WriteLine("RemoteServer::DeleteDirectory");
            base.DeleteDirectory(remoteFolder, false);
        }
        

        /// <summary>
        /// Allow the user to select a single file from the FTP Server
        /// </summary>
        public
            string
            SelectRemoteFile(string startFile)
        {
            Trace.WriteLine("RemoteServer::SelectRemoteFile");
            try
            {
                CheckConnection();
                // Returns the dialog's FileName on OK and null for any other result.
                RemoteFileOpenDialog ofd = new RemoteFileOpenDialog(this,exFTPConnection, startFile,false,true);
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    return ofd.FileName;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }

        /// <summary>
        /// Allow the user to select a directory from the FTP Server
        /// </summary>
        public
            string
            GetLibraryReference()
        {
            Trace.WriteLine("RemoteServer::GetLibraryReference");
            try
            {
                CheckConnection();

                // Browsing starts at the configured remote directory, and the method returns the
                // chosen Directory on OK or null otherwise.
                RemoteFileOpenDialog ofd = new RemoteFileOpenDialog(this, exFTPConnection, directory, true, false);
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    return ofd.Directory;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }

        /// <summary>
        /// Allow the user to select a directory from the FTP Server
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localPath"></param>
        public
            string
            DownloadLibrary(string remotePath, string localPath)
        {
            Trace.WriteLine("RemoteServer::DownloadLibrary");
            try
            {
                CheckConnection();

                // The localPath parameter here and in DownloadDirectory hides the localPath field
                // that GetFile uses.
                remotePath = CleanPath(remotePath);

                // The target folder is created before the dialog opens. If the user cancels, the
                // folder is deleted recursively, including any files already downloaded into it,
                // unless it already held a library downloaded before.
                string path = GetDownloadLibraryPath(remotePath, localPath);
                DirectoryInfo local = new DirectoryInfo(path);
                if (!local.Exists)
                {
                    local.Create();
                }
                // This is true when the folder already holds any file or subfolder before the
                // dialog runs. GetDownloadLibraryPath has already created the folder, so the
                // Create above only runs if it has disappeared since.
                bool downloadedBefore = local.GetFileSystemInfos().Length > 0;
                // The dialog performs the download from remotePath into path, and OK returns that
                // local path.
                DownloadFolderDialog dfd = new DownloadFolderDialog(exFTPConnection, remotePath, path);
                if (dfd.ShowDialog() == DialogResult.OK)
                {
                    return path;
                }
                else
                {
                    if (!downloadedBefore)
                    {
                        local.Delete(true);
                    }
                    return null;
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }

        /// <summary>
        /// Downloads the desired directory
        /// </summary>
        /// <param name="remotePath">Source directory</param>
        /// <param name="localPath">Destination directory</param>
        public
            bool
            DownloadDirectory(string remotePath, string localPath)
        {
            Trace.WriteLine("RemoteServer::DownloadDirectory");
            try
            {
                CheckConnection();
                
                DirectoryInfo local = new DirectoryInfo(localPath);
                // This records whether this call created the folder, which decides whether a
                // cancel removes it.
                bool created = !local.Exists;
                if (created)
                {
                    local.Create();
                }

                remotePath = CleanPath(remotePath);
                DownloadFolderDialog dfd = new DownloadFolderDialog(exFTPConnection, remotePath, localPath);
                if (dfd.ShowDialog() == DialogResult.OK)
                {
                    return true;
                }
                else
                {
                    // Cancelling deletes localPath recursively when this call created it; a folder
                    // that already existed keeps its content.
                    if (created)
                    {
                        local.Delete(true);
                    }
                    return false;
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                exFTPConnection = null;
                throw e;
            }
        }

        /// <summary>
        /// Given the specified path, this function returns a path to the download
        /// location, this directory can be used to download the FTP folder.  One thing
        /// this function will do is create the directory if it does not exist.
        /// </summary>
        /// <param name="remotePath">The root remote folder to get.</param>
        /// <param name="localPath">The local destination directory.</param>
        public 
            string
            GetDownloadLibraryPath(string remotePath, string localPath)
        {
            Trace.WriteLine("RemoteServer::GetDownloadLibraryPath");
            // Makes sure localPath and a hidden ".libraries" subfolder exist. It then builds a
            // subfolder named after remotePath with '/' and '\' turned into '_'. Example:
            // "C:\proj" and "/lib/pear" give "C:\proj\.libraries\_lib_pear", which is created if
            // missing and returned as a full path.
            DirectoryInfo local = new DirectoryInfo(localPath);
            if (!local.Exists)
            {
                local.Create();
            }
            DirectoryInfo localLib = new DirectoryInfo(localPath + "\\.libraries");
            if (!localLib.Exists)
            {
                localLib.Create();
                // A new DirectoryInfo is made after Create because FileSystemInfo caches its
                // state, and the Hidden flag must be added to the new folder's real attributes.
                localLib = new DirectoryInfo(localPath + "\\.libraries");
                localLib.Attributes = localLib.Attributes | FileAttributes.Hidden;
            }
            else
            {
                // A folder that already exists is made hidden too, if it is not hidden already.
                if ((localLib.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    localLib.Attributes = localLib.Attributes | FileAttributes.Hidden;
                }
            }

            remotePath = remotePath.Replace('/', '_');
            remotePath = remotePath.Replace('\\', '_');
            DirectoryInfo dirdest = new DirectoryInfo(localLib.ToString() + "\\" + remotePath);
            if (!dirdest.Exists)
            {
                dirdest.Create();
            }
            return dirdest.FullName;
        }

        public override DialogResult RequestCredentialsConnect(ref bool SaveCredentials)
        {
            Trace.WriteLine("RemoteServer::RequestCredentialsConnect");
            // The URL is only shown in the form, built from the connection's protocol name,
            // address, port and the configured directory.
            string url = string.Format("{0}://{1}:{2}/{3}"
                , exFTPConnection.Protocol.ToString()
                , exFTPConnection.ServerAddress
                , exFTPConnection.ServerPort
                , directory);
            
            CredentialsForm ccw = new CredentialsForm(exFTPConnection.Protocol.ToString(), url);
            // On OK the entered credentials are tried with Connect. Success stores them in
            // internalUsername and internalPassword, copies the form's SaveCredentials, and
            // returns OK. Failure shows the error and shows the same form again. Cancel returns,
            // and any other result loops again.
            for (;;)
            {
                DialogResult result = ccw.ShowDialog();
                if (result == DialogResult.OK)
                {
                    try
                    {
                        exFTPConnection.UserName = ccw.Username;
                        exFTPConnection.Password = ccw.Password;
                        
                        exFTPConnection.Connect();
                        SaveCredentials = ccw.SaveCredentials;
                        
                        internalUsername = ccw.Username;
                        internalPassword = ccw.Password;
                        return result;
                    } 
                    catch (Exception e)
                    {
                        MessageBox.Show( e.Message, Resources.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    
                }
                else if (result == DialogResult.Cancel)
                {
                    return result;
                }

            }
        }

        /// <summary>
        /// Downloads a webpage
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static 
            string 
            DownloadDocument(string url)
        {
            Trace.WriteLine("RemoteServer::DownloadDocument");
            // Retries until the download succeeds. A 401 response prompts for HTTP credentials and
            // retries with them, while a cancelled prompt or any other error rethrows. The bytes
            // are decoded with the WebClient's Encoding property.
            WebClient wc = new WebClient();
            for(;;)
            {
                try
                {
                    byte[] data = wc.DownloadData(url);
                    return wc.Encoding.GetString(data);
                }
                catch (WebException e)
                {
                    HttpWebResponse response = e.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        CredentialsForm ccw = new CredentialsForm("HTTP", url);
                        if (ccw.ShowDialog() == DialogResult.OK)
                        {
                            wc.Credentials = new NetworkCredential(ccw.Username, ccw.Password);
                        }
                        else
                        {
                            throw e;
                        }
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps the flag to an int for COM. The setter treats only 1 as true, so any other value,
        /// such as 2 or -1, turns saving off.
        /// </summary>
        public int SaveCredentials
        {
            get
            {
                 return saveCredentials ? 1 : 0;
            }
            set
            {
                saveCredentials = value == 1;
            }
        }
        
        /// <summary>
        /// These lowercase properties read and write the same internal credential fields that
        /// RequestCredentialsConnect fills after a successful connect.
        /// </summary>
        public string password
        {
            get { return internalPassword; }
            set { internalPassword = value; }
        }

        public string username
        {
            get { return internalUsername; }
            set { internalUsername = value; }
        }
        #endregion

        #region IVSPhpRemoteServer Members

        void IVSPhpRemoteServer.Close()
        {
            base.Close();
        }

        /// <summary>
        /// The interface's one-argument path members map to the base overloads that take a single
        /// argument, while DeployServer calls the overloads that take two.
        /// </summary>
        void IVSPhpRemoteServer.PutFile(string d)
        {
            base.PutFile(d);
        }

        void IVSPhpRemoteServer.DeleteFile(string d)
        {
            base.DeleteFile(d);
        }

        void IVSPhpRemoteServer.CreateDirectory(string d)
        {
            base.CreateDirectory(d);
        }

        bool IVSPhpRemoteServer.FileExists(string d)
        {
            return base.FileExists(d);
        }

        bool IVSPhpRemoteServer.RemoteFileExists(string d)
        {
            return base.RemoteFileExists(d);
        }

        bool IVSPhpRemoteServer.DirectoryExists(string d)
        {
            return base.DirectoryExists(d);
        }

        void IVSPhpRemoteServer.Reconnect()
        {
            base.Reconnect();
        }
        #endregion
    }
}
