// Stand-in for the EnterpriseDT FTP library: the enums, delegates, event arguments, file entries and
// exceptions that its callers name. SecureFTPConnection.cs holds the connection, Forms/ the controls.
using System;

namespace EnterpriseDT.Util.Debug
{
    /// <summary>
    /// How much of the connection's trace is written; each level includes the ones before it.
    /// </summary>
    public enum LogLevel
    {
        Off,
        Fatal,
        Error,
        Warning,
        Information,
        Debug,
        All,
    }
}

namespace EnterpriseDT.Net.Ssh
{
    public enum AuthenticationType
    {
        Password,
        KeyboardInteractive,
    }
}

namespace EnterpriseDT.Net.Ftp.Ssh
{
    /// <summary>
    /// An answer for keyboard-interactive authentication: given to each server prompt whose text
    /// contains Prompt, ignoring case.
    /// </summary>
    public abstract class SSHAuthPrompt
    {
        protected SSHAuthPrompt(string prompt, string response)
        {
            Prompt = prompt;
            Response = response;
        }

        public string Prompt { get; private set; }

        public string Response { get; private set; }
    }

    public class SSHPasswordPrompt : SSHAuthPrompt
    {
        public SSHPasswordPrompt(string password) : base("password", password)
        {
        }
    }

    /// <summary>
    /// An SFTP server refused a request or could not be reached.
    /// </summary>
    public class SFTPException : FTPException
    {
        public SFTPException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace EnterpriseDT.Net.Ftp
{
    public enum FileTransferProtocol
    {
        FTP,
        FTPSExplicit,
        SFTP,
    }

    public enum FTPTransferType
    {
        ASCII,
        BINARY,
    }

    public enum FTPConnectMode
    {
        ACTIVE,
        PASV,
    }

    public enum SecureFTPServerValidationType
    {
        /// <summary>Any server certificate is accepted.</summary>
        None,
        /// <summary>The server certificate must be valid and trusted by this machine.</summary>
        Automatic,
    }

    public enum TransferDirection
    {
        UPLOAD = 1,
        DOWNLOAD = 2,
    }

    public delegate bool FileFilter(FTPFile file);

    public delegate void FTPFileTransferEventHandler(object sender, FTPFileTransferEventArgs e);

    public delegate void BytesTransferredHandler(object sender, BytesTransferredEventArgs e);

    /// <summary>
    /// A handler that sets Cancel stops the transfer of this and the remaining files.
    /// </summary>
    public class FTPFileTransferEventArgs : EventArgs
    {
        public FTPFileTransferEventArgs(string localPath, string remoteFile)
        {
            LocalPath = localPath;
            RemoteFile = remoteFile;
        }

        public string LocalPath { get; private set; }

        public string RemoteFile { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// ByteCount is the running count of the file being transferred.
    /// </summary>
    public class BytesTransferredEventArgs : EventArgs
    {
        public BytesTransferredEventArgs(long byteCount)
        {
            ByteCount = byteCount;
        }

        public long ByteCount { get; private set; }
    }

    /// <summary>
    /// A remote file or folder. Permissions is the Unix form ("-rw-r--r--"), or null when the
    /// server gives none.
    /// </summary>
    public class FTPFile
    {
        public FTPFile(string name, bool dir, long size, DateTime lastModified, string permissions)
        {
            Name = name;
            Dir = dir;
            Size = size;
            LastModified = lastModified;
            Permissions = permissions;
        }

        public string Name { get; private set; }

        public bool Dir { get; private set; }

        public long Size { get; private set; }

        public DateTime LastModified { get; private set; }

        public string Permissions { get; private set; }

        internal static string UnixPermissions(bool dir, int mode)
        {
            char[] text = "-rwxrwxrwx".ToCharArray();
            text[0] = dir ? 'd' : '-';
            for (int bit = 0; bit < 9; bit++)
                if ((mode & (1 << (8 - bit))) == 0)
                    text[bit + 1] = '-';
            return new string(text);
        }
    }

    /// <summary>
    /// An FTP server refused a request or could not be reached.
    /// </summary>
    public class FTPException : Exception
    {
        public FTPException(string message) : base(message)
        {
        }

        public FTPException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
