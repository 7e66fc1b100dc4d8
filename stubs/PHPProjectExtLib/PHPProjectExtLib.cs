// Stand-in for PHPProjectExtLib, the COM interop library of the IDE's PHP project system (the host
// that creates RemoteServer and DeployServer and calls them through these interfaces). It holds the
// protocol enum, the two COM surfaces and the deploy event source, as their callers use them.
using System.Runtime.InteropServices;

namespace PHPProjectExtLib
{
    /// <summary>
    /// BasicServer names the values vsphp_remote_protocol_*, RemoteServer and DeployServer
    /// PRP_PROTOCOL_*; each PRP_ name equals its twin. SMB is the file protocol: a share that is
    /// copied to through the file system.
    /// </summary>
    public enum VSPhpRemoteProtocol
    {
        vsphp_remote_protocol_unknown = 0,
        vsphp_remote_protocol_ftp = 1,
        vsphp_remote_protocol_ftps = 2,
        vsphp_remote_protocol_sftp = 3,
        vsphp_remote_protocol_file = 4,
        PRP_PROTOCOL_FTP = vsphp_remote_protocol_ftp,
        PRP_PROTOCOL_FTPS = vsphp_remote_protocol_ftps,
        PRP_PROTOCOL_SFTP = vsphp_remote_protocol_sftp,
        PRP_PROTOCOL_SMB = vsphp_remote_protocol_file,
    }

    /// <summary>
    /// A handler sets retVal to 1 to cancel the deploy.
    /// </summary>
    [ComVisible(false)]
    public delegate void ProgressDelegate(string msg, int error, out int retVal);

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IVSPhpDeployEvents
    {
        void Progress(string msg, int error, out int retVal);
    }

    public interface IVSPhpRemoteServer
    {
        void Init(VSPhpRemoteProtocol protocol, string server, int port, string username, string password);
        void Init(VSPhpRemoteProtocol protocol, string server, int port, string username, string password, string directory, string options, string localPath);
        void Close();
        void Reconnect();
        string GetFileList(string directory);
        string GetDirectoryList(string directory);
        string[] GetDirectoryListArray(string directory);
        void PutFile(string localFile);
        void GetFile(string remoteFile);
        void GetFile2(string remoteFile, string localFile);
        void DeleteFile(string remoteFile);
        void RenameFile(string oldName, string newName);
        void RenameDirectory(string oldName, string newName);
        void CreateDirectory(string remoteFolder);
        void DeleteDirectory(string remoteFolder);
        bool FileExists(string remoteFile);
        bool RemoteFileExists(string remoteFile);
        bool DirectoryExists(string remoteDir);
        string SelectRemoteFile(string startFile);
        string GetLibraryReference();
        string DownloadLibrary(string remotePath, string localPath);
        bool DownloadDirectory(string remotePath, string localPath);
        string GetDownloadLibraryPath(string remotePath, string localPath);
        int SaveCredentials { get; set; }
        string password { get; set; }
        string username { get; set; }
    }

    public interface IVSPhpDeploy
    {
        void Init(VSPhpRemoteProtocol protocol, string server, int port, string username, string password, string directory, string options, string localPath);
        void Close();
        void AddFile(string fileName);
        void ClearFileList();
        void Deploy(int force);
        void DeployLocal(bool forceDeploy);
        void DeployRemote(bool forceDeploy);
        void ShowWebsiteCopy(ref int dirty);
    }
}
