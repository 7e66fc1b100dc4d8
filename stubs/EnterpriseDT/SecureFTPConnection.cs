// Stand-in for the connection classes of the EnterpriseDT FTP library, with the members that
// BasicServer, RemoteServer, DeployServer and the dialogs call. FTP and explicit FTPS are handed on
// to FluentFTP, SFTP to SSH.NET; so are the settings they act on (passive or active mode, transfer
// type, keep-alive, server validation, authentication method and keyboard-interactive answers).
// The others are kept as given. The licence owner and key are kept as given too: this stand-in has
// no licence logic.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EnterpriseDT.Net.Ftp.Ssh;
using EnterpriseDT.Net.Ssh;
using EnterpriseDT.Util.Debug;
using FluentFTP;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace EnterpriseDT.Net.Ftp
{
    public class FTPConnection
    {
        /// <summary>
        /// Whether FTP connections write their trace (commands and replies) to System.Diagnostics.Trace.
        /// </summary>
        public static bool LogToTrace { get; set; }

        public static LogLevel LogLevel { get; set; } = LogLevel.Information;
    }

    public class SecureFTPConnection : FTPConnection
    {
        private readonly object sync = new object();
        private FtpClient ftp;
        private SftpClient sftp;
        private string serverDirectory;
        private int serverPort;
        private volatile bool cancelTransfer;
        private volatile bool transferring;

        public string LicenseOwner { get; set; }
        public string LicenseKey { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServerAddress { get; set; }
        public FileTransferProtocol Protocol { get; set; }
        public FTPTransferType TransferType { get; set; } = FTPTransferType.BINARY;
        public FTPConnectMode ConnectMode { get; set; } = FTPConnectMode.PASV;
        /// <summary>In passive mode, connect to the server's own address, not the one PASV names.</summary>
        public bool AutoPassiveIPSubstitution { get; set; }
        public SecureFTPServerValidationType ServerValidation { get; set; }
        public AuthenticationType AuthenticationMethod { get; set; }
        public SSHAuthPrompt[] KBIPrompts { get; set; }
        public bool KeepAliveIdle { get; set; }
        public int KeepAlivePeriodSecs { get; set; } = 60;
        /// <summary>Whether the transfer events are raised.</summary>
        public bool EventsEnabled { get; set; } = true;
        /// <summary>Whether the callbacks of Begin* calls run on the thread that made the call, when it has a message loop.</summary>
        public bool UseGuiThreadIfAvailable { get; set; }
        public string LocalDirectory { get; set; }

        public event FTPFileTransferEventHandler Downloading;
        public event FTPFileTransferEventHandler Downloaded;
        public event BytesTransferredHandler BytesTransferred;

        /// <summary>
        /// 21 for FTP and FTPS, 22 for SFTP, unless set.
        /// </summary>
        public int ServerPort
        {
            get { return serverPort != 0 ? serverPort : (Protocol == FileTransferProtocol.SFTP ? 22 : 21); }
            set { serverPort = value; }
        }

        public bool IsConnected
        {
            get
            {
                FtpClient f = ftp;
                SftpClient s = sftp;
                return (f != null && f.IsConnected) || (s != null && s.IsConnected);
            }
        }

        public bool IsTransferring
        {
            get { return transferring; }
        }

        /// <summary>
        /// The working directory; setting it changes to it, or, before Connect, to it on connecting.
        /// A folder that doesn't exist yet (a deploy target that DeployServer creates) leaves the
        /// working directory as it was.
        /// </summary>
        public string ServerDirectory
        {
            get
            {
                if (!IsConnected)
                    return serverDirectory;
                return Call(() => ftp != null ? ftp.GetWorkingDirectory() : sftp.WorkingDirectory);
            }
            set
            {
                serverDirectory = value;
                if (IsConnected && DirectoryExists(value))
                    ChangeWorkingDirectory(value);
            }
        }

        public void Connect()
        {
            Close();
            lock (sync)
            {
                Translate<object>(() =>
                {
                    if (Protocol == FileTransferProtocol.SFTP)
                        ConnectSftp();
                    else
                        ConnectFtp();
                    return null;
                });
            }
            if (!string.IsNullOrEmpty(serverDirectory))
                ChangeWorkingDirectory(serverDirectory);
        }

        private void ConnectFtp()
        {
            FtpClient client = new FtpClient(ServerAddress, UserName, Password, ServerPort);
            client.Config.EncryptionMode = Protocol == FileTransferProtocol.FTPSExplicit
                ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            client.Config.ValidateAnyCertificate = ServerValidation == SecureFTPServerValidationType.None;
            client.Config.DataConnectionType = ConnectMode == FTPConnectMode.ACTIVE ? FtpDataConnectionType.PORT
                : AutoPassiveIPSubstitution ? FtpDataConnectionType.PASVEX : FtpDataConnectionType.PASV;
            client.Config.DownloadDataType = client.Config.UploadDataType =
                TransferType == FTPTransferType.ASCII ? FtpDataType.ASCII : FtpDataType.Binary;
            client.Config.SocketKeepAlive = KeepAliveIdle;
            if (LogToTrace)
                client.LegacyLogger = (level, message) =>
                {
                    if (LogLevel >= TraceLevel(level))
                        Trace.WriteLine(message);
                };
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }
            ftp = client;
        }

        private static LogLevel TraceLevel(FtpTraceLevel level)
        {
            switch (level)
            {
                case FtpTraceLevel.Error: return LogLevel.Error;
                case FtpTraceLevel.Warn: return LogLevel.Warning;
                case FtpTraceLevel.Info: return LogLevel.Information;
                default: return LogLevel.Debug;
            }
        }

        private void ConnectSftp()
        {
            AuthenticationMethod method;
            if (AuthenticationMethod == AuthenticationType.KeyboardInteractive)
            {
                KeyboardInteractiveAuthenticationMethod interactive = new KeyboardInteractiveAuthenticationMethod(UserName);
                interactive.AuthenticationPrompt += (sender, e) =>
                {
                    foreach (AuthenticationPrompt prompt in e.Prompts)
                        foreach (SSHAuthPrompt answer in KBIPrompts ?? new SSHAuthPrompt[0])
                            if (prompt.Request.IndexOf(answer.Prompt, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                prompt.Response = answer.Response;
                                break;
                            }
                };
                method = interactive;
            }
            else
            {
                method = new PasswordAuthenticationMethod(UserName, Password ?? "");
            }
            SftpClient client = new SftpClient(new ConnectionInfo(ServerAddress, ServerPort, UserName, method));
            if (KeepAliveIdle)
                client.KeepAliveInterval = TimeSpan.FromSeconds(KeepAlivePeriodSecs);
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }
            sftp = client;
        }

        public void Close()
        {
            lock (sync)
            {
                if (ftp != null)
                {
                    if (ftp.IsConnected)
                        ftp.Disconnect();
                    ftp.Dispose();
                    ftp = null;
                }
                if (sftp != null)
                {
                    if (sftp.IsConnected)
                        sftp.Disconnect();
                    sftp.Dispose();
                    sftp = null;
                }
            }
        }

        public void ChangeWorkingDirectory(string directory)
        {
            Call<object>(() =>
            {
                if (ftp != null) ftp.SetWorkingDirectory(directory); else sftp.ChangeDirectory(directory);
                return null;
            });
        }

        /// <summary>
        /// The entries of a folder ("" for the working directory), without "." and "..".
        /// </summary>
        public FTPFile[] GetFileInfos(string directory)
        {
            return Call(() =>
            {
                List<FTPFile> files = new List<FTPFile>();
                if (ftp != null)
                {
                    foreach (FtpListItem item in string.IsNullOrEmpty(directory) ? ftp.GetListing() : ftp.GetListing(directory))
                    {
                        bool dir = item.Type == FtpObjectType.Directory;
                        files.Add(new FTPFile(item.Name, dir, item.Size, item.Modified,
                            item.Chmod > 0 ? FTPFile.UnixPermissions(dir, Convert.ToInt32(item.Chmod.ToString(), 8)) : null));
                    }
                }
                else
                {
                    foreach (Renci.SshNet.Sftp.ISftpFile item in sftp.ListDirectory(string.IsNullOrEmpty(directory) ? "." : directory))
                    {
                        if (item.Name == "." || item.Name == "..")
                            continue;
                        files.Add(new FTPFile(item.Name, item.IsDirectory, item.Length, item.LastWriteTime,
                            FTPFile.UnixPermissions(item.IsDirectory, SftpMode(item.Attributes))));
                    }
                }
                return files.ToArray();
            });
        }

        private static int SftpMode(Renci.SshNet.Sftp.SftpFileAttributes a)
        {
            bool[] bits = { a.OwnerCanRead, a.OwnerCanWrite, a.OwnerCanExecute, a.GroupCanRead, a.GroupCanWrite,
                a.GroupCanExecute, a.OthersCanRead, a.OthersCanWrite, a.OthersCanExecute };
            int mode = 0;
            foreach (bool bit in bits)
                mode = (mode << 1) | (bit ? 1 : 0);
            return mode;
        }

        /// <summary>
        /// Whether a file (not a folder) of that path exists.
        /// </summary>
        public bool Exists(string remoteFile)
        {
            return Call(() => ftp != null ? ftp.FileExists(remoteFile)
                : sftp.Exists(remoteFile) && !sftp.GetAttributes(remoteFile).IsDirectory);
        }

        public bool DirectoryExists(string remoteDirectory)
        {
            return Call(() => ftp != null ? ftp.DirectoryExists(remoteDirectory)
                : sftp.Exists(remoteDirectory) && sftp.GetAttributes(remoteDirectory).IsDirectory);
        }

        /// <summary>
        /// Makes one folder; its parent must exist.
        /// </summary>
        public void CreateDirectory(string directory)
        {
            Call<object>(() =>
            {
                if (ftp != null)
                {
                    if (!ftp.CreateDirectory(directory, false) && !ftp.DirectoryExists(directory))
                        throw new FTPException("Could not create directory " + directory);
                }
                else
                {
                    sftp.CreateDirectory(directory);
                }
                return null;
            });
        }

        public void DeleteFile(string remoteFile)
        {
            Call<object>(() =>
            {
                if (ftp != null) ftp.DeleteFile(remoteFile); else sftp.DeleteFile(remoteFile);
                return null;
            });
        }

        /// <summary>
        /// Deletes a folder with everything in it.
        /// </summary>
        public void DeleteDirectoryTree(string directory)
        {
            Call<object>(() =>
            {
                if (ftp != null) ftp.DeleteDirectory(directory); else DeleteSftpTree(directory);
                return null;
            });
        }

        private void DeleteSftpTree(string directory)
        {
            foreach (Renci.SshNet.Sftp.ISftpFile item in sftp.ListDirectory(directory))
            {
                if (item.Name == "." || item.Name == "..")
                    continue;
                if (item.IsDirectory) DeleteSftpTree(item.FullName); else sftp.DeleteFile(item.FullName);
            }
            sftp.DeleteDirectory(directory);
        }

        public void RenameFile(string from, string to)
        {
            Call<object>(() =>
            {
                if (ftp != null) ftp.Rename(from, to); else sftp.RenameFile(from, to);
                return null;
            });
        }

        public void UploadFile(string localPath, string remoteFile, bool append)
        {
            using (FileStream local = File.OpenRead(localPath))
                UploadStream(local, remoteFile, append);
        }

        public void UploadByteArray(byte[] bytes, string remoteFile, bool append)
        {
            UploadStream(new MemoryStream(bytes), remoteFile, append);
        }

        private void UploadStream(Stream local, string remoteFile, bool append)
        {
            Call<object>(() =>
            {
                if (ftp != null)
                {
                    if (ftp.UploadStream(local, remoteFile, append ? FtpRemoteExists.AddToEnd : FtpRemoteExists.Overwrite) == FtpStatus.Failed)
                        throw new FTPException("Could not upload " + remoteFile);
                }
                else if (append)
                {
                    using (Stream remote = sftp.Open(remoteFile, FileMode.Append, FileAccess.Write))
                        local.CopyTo(remote);
                }
                else
                {
                    sftp.UploadFile(local, remoteFile, true);
                }
                return null;
            });
        }

        public void DownloadFile(string localPath, string remoteFile)
        {
            Call<object>(() =>
            {
                DownloadFile(localPath, remoteFile, null);
                return null;
            });
        }

        /// <summary>
        /// progress gets the running byte count. A failed download leaves no local file behind.
        /// </summary>
        private void DownloadFile(string localPath, string remoteFile, Action<long> progress)
        {
            if (ftp != null)
            {
                FtpStatus status = ftp.DownloadFile(localPath, remoteFile, FtpLocalExists.Overwrite, FtpVerify.None,
                    progress == null ? (Action<FtpProgress>)null : p => progress(p.TransferredBytes));
                if (status == FtpStatus.Failed)
                    throw new FTPException("Could not download " + remoteFile);
                return;
            }
            try
            {
                using (FileStream local = File.Create(localPath))
                    sftp.DownloadFile(remoteFile, local);
            }
            catch
            {
                File.Delete(localPath);
                throw;
            }
            if (progress != null)
                progress(new FileInfo(localPath).Length);
        }

        public IAsyncResult BeginGetFileInfos(string directory, AsyncCallback callback, object state)
        {
            return Begin(() => GetFileInfos(directory), callback, state);
        }

        public FTPFile[] EndGetFileInfos(IAsyncResult result)
        {
            return (FTPFile[])((AsyncResult)result).End();
        }

        /// <summary>
        /// Downloads the files of remoteDirectory that filter accepts into localDirectory, and those
        /// of its subfolders too when recursive, raising Downloading, BytesTransferred and
        /// Downloaded for each. CancelTransfer, or a handler's Cancel, stops it after the current file.
        /// With UseGuiThreadIfAvailable, the events are raised on the calling thread's message loop too.
        /// </summary>
        public IAsyncResult BeginDownloadMultiple(string localDirectory, string remoteDirectory, FileFilter filter,
            bool recursive, AsyncCallback callback, object state)
        {
            cancelTransfer = false;
            transferring = true;
            SynchronizationContext gui = UseGuiThreadIfAvailable ? SynchronizationContext.Current : null;
            return Begin(() =>
            {
                try
                {
                    DownloadTree(localDirectory, remoteDirectory, filter, recursive, gui);
                }
                finally
                {
                    transferring = false;
                }
                return null;
            }, callback, state);
        }

        /// <summary>
        /// Waits for a BeginDownloadMultiple to end; throws what stopped it.
        /// </summary>
        public void EndDownloadMultiple(IAsyncResult result)
        {
            ((AsyncResult)result).End();
        }

        private void DownloadTree(string localDirectory, string remoteDirectory, FileFilter filter, bool recursive,
            SynchronizationContext gui)
        {
            Directory.CreateDirectory(localDirectory);
            foreach (FTPFile file in GetFileInfos(remoteDirectory))
            {
                if (cancelTransfer)
                    return;
                string remotePath = remoteDirectory.TrimEnd('/') + "/" + file.Name;
                string localPath = Path.Combine(localDirectory, file.Name);
                if (file.Dir)
                {
                    if (recursive)
                        DownloadTree(localPath, remotePath, filter, true, gui);
                    continue;
                }
                if (filter != null && !filter(file))
                    continue;

                FTPFileTransferEventArgs transfer = new FTPFileTransferEventArgs(localPath, remotePath);
                Raise(Downloading, transfer, gui, true);
                if (transfer.Cancel)
                {
                    cancelTransfer = true;
                    return;
                }
                Call<object>(() =>
                {
                    // Posted, not sent: the connection stays locked while the file transfers.
                    DownloadFile(localPath, remotePath,
                        count => Raise(BytesTransferred, new BytesTransferredEventArgs(count), gui, false));
                    return null;
                });
                Raise(Downloaded, transfer, gui, true);
                if (transfer.Cancel)
                {
                    cancelTransfer = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Calls each handler in turn, on gui's thread when given: waiting for them when wait, else
        /// queued. A handler's error goes to the trace and stops neither the others nor the transfer.
        /// </summary>
        private void Raise(Delegate handlers, EventArgs e, SynchronizationContext gui, bool wait)
        {
            if (!EventsEnabled || handlers == null)
                return;
            SendOrPostCallback raise = ignored =>
            {
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(this, e);
                    }
                    catch (TargetInvocationException error)
                    {
                        Trace.WriteLine("Transfer event handler failed: " + error.InnerException);
                    }
                }
            };
            if (gui == null)
                raise(null);
            else if (wait)
                gui.Send(raise, null);
            else
                gui.Post(raise, null);
        }

        /// <summary>
        /// Asks a running BeginDownloadMultiple to stop; returns at once.
        /// </summary>
        public void CancelTransfer()
        {
            cancelTransfer = true;
        }

        /// <summary>
        /// Runs one request at a time on the open connection.
        /// </summary>
        private T Call<T>(Func<T> request)
        {
            lock (sync)
            {
                if (ftp == null && sftp == null)
                    throw new FTPException("Not connected");
                return Translate(request);
            }
        }

        /// <summary>
        /// Turns the served packages' errors into this library's; socket errors pass unchanged.
        /// </summary>
        private static T Translate<T>(Func<T> request)
        {
            try
            {
                return request();
            }
            catch (FluentFTP.Exceptions.FtpException e)
            {
                SocketException socket = e.InnerException as SocketException;
                if (socket != null)
                    throw socket;
                throw new FTPException(e.Message, e);
            }
            catch (SshException e)
            {
                throw new SFTPException(e.Message, e);
            }
        }

        /// <summary>
        /// Runs work on a pool thread. The callback runs once it is done: with UseGuiThreadIfAvailable,
        /// on the calling thread's message loop, where IsCompleted also turns true.
        /// </summary>
        private IAsyncResult Begin(Func<object> work, AsyncCallback callback, object state)
        {
            AsyncResult result = new AsyncResult(state);
            SynchronizationContext gui = UseGuiThreadIfAvailable ? SynchronizationContext.Current : null;
            ThreadPool.QueueUserWorkItem(unused =>
            {
                try
                {
                    result.Value = work();
                }
                catch (Exception e)
                {
                    result.Error = e;
                }
                result.Done.Set();
                if (gui != null)
                    gui.Post(ignored => result.Complete(callback), null);
                else
                    result.Complete(callback);
            });
            return result;
        }

        private class AsyncResult : IAsyncResult
        {
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal object Value;
            internal Exception Error;
            private volatile bool completed;

            internal AsyncResult(object state)
            {
                AsyncState = state;
            }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return Done; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return completed; }
            }

            internal void Complete(AsyncCallback callback)
            {
                completed = true;
                if (callback != null)
                    callback(this);
            }

            internal object End()
            {
                Done.WaitOne();
                if (Error != null)
                    throw Error;
                return Value;
            }
        }
    }
}
