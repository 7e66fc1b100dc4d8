/*
 * Wraps one file-transfer connection (FTP, FTPS or SFTP) to a remote server and resolves relative
 * names against a configured remote root directory. It answers file and directory queries,
 * uploads, deletes and creates directories. Initialize must run first: it builds and configures
 * the connection, calls Connect, which loops and prompts for credentials through the abstract
 * RequestCredentialsConnect, and then records the settings. CheckConnection and Reinitialize use
 * those recorded settings to rebuild the connection whenever it is missing or dropped. On a
 * SocketException, most operations set the connection field to null so the next call rebuilds it.
 * Directory-existence answers can be kept in dirCache, and listed modification times are shifted
 * by a server-to-client clock offset that is measured once.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;



namespace Lorronex.Vs.Php.RemoteServices
{
	/// <summary>
	/// Abstract base for remote deployment targets. A subclass must supply the credentials prompt
	/// and may override ProgressUpdate to report progress or cancel.
	/// </summary>
	public abstract class BasicServer
	{
		#region Protected properties
		/// <summary>
		/// Server clock minus local clock. FileModifiedTime subtracts it from listed times, and it
		/// stays zero until CalculateTimeDifference succeeds.
		/// </summary>
		protected	TimeSpan															timeDiff;
		/// <summary>
		/// These settings are stored by Initialize so that Reinitialize can replay it with the same
		/// values.
		/// </summary>
		protected	PHPProjectExtLib.VSPhpRemoteProtocol	protocol;
		/// <summary>
		/// Local root folder that the one-argument PutFile prepends, joined with a backslash.
		/// </summary>
		protected	string																localPath;
		/// <summary>
		/// Remote root directory that relative names resolve against. Most operations throw if it
		/// is null or empty.
		/// </summary>
		protected	string																directory;
		/// <summary>
		/// XML text of an Options object, which Initialize deserialises into connectionOptions.
		/// </summary>
		protected	string																options;	
		protected EnterpriseDT.Net.Ftp.SecureFTPConnection	exFTPConnection;
		/// <summary>
		/// Maps an absolute directory path, ending in the separator, to whether that directory
		/// exists. While this is null, every lookup goes to the server.
		/// </summary>
		protected	System.Collections.Hashtable				dirCache = null;
		protected Options													connectionOptions;
		protected string													server;
		protected int															port;
		/// <summary>
		/// Copied back from the connection after Connect, so credentials entered at the prompt
		/// carry over to Reinitialize. Connect clears it after a failed attempt.
		/// </summary>
		protected System.String												internalUsername;
		protected System.String												internalPassword;
		/// <summary>
		/// Ensures the probe upload in CalculateTimeDifference runs at most once per successful
		/// measurement.
		/// </summary>
		protected bool														timeDifferenceCalculated;
		/// <summary>
		/// Passed by reference to RequestCredentialsConnect so the prompt can read and change it.
		/// </summary>
		protected bool														saveCredentials = true;
		/// <summary>
		/// Explicit separator. The value '\0' means GetSlash infers the separator from directory.
		/// </summary>
		protected char														slash = '\0';
		#endregion 

		/// <summary>
		/// Asks the user for credentials. When it returns Cancel, Connect throws the
		/// UserCancelAuthentication message; any other result makes Connect leave its loop.
		/// </summary>
		public abstract System.Windows.Forms.DialogResult RequestCredentialsConnect(ref bool saveCredentials);

		#region Constructor
		/// <summary>
		/// Starts with a zero clock offset, default options (passive mode) and the offset marked as
		/// not yet measured.
		/// </summary>
		public BasicServer()
		{
			timeDiff = new TimeSpan(0);
			connectionOptions = new Options();
			timeDifferenceCalculated = false;
		}
		#endregion

		#region Connection Initialization
		/// <summary>
		/// For ftp, ftps and sftp this builds a fresh connection, configures it, connects, and then
		/// stores the settings and resolves the remote root. For file it only stores the values,
		/// and for unknown it throws. Any other protocol value changes nothing.
		/// </summary>
		protected void Initialize(PHPProjectExtLib.VSPhpRemoteProtocol protocol, 
			string server, 
			int port,
			string username, 
			string password, 
			string directory, 
			string options, 
			string localPath)
		{
			Trace.WriteLine("BasicServer::Initialize");
			Trace.WriteLine(string.Format("Initializing {0}://{1}@{2}:{3}/{4}",protocol, username, server, port, directory));
			if( protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_ftp ||
				protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_ftps ||
				protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_sftp
				)
			{
				// A live connection is closed before it is replaced, so its session is not left
				// open.
				if( exFTPConnection != null && exFTPConnection.IsConnected )
				{
					Close();
				}
                exFTPConnection = new EnterpriseDT.Net.Ftp.SecureFTPConnection();

				// Library trace logging is controlled by the registry values DeployTrace, a
				// boolean string, and DeployLevel, a log-level name matched case-insensitively.
				Microsoft.Win32.RegistryKey HKLMroot = Lorronex.Vs.Php.Utils.PackageHelper.GetHKLMRootKey();

				if ( HKLMroot == null )
				{
					EnterpriseDT.Net.Ftp.FTPConnection.LogToTrace = false;

				}
				else
				{
					try
					{
						// A DeployTrace value that bool.Parse rejects, such as "yes", throws into
						// the catch below. "True" turns tracing on.
						string LogToTrace = (string)HKLMroot.GetValue("DeployTrace");
						if (LogToTrace != null)
						{
							bool bResult = bool.Parse(LogToTrace);
							if (bResult)
							{
								EnterpriseDT.Net.Ftp.FTPConnection.LogToTrace = true;
								
								string LogLevel = (string)HKLMroot.GetValue("DeployLevel");
								if (LogLevel != null)
									EnterpriseDT.Net.Ftp.FTPConnection.LogLevel = (EnterpriseDT.Util.Debug.LogLevel)System.Enum.Parse(typeof(EnterpriseDT.Util.Debug.LogLevel), LogLevel, true);
							}
							else
								EnterpriseDT.Net.Ftp.FTPConnection.LogToTrace = false;
						}

					}
					catch (System.Exception)
					{
						// Any failed read or parse falls back to error-level logging and leaves
						// LogToTrace as it was.
						EnterpriseDT.Net.Ftp.FTPConnection.LogLevel = EnterpriseDT.Util.Debug.LogLevel.Error;
					}
				}

				// set our license
				exFTPConnection.LicenseOwner="ExampleLicensee" ;
				exFTPConnection.LicenseKey="<LICENSE_KEY>";

				//Set Initial Values
				if( username != null ) exFTPConnection.UserName = username;
				// When the username is null, the connection's user stays unset, and Connect then
				// calls RequestCredentialsConnect.
				if( password != null ) exFTPConnection.Password = password;
				exFTPConnection.AutoPassiveIPSubstitution = true;
				exFTPConnection.EventsEnabled = true;
				exFTPConnection.UseGuiThreadIfAvailable = true;
				exFTPConnection.ServerAddress = server;

				// deal with port - we might be using default
				if( port != 0 ) exFTPConnection.ServerPort = port;

				// set connection options
				if( options != null && options.Length > 0 )
				{
					// Deserialises the options XML as UTF-8 bytes. A null or empty string keeps
					// the current connectionOptions, which is passive mode on the first call.
					System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(connectionOptions.GetType());
					System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
					byte[] packet = enc.GetBytes(options);
					System.IO.MemoryStream memStr = new System.IO.MemoryStream(packet);
					connectionOptions = (Options)s.Deserialize(memStr);
				}
				// Every transfer uses binary mode, and the keep-alive runs every second while the
				// connection is idle.
				exFTPConnection.TransferType = EnterpriseDT.Net.Ftp.FTPTransferType.BINARY;
				exFTPConnection.KeepAliveIdle = true;
				exFTPConnection.KeepAlivePeriodSecs = 1;
				// Only an explicit Active setting selects active mode; anything else uses passive
				// mode.
				if( connectionOptions.FtpConnectionType == FtpConnectionType.Active )
				{
					exFTPConnection.ConnectMode = EnterpriseDT.Net.Ftp.FTPConnectMode.ACTIVE;
				}
				else
				{
					exFTPConnection.ConnectMode = EnterpriseDT.Net.Ftp.FTPConnectMode.PASV;
				}
				// Server validation is off by default, and only the FTPS branch below switches it
				// to Automatic.
				exFTPConnection.ServerValidation = EnterpriseDT.Net.Ftp.SecureFTPServerValidationType.None;
				if( protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_ftp )
				{
					Trace.WriteLine("RemoteServices using FTP");
					exFTPConnection.Protocol = EnterpriseDT.Net.Ftp.FileTransferProtocol.FTP;
				}
				else if( protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_ftps )
				{
					Trace.WriteLine("RemoteServices using FTPS");
					exFTPConnection.Protocol = EnterpriseDT.Net.Ftp.FileTransferProtocol.FTPSExplicit;
					exFTPConnection.ServerValidation = EnterpriseDT.Net.Ftp.SecureFTPServerValidationType.Automatic;
				}
				else if( protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_sftp )
				{
					Trace.WriteLine("RemoteServices using SFTP");
					exFTPConnection.Protocol = EnterpriseDT.Net.Ftp.FileTransferProtocol.SFTP;
				}
				
				// Connect runs before any field is stored. If it throws, the previous protocol,
				// server and credentials remain for a later Reinitialize.
				Connect();

				//Now get ready outside data 
				this.protocol = protocol;
				this.server = server;
				this.port = port;
				// Reads the credentials back from the connection so that values entered at the
				// prompt are kept.
				this.internalUsername = exFTPConnection.UserName;
				this.internalPassword = exFTPConnection.Password;
				this.localPath = localPath;
				this.options = options;
				// Clears the separator so that GetSlash infers it again from the new directory.
				this.slash = '\0';
				// An empty root uses the server's directory after login, and "/" is kept as is. A
				// bare name such as "www" with server directory "/home/u" becomes "/home/u/www". A
				// path with a parent, such as "/var/www", is used unchanged and made the working
				// directory.
				if( directory == null || directory.Length == 0 )
				{
					this.directory = exFTPConnection.ServerDirectory;
				}
				else
				{
					if(directory == "/")
						this.directory = directory;
					else
					{
						string parentDir = GetParentDirectory(directory);
						if( parentDir.Length == 0 )
						{
							this.directory = exFTPConnection.ServerDirectory;
							this.directory += GetSlash();
							this.directory += directory;
							this.directory = CleanPath(this.directory);					
						}
						else
						{
							this.directory = directory;
							exFTPConnection.ServerDirectory = directory;
						}
					}
				}
			}
			else if( protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_file )
			{
				this.protocol = protocol;
				this.server = server;
				this.port = port;
				this.internalUsername = username;
				this.internalPassword = password;
				this.localPath = localPath;
				this.directory = directory;
				this.options = options;
			}
			else if( protocol == PHPProjectExtLib.VSPhpRemoteProtocol.vsphp_remote_protocol_unknown )
			{
				throw new Exception("Can not initialize using undefined protocol");
			}
		}
		
		/// <summary>
		/// Closes and discards the connection, then replays Initialize with the stored, already
		/// resolved directory. If credentials were cleared by a failed attempt, the prompt appears
		/// again.
		/// </summary>
		public void Reinitialize()
		{
			Trace.WriteLine("BasicServer::Reinitialize");
			Close();
			this.exFTPConnection = null;

			Initialize(this.protocol, this.server, this.port, this.internalUsername, this.internalPassword, this.directory, this.options, this.localPath);
		}
		#endregion

		#region Generic closeing methods
		/// <summary>
		/// Rebuilds when the field is null, which every SocketException handler sets, or when the
		/// session has dropped.
		/// </summary>
		public void CheckConnection()
		{
			Trace.WriteLine("BasicServer::CheckConnection");
			if( exFTPConnection == null || ! exFTPConnection.IsConnected )
			{
				this.Reinitialize();
			}
		}
		/// <summary>
		/// Closes only a live connection and keeps the object; Reinitialize and Reconnect are the
		/// ones that null the field.
		/// </summary>
		public void Close( )
		{
			Trace.WriteLine("BasicServer::Close");
			if( exFTPConnection != null && exFTPConnection.IsConnected )
			{
				exFTPConnection.Close();
			}
		}
		#endregion
		
		#region
		public string LocalPath
		{
			get
			{
				return localPath;
			}
			set
			{
				localPath = value;
			}
		}

		public string RemotePath
		{
			get
			{
				return directory;
			}
			set
			{
				// A trailing forward slash is removed when the root is assigned, so joining with
				// GetSlash does not double it.
				directory = removeTrailingSlash(value);
			}
		}

		/// <summary>
		/// Strips a single trailing forward slash: "/a/b//" becomes "/a/b/". "/" is returned
		/// unchanged, and a backslash is left in place. The input must be non-empty.
		/// </summary>
		public string removeTrailingSlash( string remoteDirectory )
		{
			Trace.WriteLine("BasicServer::removeTrailingSlash (Alex Function)");
	
			if (remoteDirectory == "/")
				return remoteDirectory;

			if ( remoteDirectory[ remoteDirectory.Length - 1] == '/' )
			{
				return remoteDirectory.Substring( 0 , remoteDirectory.Length - 1 );
			}		
			return remoteDirectory;
		}

		public bool FileExists( string remoteFile )
		{
			Trace.WriteLine("BasicServer::FileExists");
			// The name is taken as relative to the remote root.
			return this.FileExists(remoteFile, false ); 
		}
		public bool RemoteFileExists( string remoteFile )
		{
			Trace.WriteLine("BasicServer::RemoteFileExists");
			// The name is taken as an absolute server path.
			return this.FileExists(remoteFile, true ); 
		}
		/// <summary>
		/// Cleans the name and, unless it is absolute, joins it to directory with GetSlash. Library
		/// FTP or SFTP errors count as "does not exist". A socket error drops the connection and is
		/// rethrown.
		/// </summary>
		public bool FileExists( string remoteFile, bool absolutePath )
		{
			Trace.WriteLine("BasicServer::FileExists");
			try
			{
				CheckConnection();
				// The root must be set even when the path is absolute.
				if( directory == null || directory.Length == 0 )
				{
					throw new Exception("Remote directory property not set");
				}
				remoteFile = CleanPath(remoteFile);
				string absoluteRemoteFile;
				if(absolutePath)
					absoluteRemoteFile = remoteFile;
				else
					absoluteRemoteFile = this.directory + GetSlash() + remoteFile;

				return this.exFTPConnection.Exists(absoluteRemoteFile);
			}
			catch(EnterpriseDT.Net.Ftp.Ssh.SFTPException )
			{
				return false;
			}
			catch(EnterpriseDT.Net.Ftp.FTPException)
			{
				return false;
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		/// <summary>
		/// Splits the name into folder and file, lists the folder and returns the first
		/// non-directory entry with that name, shifted by timeDiff. For "sub/a.php" with root
		/// "/www", it lists "/www/sub/" and looks for "a.php". If nothing matches, it throws
		/// FileNotFound.
		/// </summary>
		public DateTime FileModifiedTime( string remoteFile, bool absolutePath )
		{
			Trace.WriteLine("BasicServer::FileModifiedTime");
			try
			{
				CheckConnection();
				if( directory == null || directory.Length == 0 )
				{
					throw new Exception("Remote directory property not set");
				}
				string remoteFilePath = this.GetFileDirectory(remoteFile);
				string remoteFileName = this.GetFileName(remoteFile);

				string absoluteRemoteFilePath;
				if(absolutePath)
					absoluteRemoteFilePath = remoteFilePath;
				else
					absoluteRemoteFilePath = this.directory + GetSlash() + remoteFilePath;

				EnterpriseDT.Net.Ftp.FTPFile[] list = this.exFTPConnection.GetFileInfos(absoluteRemoteFilePath);
				// Runs after the listing. The first call uploads and deletes a probe file in
				// RemotePath, so that directory must exist or be creatable.
				this.CalculateTimeDifference();
				foreach(EnterpriseDT.Net.Ftp.FTPFile thisFile in list)
				{
					if(! thisFile.Dir && thisFile.Name == remoteFileName )
					{
						// If the server clock is 5 minutes ahead, timeDiff is +5 min, and a listed
						// time of 12:05 is returned as 12:00 local time.
						return thisFile.LastModified-this.timeDiff ;
					}
				}
				throw new Exception(String.Format(Properties.Resources.FileNotFound, remoteFileName));
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		public bool DirectoryExists( string remoteDir )
		{
			Trace.WriteLine("BasicServer::DirectoryExists " + remoteDir);
			return DirectoryExists(remoteDir, false);
		}
		/// <summary>
		/// Removes one trailing separator first, so that "/www/a/" checks "/www/" rather than
		/// "/www/a/". A bare name with no separator yields an empty parent, which DirectoryExists
		/// rejects.
		/// </summary>
		public bool ParentDirectoryExists( string remoteDir, bool absolute )
		{
			Trace.WriteLine("BasicServer::ParentDirectoryExists " + remoteDir);
			//remove last slash - or else we get the same directory
			remoteDir = CleanPath(remoteDir);
			if( remoteDir[remoteDir.Length - 1] == '/' || remoteDir[remoteDir.Length - 1] == '\\' )
			{
				remoteDir = remoteDir.Substring(0, remoteDir.Length - 1);
			}
			string parentDir = GetParentDirectory(remoteDir);
			return DirectoryExists(parentDir, absolute);
		}
		public bool ParentDirectoryExists( string remoteFile )
		{
			Trace.WriteLine("BasicServer::ParentDirectoryExists " + remoteFile);
			return this.ParentDirectoryExists(remoteFile, false);
		}
		/// <summary>
		/// The same relative name is used on both sides. With LocalPath "C:\site", "inc/a.php"
		/// reads "C:\site\inc/a.php" and writes "inc/a.php" under the remote root after changing
		/// into it.
		/// </summary>
		public void PutFile( string localFile )
		{
			Trace.WriteLine("BasicServer::PutFile");
			try
			{
				CheckConnection();
				if( directory == null || directory.Length == 0 )
				{
					throw new Exception("Remote directory property not set");
				}
				exFTPConnection.ChangeWorkingDirectory(directory);
				exFTPConnection.UploadFile(this.LocalPath + "\\" + localFile, CleanPath(localFile), false);
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		/// <summary>
		/// The local path is used exactly as given. The remote name is cleaned but not joined to
		/// directory, so a relative name resolves against the connection's current working
		/// directory.
		/// </summary>
		public void PutFile( string localFile, string remoteFile )
		{
			Trace.WriteLine("BasicServer::PutFile to " + remoteFile);
			try
			{
				CheckConnection();
				if( remoteFile == null ||remoteFile.Length == 0 )
				{
					throw new Exception("Invalid remote file");
				}
				exFTPConnection.UploadFile(localFile, CleanPath(remoteFile), false);
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		/// <summary>
		/// Builds an absolute path ending in the separator and answers from dirCache when possible;
		/// otherwise it asks the server. Relative names resolve against the connection's
		/// ServerDirectory, not against the directory field. For example, with ServerDirectory
		/// "/www", "img" becomes "/www/img/".
		/// </summary>
		public bool DirectoryExists( string remoteFile, bool absolute )
		{
			Trace.WriteLine(string.Format("BasicServer::DirectoryExists {0} - absolute: {1}",remoteFile,absolute));
			if( (directory == null || directory.Length == 0) && !absolute )
			{
				throw new Exception("Remote directory property not set");
			}
			if( remoteFile == null || remoteFile.Length == 0 )
			{
				throw new Exception("Asking if directory exists but directory name is empty.");
			}

			remoteFile = CleanPath(remoteFile);
			if( remoteFile == "/" )
			{
				// The root always exists, so this returns without connecting, because
				// CheckConnection comes later.
				return true;
			}
			//Fix directory remoteFile ending
			if( remoteFile[remoteFile.Length-1] != GetSlash())
			{
				// Adding the separator makes "img" and "img/" share one cache key.
				remoteFile = remoteFile + GetSlash();
			}
			//Connection ServerDirectory
			CheckConnection();
			string connectionDirectory = this.exFTPConnection.ServerDirectory;
			//Fix directory remoteFile ending
			if( connectionDirectory[connectionDirectory.Length-1] != GetSlash())
			{
				connectionDirectory = connectionDirectory + GetSlash();
			}

			string absolutePath;
			if( absolute )
			{
				absolutePath = CleanPath(remoteFile);
			}
			else
			{
				absolutePath = CleanPath(connectionDirectory + remoteFile);
			}

			Trace.WriteLine("BasicServer::DirectoryExists " + absolutePath);
			if(dirCache != null && dirCache.ContainsKey(absolutePath))
			{
				bool exists = (bool)dirCache[absolutePath];
				Trace.WriteLine("BasicServer::DirectoryExists " + absolutePath + " found in cache. Exists: " + exists.ToString());
				return exists;
			}

			try
			{
				bool exists = exFTPConnection.DirectoryExists(absolutePath);
				// Only answers the server actually gave are cached. Library errors return false
				// without caching.
				if(dirCache != null)
					dirCache.Add(absolutePath, exists);
				return exists;
			}
			catch(EnterpriseDT.Net.Ftp.Ssh.SFTPException )
			{
				return false;
			}
			catch(EnterpriseDT.Net.Ftp.FTPException )
			{
				return false;
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		public void CreateDirectory( string remoteFolder )
		{
			Trace.WriteLine("BasicServer::CreateDirectory");
			// The folder is taken as relative to the remote root.
			this.CreateDirectory(remoteFolder, false);
		}
		/// <summary>
		/// A relative folder is created after changing into directory. An absolute folder first
		/// creates any missing parents recursively. For "/a/b/c" when only "/a" exists: "/a/b/" is
		/// missing, so it recurses, finds "/a/" present, creates "/a/b/", then creates "/a/b/c".
		/// The recursion stops at "/", which DirectoryExists reports as present.
		/// </summary>
		public void CreateDirectory( string remoteFolder, bool absolute )
		{
			Trace.WriteLine("BasicServer::CreateDirectory");
			try
			{
				CheckConnection();
				if (!absolute)
				{
					if( directory == null || directory.Length == 0 )
					{
						throw new Exception("Remote directory property not set");
					}
				}
				if (absolute)
				{
					Trace.WriteLine("Creating directory: " + remoteFolder);
				}
				else
				{
					Trace.WriteLine("Creating directory: " + directory + GetSlash() + remoteFolder);
				}
				remoteFolder = CleanPath(remoteFolder);
				if( !absolute )
				{
					exFTPConnection.ChangeWorkingDirectory(directory);
				}
				else
				{
					string parentDir = GetParentDirectory(remoteFolder);
					if( ! this.DirectoryExists(parentDir, true) )
					{
						CreateDirectory(parentDir, true);
					}
				}
				exFTPConnection.CreateDirectory(remoteFolder);

				if(dirCache != null)
				{
					// DirectoryExists keys the cache by the folder with its trailing slash
					string cacheKey = remoteFolder[remoteFolder.Length-1] == GetSlash() ? remoteFolder : remoteFolder + GetSlash();
					// Overwriting covers a folder that was cached as absent, because Hashtable.Add
					// would throw on the existing key.
					if(dirCache.ContainsKey(cacheKey))
					{
						//override
						dirCache[cacheKey] = true;
					}
					else
						dirCache.Add(cacheKey, true);
				}
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		/// <summary>
		/// The name is relative to the remote root, because the working directory is changed there
		/// first. The joined path is built only for the trace message.
		/// </summary>
		public void DeleteFile( string remoteFile )
		{
			Trace.WriteLine("BasicServer::DeleteFile");
			try
			{
				CheckConnection();
				if( directory == null || directory.Length == 0 )
				{
					throw new Exception("Remote directory property not set");
				}
				exFTPConnection.ChangeWorkingDirectory(directory);
				Trace.WriteLine("Delete file: " + directory + GetSlash() + remoteFile);
				exFTPConnection.DeleteFile(CleanPath(remoteFile));
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		/// <summary>
		/// Removes the whole tree under the folder. When the folder is absolute, the working
		/// directory is left unchanged.
		/// </summary>
		public void DeleteDirectory( string remoteFolder, bool absolute )
		{
			Trace.WriteLine("BasicServer::DeleteDirectory");
			try
			{
				CheckConnection();
				if( directory.Length == 0 )
				{
					throw new Exception("Remote directory property not set");
				}
				if( !absolute )
				{
					exFTPConnection.ChangeWorkingDirectory(directory);
				}
				exFTPConnection.DeleteDirectoryTree(CleanPath(remoteFolder));
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				throw socketException;
			}
		}
		/// <summary>
		/// Like Reinitialize, but a socket error is shown in a message box instead of being thrown,
		/// and the field is left null so the next CheckConnection tries again. Other exceptions
		/// still propagate.
		/// </summary>
		public void Reconnect()
		{
			Trace.WriteLine("BasicServer::Reconnect");
			try
			{
				if( exFTPConnection != null ) 
				{
					Close();
					exFTPConnection = null;
				}
				Reinitialize();
			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				exFTPConnection = null;
				System.Windows.Forms.MessageBox.Show(socketException.Message, "VS.Php", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}

		protected void Connect()
		{
			// Each loop pass closes any live session. If there is no username, it prompts and then
			// leaves the loop. Otherwise it reports progress, connects (SFTP through SSHConnect)
			// and confirms the connection. A failed attempt clears the credentials, so the next
			// pass prompts again.
			Trace.WriteLine("BasicServer::Connect");
            try 
			{
				while (true)
				{   
					if(exFTPConnection.IsConnected)
						exFTPConnection.Close();

					if( exFTPConnection.UserName == null )
					{
						System.Windows.Forms.DialogResult result = RequestCredentialsConnect(ref saveCredentials);
						if(result == System.Windows.Forms.DialogResult.Cancel)
						{
							throw new Exception(Properties.Resources.UserCancelAuthentication);
						}
						else
							break;			// go outside out of while(true) 
					}

					try
					{
						// A false return calls DeployCancel, which throws the cancellation message
						// and ends the attempt.
						bool progressStatus = this.ProgressUpdate(string.Format(Properties.Resources.ConnectingToServer, exFTPConnection.ServerAddress), 0);
						if(! progressStatus )
						{
							// user abort
							this.DeployCancel();
						}
						if( exFTPConnection.Protocol == EnterpriseDT.Net.Ftp.FileTransferProtocol.SFTP )
							SSHConnect();
						else
							exFTPConnection.Connect();


						progressStatus = this.ProgressUpdate(string.Format(Properties.Resources.ConnectedToServer, exFTPConnection.ServerAddress), 0);
						if(! progressStatus )
						{
							// user abort
							this.DeployCancel();
						}

						if(! exFTPConnection.IsConnected )
							throw new Exception("Fail to connect to server");
			
						// we have made a connection
						break;
					}
					catch(System.Net.Sockets.SocketException socketException)
					{
						// Socket errors skip the credential reset and leave the loop, reaching the
						// caller through the outer catch.
						throw socketException;
					}
					catch(System.Exception e) when (e.Message != Properties.Resources.DeployCancelledByUser)
					{
						// fail - report
						exFTPConnection.UserName = null;
						// Every other failure, including "Fail to connect", is treated as rejected
						// credentials. Cancellation is excluded by the message filter, so it
						// leaves the loop instead of causing a new prompt.
						internalUsername = null;
						internalPassword = null;
					}
				}

			}
			catch(System.Exception e)
			{
				// Traces the failure and rethrows it, whether it is a user cancel, a socket error
				// or a thrown prompt cancellation.
				Trace.WriteLine(e.Message);
				throw e;
			}
		}
		/// <summary>
		/// Tries password authentication first. On any failure it retries with keyboard-interactive
		/// authentication and answers the prompt with the same password. A failure of the second
		/// attempt propagates to Connect.
		/// </summary>
		protected void SSHConnect()
		{
			Trace.WriteLine("BasicServer::SSHConnect");
			try
			{
				//See if Password authentication works for this server
				exFTPConnection.AuthenticationMethod = EnterpriseDT.Net.Ssh.AuthenticationType.Password;
				exFTPConnection.Connect();
			}
			catch(System.Exception )
			{
				//Try other methods - probably keyboart interactive
				EnterpriseDT.Net.Ftp.Ssh.SSHAuthPrompt[] prompts = new EnterpriseDT.Net.Ftp.Ssh.SSHAuthPrompt[] {new EnterpriseDT.Net.Ftp.Ssh.SSHPasswordPrompt(exFTPConnection.Password)};
				exFTPConnection.KBIPrompts = prompts ;
				exFTPConnection.AuthenticationMethod = EnterpriseDT.Net.Ssh.AuthenticationType.KeyboardInteractive;
				exFTPConnection.Connect();
			}
		}

		public EnterpriseDT.Net.Ftp.SecureFTPConnection Connection
		{
			get
			{
				// May be null after a socket error until CheckConnection or Reconnect rebuilds it.
				return exFTPConnection;
			}
		}
		#endregion

		#region Remote file manipulation helpers
		/// <summary>
		/// Converts backslashes to slashes and returns everything up to and including the last
		/// slash. "a\b\c.php" gives "a/b/", a bare "c.php" gives "", and "a/b/" is returned
		/// unchanged.
		/// </summary>
		protected string GetFileDirectory( string file )
		{
			Trace.WriteLine("BasicServer::GetFileDirectory");
			int slashPos = file.IndexOf('\\');
			if( slashPos != -1 )
				file = file.Replace('\\', '/');
			slashPos = file.LastIndexOf('/');
			if( slashPos == -1 ) return "";
			if( slashPos == (file.Length - 1) ) return file;
			return file.Substring(0, slashPos+1);
		}

		/// <summary>
		/// Drops one trailing slash, then takes the folder part: "/a/b/" gives "/a/", "/a" gives
		/// "/", and "a" gives "". The input must be non-empty.
		/// </summary>
		protected string GetParentDirectory( string file )
		{
			Trace.WriteLine("BasicServer::GetParentDirectory");
			int slashPos = file.IndexOf('\\');
			if( slashPos != -1 )
				file = file.Replace('\\', '/');
			if( file[file.Length-1] == '/' )
				file = file.Substring(0, file.Length - 1);
			return GetFileDirectory(file);
		}

		/// <summary>
		/// Returns the text after the last slash: "a/b/c.php" gives "c.php". A trailing slash gives
		/// "", and a name without a slash is returned as is.
		/// </summary>
		protected string GetFileName( string file )
		{
			Trace.WriteLine("BasicServer::GetFileName");
			int slashPos = file.IndexOf('\\');
			if( slashPos != -1 )
				file = file.Replace('\\', '/');
			slashPos = file.LastIndexOf('/');
			if( slashPos == -1 ) return file;
			if( slashPos == (file.Length - 1) ) return "";
			return file.Substring(slashPos+1);
		}

		/// <summary>
		/// Returns the last segment of a folder path, ignoring one trailing slash: "/a/b/" gives
		/// "b".
		/// </summary>
		protected string GetDirectoryName( string file )
		{	
			Trace.WriteLine("BasicServer::GetDirectoryName");
			int slashPos = file.IndexOf('\\');
			if( slashPos != -1 )
				file = file.Replace('\\', '/');
			if( file[file.Length-1] == '/' )
				file = file.Substring(0, file.Length - 1);
			return GetFileName(file);
		}

		public char GetSlash()
		{
			// An explicit separator wins. Otherwise the separator is a backslash if directory
			// contains one, and a forward slash if not, which requires directory to be non-null.
			if( slash != '\0' ) return slash;

			int slashPos = directory.IndexOf('\\');
			if( slashPos == -1 )
				return '/';
			return '\\';
		}

		#endregion

		#region Miscellaneous static helper methods
		/// <summary>
		/// Reads both local files, computes their MD5 digests and compares the hex strings, so
		/// equal content returns true. Both files stay open until the digests are computed.
		/// </summary>
		public static bool FilesEqual(string file1, string file2)
		{
			Trace.WriteLine("BasicServer::FilesEqual");

			byte[] hash1, hash2;
			using (System.IO.Stream fs1 = System.IO.File.OpenRead(file1))
			using (System.IO.Stream fs2 = System.IO.File.OpenRead(file2))
			{
				System.Security.Cryptography.MD5CryptoServiceProvider md5prov =
					new System.Security.Cryptography.MD5CryptoServiceProvider();					
				hash1 = md5prov.ComputeHash(fs1);
				hash2 = md5prov.ComputeHash(fs2);						
			}

			string strhash1 = System.BitConverter.ToString(hash1);
			string strhash2 = System.BitConverter.ToString(hash2);

			return ( strhash1 == strhash2 );
		}
		#endregion

		#region Private/Protected helper methods
		protected void CalculateTimeDifference()
		{
			// This guard makes later calls free. The flag is set only at the end, so a failed
			// measurement is retried on the next call.
			if( timeDifferenceCalculated ) return;
			Trace.WriteLine("BasicServer::CalculateTimeDifference");
			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

				// The probe file's content is a single byte; only its listed timestamp matters.
				string check = ".";
				byte[] data = System.Text.Encoding.UTF8.GetBytes(check);

				Trace.WriteLine("BasicServer::CalculateTimeDifference - set path " + this.RemotePath);
				// Makes sure the root exists and is the working directory, because the probe is
				// uploaded under a relative name.
				if(! this.DirectoryExists(this.RemotePath, true))
				{
					this.CreateDirectory(this.RemotePath, true);
				}
				if( this.exFTPConnection.ServerDirectory != this.RemotePath )
				{
					this.exFTPConnection.ChangeWorkingDirectory(this.RemotePath);
				}
				Trace.WriteLine("BasicServer::CalculateTimeDifference - upload file " + this.RemotePath + "/__vsphp_4F788E14_4677_4267_898A_6B78C78BE7DA");
				this.exFTPConnection.UploadByteArray(data, "__vsphp_4F788E14_4677_4267_898A_6B78C78BE7DA", false);
				EnterpriseDT.Net.Ftp.FTPFile[] list = this.exFTPConnection.GetFileInfos(this.exFTPConnection.ServerDirectory);

				// If the probe does not appear in the listing, this local time remains and the
				// offset comes out close to zero.
				DateTime remoteTime = System.DateTime.Now;
				foreach(EnterpriseDT.Net.Ftp.FTPFile thisFile in list)
				{
					if(! thisFile.Dir && thisFile.Name == "__vsphp_4F788E14_4677_4267_898A_6B78C78BE7DA" )
					{
						Trace.WriteLine("BasicServer::CalculateTimeDifference - get time file was created: " + this.RemotePath + "/__vsphp_4F788E14_4677_4267_898A_6B78C78BE7DA");

						remoteTime = thisFile.LastModified;
						Trace.WriteLine("BasicServer::CalculateTimeDifference - time is " + remoteTime );
						break;
					}
				}
				// DeleteFile resolves the probe name against directory, which is the same folder
				// it was uploaded to.
				this.DeleteFile("__vsphp_4F788E14_4677_4267_898A_6B78C78BE7DA");

				DateTime localTime =  System.DateTime.Now;
				// The local time is read after the upload, listing and delete, so their duration
				// lowers the offset. A server listing 14:03:00 against a local 14:00:00 gives
				// about +3 min.
				this.timeDiff = remoteTime - localTime;
				Trace.WriteLine("BasicServer::CalculateTimeDifference - time difference between server and client " + this.timeDiff );

				bool progressStatus = this.ProgressUpdate(string.Format(Properties.Resources.TimeDiffMessage, this.timeDiff.ToString()),0);
				if(! progressStatus )
				{
					// user abort
					this.DeployCancel();
				}
				Trace.WriteLine("BasicServer::CalculateTimeDifference - " + string.Format(Properties.Resources.TimeDiffMessage, this.timeDiff.ToString()));
				this.timeDifferenceCalculated = true;

			}
			catch(System.Net.Sockets.SocketException socketException)
			{
				Trace.WriteLine("BasicServer::CalculateTimeDifference - Fail to calculate difference: " + socketException.Message);
				exFTPConnection = null;
				throw socketException;
			}
			catch(System.Exception exp)
			{
				Trace.WriteLine("BasicServer::CalculateTimeDifference - Fail to calculate difference: " + exp.Message);
				throw exp;
			}
			finally
			{
				// Restores the cursor whether the measurement succeeded or threw.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		///
		/// Called when progress updated
		/// @return true if we should continue, otherwise false to stop
		protected virtual bool ProgressUpdate(string msg, int error)
		{
			// The base implementation ignores both arguments and always continues. A subclass
			// returning false makes the callers throw through DeployCancel.
			Trace.WriteLine("BasicServer::ProgressUpdate");
			return true;
		}
		///
		/// Normalise path with respect to remote device
		/// - chooses directory separator appropriate to server type
		protected string CleanPath( string path )
		{
			// With '/', backslashes become slashes and each "//" pair is collapsed in one
			// non-overlapping pass, so "a//b" gives "a/b" and "a///b" gives "a//b". With '\', the
			// mirror rules apply.
			Trace.WriteLine("BasicServer::CleanPath");
			char slash = this.GetSlash();
			if( slash == '/' )
			{
				string tmp = path.Replace('\\', '/');
				return tmp.Replace("//", "/");
			}
			string tmp2 = path.Replace('/', '\\');
			return tmp2.Replace("\\\\", "\\");
		}

		public void DeployCancel()
		{
			// Connect's exception filter compares this exact message, so the resource text must
			// stay consistent for cancellation to pass through.
			throw new System.Exception(Properties.Resources.DeployCancelledByUser);
		}
		#endregion
	}

	/// <summary>
	/// Connection settings deserialised from the options XML. The constructor sets passive mode, so
	/// XML that omits the field keeps passive mode.
	/// </summary>
	[Serializable]
	public class Options
	{
		public Options()
		{
			FtpConnectionType = FtpConnectionType.Passive;
		}
		public FtpConnectionType FtpConnectionType;
	}
}
