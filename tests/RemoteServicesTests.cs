/*
 * Runs RemoteServer and DeployServer against loopback FTP, FTPS and SFTP servers and plain local
 * folders. It checks listings, transfers, renames, deletes, library downloads, deploy decisions
 * and the dialogs these calls show. Servers maps each protocol to a port, a login and a fresh
 * per-test folder, and gives both the path the server sees and the path on disk, so tests set up
 * and check files directly. FormDriver is created before a call that shows a modal dialog; its
 * timer acts on the dialog from that call's message loop, and disposing it afterwards reports
 * whether the dialog appeared and what the action threw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EnterpriseDT.Net.Ftp;
using Lorronex.Vs.Php.RemoteServices;
using Lorronex.Vs.Php.RemoteServices.UI;
using PHPProjectExtLib;
using Xunit;

namespace Lorronex.Vs.Php.Tests
{
    /// <summary>
    /// The loopback servers that tests/servers/start.sh starts, and a fresh folder on each per test.
    /// </summary>
    static class Servers
    {
        /// <summary>
        /// FTP and FTPS log in as User, SFTP as SftpUser; all three use the same Password.
        /// </summary>
        public const string User = "lorronex", SftpUser = "lorronexsftp", Password = "secret";

        public static int Port(VSPhpRemoteProtocol protocol)
        {
            // FTP uses 2121 and FTPS 2990; any other protocol, SFTP in these tests, gets 2222.
            return protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_FTP ? 2121 : protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_FTPS ? 2990 : 2222;
        }

        public static string UserOf(VSPhpRemoteProtocol protocol)
        {
            return protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP ? SftpUser : User;
        }

        /// <summary>
        /// Makes an empty folder on the server; returns its remote path and where it lies on disk.
        /// </summary>
        public static KeyValuePair<string, string> NewFolder(VSPhpRemoteProtocol protocol)
        {
            // A "t" plus the first 12 hex digits of a new GUID gives each test its own folder, so
            // files left by earlier runs or tests never collide.
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Each protocol's server root comes from its own environment variable; the Assert
            // fails the test with a hint when that variable is unset or empty.
            string root = Environment.GetEnvironmentVariable(
                protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_FTP ? "LORRONEX_FTP_ROOT"
                : protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_FTPS ? "LORRONEX_FTPS_ROOT" : "LORRONEX_SFTP_ROOT");
            Assert.False(string.IsNullOrEmpty(root), "start the servers with tests/servers/start.sh (test.sh does)");
            string disk = Path.Combine(root, name);
            Directory.CreateDirectory(disk);
            // FTP and FTPS paths are relative to the server root, so the remote path is "/" plus
            // the name, while the disk path sits under the root.
            if (protocol != VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP)
                return new KeyValuePair<string, string>("/" + name, disk);
            // For SFTP the remote path is the disk path itself, and chmod 777 opens the folder to
            // whatever account the SFTP server writes as.
            Process.Start("chmod", "777 " + disk).WaitForExit();
            return new KeyValuePair<string, string>(disk, disk);
        }

        public static RemoteServer Connect(VSPhpRemoteProtocol protocol, string directory, string localPath, string options = "")
        {
            RemoteServer server = new RemoteServer();
            server.Init(protocol, "127.0.0.1", Port(protocol), UserOf(protocol), Password, directory, options, localPath);
            return server;
        }

        public static void Write(string path, string content, DateTime? time = null)
        {
            // Missing parent folders are created first, so a nested path like lib/pear/b.php can
            // be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            // The time is set after writing because writing sets it to now; deploy and download
            // tests rely on these back-dated times.
            if (time != null)
                File.SetLastWriteTime(path, time.Value);
        }
    }

    /// <summary>
    /// Acts on a dialog from the UI thread's message loop while the code under test shows it: once
    /// a T (that which accepts) is open, act runs on it. Dispose rethrows what act threw.
    /// </summary>
    sealed class FormDriver<T> : IDisposable where T : Form
    {
        /// <summary>
        /// A WinForms Timer ticks on the thread whose message loop is running, which is the loop of
        /// the modal dialog shown by the call under test; it polls every 100 ms.
        /// </summary>
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// Kept to give up 30 seconds after the driver was created.
        /// </summary>
        readonly DateTime start = DateTime.Now;
        Exception error;
        bool acted;

        public FormDriver(Action<T> act, Func<T, bool> which = null)
        {
            timer.Tick += (sender, e) =>
            {
                // Only a visible form of type T that passes the optional filter counts; the first
                // such form found is used.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (which == null || which(f)));
                if (form == null)
                {
                    // After 30 seconds with no match, every open form is closed so a blocked
                    // ShowDialog returns; acted then stays false and Dispose fails instead of the
                    // test hanging.
                    if (DateTime.Now - start > TimeSpan.FromSeconds(30))
                    {
                        timer.Stop();
                        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                            open.Close();
                    }
                    return;
                }
                // The timer stops before act runs, so act runs once even if it pumps messages
                // while it works.
                timer.Stop();
                acted = true;
                try
                {
                    act(form);
                }
                catch (Exception ex)
                {
                    // The exception is kept for Dispose, and the form is closed so the call that
                    // showed it can return.
                    error = ex;
                    form.Close();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// A captured exception is rethrown first; only when act did not throw does the check that
        /// the form appeared run.
        /// </summary>
        public void Dispose()
        {
            timer.Dispose();
            if (error != null)
                throw new Exception("driving " + typeof(T).Name + " failed", error);
            Assert.True(acted, typeof(T).Name + " was not shown");
        }

        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class. It throws MissingFieldException when no type in the chain has
        /// the field.
        /// </summary>
        public static TField Field<TField>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (TField)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// Selects the entry of that name in a file list, as a click would.
        /// </summary>
        public static void Select(object fileList, string name)
        {
            // Reads the private ListView named list inside the file-list control; First throws
            // when no entry has exactly that text.
            ListView list = Field<ListView>(fileList, "list");
            ListViewItem item = list.Items.Cast<ListViewItem>().First(i => i.Text == name);
            // Setting Focused and Selected raises the list's selection events, so handlers that
            // react to a click also run.
            item.Focused = true;
            item.Selected = true;
        }

        /// <summary>
        /// Fills the dialog's private user and password boxes, then clicks OK as a user would.
        /// </summary>
        public static void LogIn(CredentialsForm form, string user, string password)
        {
            Field<TextBox>(form, "userName").Text = user;
            Field<TextBox>(form, "password").Text = password;
            Field<Button>(form, "okButton").PerformClick();
        }
    }

    public class RemoteServerTests
    {
        /// <summary>
        /// Every test built on this list runs once for each of the three connection protocols.
        /// </summary>
        public static IEnumerable<object[]> Protocols()
        {
            yield return new object[] { VSPhpRemoteProtocol.PRP_PROTOCOL_FTP };
            yield return new object[] { VSPhpRemoteProtocol.PRP_PROTOCOL_FTPS };
            yield return new object[] { VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP };
        }

        [Theory]
        [MemberData(nameof(Protocols))]
        public void InitConnectsAndListsFilesAndFoldersThenReconnects(VSPhpRemoteProtocol protocol)
        {
            var folder = Servers.NewFolder(protocol);
            // The files and the lib folder are made on disk so the listings have a known content.
            Servers.Write(Path.Combine(folder.Value, "a.php"), "a");
            Servers.Write(Path.Combine(folder.Value, "b.php"), "b");
            Directory.CreateDirectory(Path.Combine(folder.Value, "lib"));
            RemoteServer server = Servers.Connect(protocol, folder.Key, TestFolders.Create());

            string files = server.GetFileList(folder.Key);
            // GetFileList ends every name with a comma, which leaves a trailing comma. The order
            // is not relied on, so the names are sorted before comparing.
            Assert.EndsWith(",", files);
            Assert.Equal(new[] { "a.php", "b.php" }, files.TrimEnd(',').Split(',').OrderBy(n => n));
            // Folders are listed with a trailing slash in the string form but as bare names in the
            // array form.
            Assert.Equal("lib/,", server.GetDirectoryList(folder.Key));
            Assert.Equal(new[] { "lib" }, server.GetDirectoryListArray(folder.Key));

            ((IVSPhpRemoteServer)server).Close();
            // After Close the connection must report it is not connected, and Reconnect must then
            // list again using the settings given to Init.
            Assert.False(server.Connection.IsConnected);
            ((IVSPhpRemoteServer)server).Reconnect();
            Assert.Equal("lib/,", server.GetDirectoryList(folder.Key));
            server.Close();
        }

        [Theory]
        [InlineData(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP)]
        [InlineData(VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP)]
        public void FilesArePutGotRenamedAndDeletedRelativeToTheRemoteDirectory(VSPhpRemoteProtocol protocol)
        {
            var folder = Servers.NewFolder(protocol);
            string local = TestFolders.Create();
            Servers.Write(Path.Combine(local, "page.php"), "<?php echo 1;");
            IVSPhpRemoteServer server = Servers.Connect(protocol, folder.Key, local);

            // PutFile takes a name relative to the local path and writes it under the remote
            // directory.
            server.PutFile("page.php");
            Assert.Equal("<?php echo 1;", File.ReadAllText(Path.Combine(folder.Value, "page.php")));
            // FileExists takes a name relative to the remote directory, while RemoteFileExists
            // takes a full remote path.
            Assert.True(server.FileExists("page.php"));
            Assert.True(server.RemoteFileExists(folder.Key + "/page.php"));
            Assert.False(server.FileExists("none.php"));

            server.RenameFile("page.php", "renamed.php");
            server.CreateDirectory("inc");
            Assert.True(server.DirectoryExists("inc"));
            server.RenameDirectory("inc", "include");
            Assert.True(Directory.Exists(Path.Combine(folder.Value, "include")));

            // The local copy is removed first, so GetFile must create the file under the local
            // path.
            File.Delete(Path.Combine(local, "page.php"));
            server.GetFile("renamed.php");
            Assert.Equal("<?php echo 1;", File.ReadAllText(Path.Combine(local, "renamed.php")));
            string elsewhere = Path.Combine(TestFolders.Create(), "copy.php");
            // GetFile2 takes a full remote path and an explicit local target in another folder.
            server.GetFile2(folder.Key + "/renamed.php", elsewhere);
            Assert.Equal("<?php echo 1;", File.ReadAllText(elsewhere));

            server.DeleteFile("renamed.php");
            Assert.False(File.Exists(Path.Combine(folder.Value, "renamed.php")));
            server.Close();
        }

        [Fact]
        public void GetFileRewritesTheLocalCopyOnlyWhenItsContentDiffers()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            string local = TestFolders.Create();
            // Both local files are back-dated two days. same.php matches the server content and
            // changed.php does not, so only changed.php should be rewritten.
            DateTime old = DateTime.Now.AddDays(-2);
            Servers.Write(Path.Combine(folder.Value, "same.php"), "same");
            Servers.Write(Path.Combine(folder.Value, "changed.php"), "new");
            Servers.Write(Path.Combine(local, "same.php"), "same", old);
            Servers.Write(Path.Combine(local, "changed.php"), "old", old);
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, local);

            server.GetFile("same.php");
            server.GetFile("changed.php");

            // An unchanged write time on same.php shows GetFile left that file alone.
            Assert.Equal(old, File.GetLastWriteTime(Path.Combine(local, "same.php")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(local, "changed.php")));
            server.Close();
        }

        [Fact]
        public void DeleteDirectoryRemovesTheWholeTree()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            // The tree is not empty and holds a sub-folder, so DeleteDirectory must remove the
            // contents before the folder.
            Servers.Write(Path.Combine(folder.Value, "tree", "a.php"), "a");
            Servers.Write(Path.Combine(folder.Value, "tree", "sub", "b.php"), "b");
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());

            server.DeleteDirectory("tree");

            Assert.False(Directory.Exists(Path.Combine(folder.Value, "tree")));
            server.Close();
        }

        [Fact]
        public void SelectRemoteFileReturnsThePickedOrTypedFileAndGetLibraryReferenceThePickedOrTypedFolder()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            Servers.Write(Path.Combine(folder.Value, "index.php"), "i");
            Directory.CreateDirectory(Path.Combine(folder.Value, "lib"));
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());

            string file;
            // SelectRemoteFile shows a RemoteFileOpenDialog; the driver selects index.php and
            // presses OK. The result is the starting directory plus "/index.php".
            using (new FormDriver<RemoteFileOpenDialog>(dialog =>
            {
                FormDriver<RemoteFileOpenDialog>.Select(FormDriver<RemoteFileOpenDialog>.Field<object>(dialog, "remoteFileList"), "index.php");
                FormDriver<RemoteFileOpenDialog>.Field<Button>(dialog, "okButton").PerformClick();
            }))
                file = server.SelectRemoteFile(folder.Key);
            Assert.Equal(folder.Key + "/index.php", file);

            string library;
            // GetLibraryReference shows the same dialog but returns a folder, without a trailing
            // slash.
            using (new FormDriver<RemoteFileOpenDialog>(dialog =>
            {
                FormDriver<RemoteFileOpenDialog>.Select(FormDriver<RemoteFileOpenDialog>.Field<object>(dialog, "remoteFileList"), "lib");
                FormDriver<RemoteFileOpenDialog>.Field<Button>(dialog, "okButton").PerformClick();
            }))
                library = server.GetLibraryReference();
            Assert.Equal(folder.Key + "/lib", library);

            // Pressing Cancel makes SelectRemoteFile return null.
            using (new FormDriver<RemoteFileOpenDialog>(dialog => FormDriver<RemoteFileOpenDialog>.Field<Button>(dialog, "cancelButton").PerformClick()))
                Assert.Null(server.SelectRemoteFile(folder.Key));

            // A name typed without picking an entry is taken from the starting directory.
            using (new FormDriver<RemoteFileOpenDialog>(dialog =>
            {
                FormDriver<RemoteFileOpenDialog>.Field<TextBox>(dialog, "fileNameTextBox").Text = "index.php";
                // FileName is checked while the dialog is still open, right after typing.
                Assert.Equal(folder.Key + "/index.php", dialog.FileName);
                FormDriver<RemoteFileOpenDialog>.Field<Button>(dialog, "okButton").PerformClick();
            }))
                file = server.SelectRemoteFile(folder.Key);
            Assert.Equal(folder.Key + "/index.php", file);
            using (new FormDriver<RemoteFileOpenDialog>(dialog =>
            {
                FormDriver<RemoteFileOpenDialog>.Field<TextBox>(dialog, "fileNameTextBox").Text = "lib";
                // A typed folder name shows up in Directory the same way, and GetLibraryReference
                // then returns it.
                Assert.Equal(folder.Key + "/lib", dialog.Directory);
                FormDriver<RemoteFileOpenDialog>.Field<Button>(dialog, "okButton").PerformClick();
            }))
                library = server.GetLibraryReference();
            Assert.Equal(folder.Key + "/lib", library);
            server.Close();
        }

        [Fact]
        public void DownloadLibraryScansAndDownloadsTheTreeIntoTheHiddenLibrariesFolder()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            Servers.Write(Path.Combine(folder.Value, "lib", "a.php"), "a");
            Servers.Write(Path.Combine(folder.Value, "lib", "pear", "b.php"), "b");
            string project = TestFolders.Create();
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, project);

            // The library lands in project/.libraries under the remote path with '/' turned into
            // '_'. For example, "/t1/lib" becomes "_t1_lib". The pear sub-folder is copied along.
            string path = server.DownloadLibrary(folder.Key + "/lib", project);

            Assert.Equal(Path.Combine(project, ".libraries", folder.Key.Replace('/', '_') + "_lib"), path);
            Assert.Equal("a", File.ReadAllText(Path.Combine(path, "a.php")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(path, "pear", "b.php")));
            server.Close();
        }

        [Fact]
        public void ASecondDownloadOnTheSameServerGetsItsFilesToo()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            Servers.Write(Path.Combine(folder.Value, "lib", "a.php"), "a");
            Servers.Write(Path.Combine(folder.Value, "lib", "mail", "m.php"), "m");
            string project = TestFolders.Create();
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, project);

            // The library download runs first, so the next call checks a second download on the
            // same connection.
            server.DownloadLibrary(folder.Key + "/lib", project);
            string target = Path.Combine(project, "mailcopy");

            // DownloadDirectory reports success with true and copies the mail sub-folder into a
            // target that did not exist.
            Assert.True(server.DownloadDirectory(folder.Key + "/lib/mail", target));
            Assert.Equal("m", File.ReadAllText(Path.Combine(target, "m.php")));
            server.Close();
        }

        [Fact]
        public void CancellingTheDownloadDialogDeletesOnlyATargetFolderItMadeAndTheNextDownloadStillWorks()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            Servers.Write(Path.Combine(folder.Value, "lib", "a.php"), "a");
            // The target does not exist yet, so the first download creates it.
            string target = Path.Combine(TestFolders.Create(), "lib");
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());

            // The first file's Downloading event comes on the dialog's UI thread, where Cancel is pressed.
            FTPFileTransferEventHandler pressCancel = null;
            // The handler removes itself before clicking Cancel, so it acts on one file only and
            // must be added again for each cancelled download.
            pressCancel = (sender, e) =>
            {
                server.Connection.Downloading -= pressCancel;
                DownloadFolderDialog dialog = Application.OpenForms.OfType<DownloadFolderDialog>().First();
                FormDriver<DownloadFolderDialog>.Field<Button>(dialog, "cancelButton").PerformClick();
            };
            server.Connection.Downloading += pressCancel;

            // A cancelled download returns false and removes the target folder it created.
            Assert.False(server.DownloadDirectory(folder.Key + "/lib", target));
            Assert.False(Directory.Exists(target));

            // The same server then downloads again in full.
            Assert.True(server.DownloadDirectory(folder.Key + "/lib", target));
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.php")));

            // A folder that was there keeps what it held: the user's own files, and a library
            // downloaded before.
            string project = TestFolders.Create();
            Servers.Write(Path.Combine(project, "notes.txt"), "mine");
            // The library is downloaded into the project before the cancelled downloads, so it
            // must survive them.
            string library = server.DownloadLibrary(folder.Key + "/lib", project);
            server.Connection.Downloading += pressCancel;
            // A cancelled download into an existing folder returns false and keeps that folder.
            Assert.False(server.DownloadDirectory(folder.Key + "/lib", project));
            server.Connection.Downloading += pressCancel;
            // DownloadLibrary returns null when its download is cancelled.
            Assert.Null(server.DownloadLibrary(folder.Key + "/lib", project));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(project, "notes.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(library, "a.php")));
            server.Close();
        }

        [Fact]
        public void AFailedDownloadIsShownAndNotReportedAsDone()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            Servers.Write(Path.Combine(folder.Value, "lib", "sub", "a.php"), "a");
            string target = TestFolders.Create();
            // A file where the download needs a folder makes writing locally fail.
            Servers.Write(Path.Combine(target, "sub"), "mine");
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());

            // The error box is found by its runtime type name and closed. The driver fails the
            // test if no such box was shown.
            using (new FormDriver<Form>(box => box.Close(), form => form.GetType().Name == "MessageBoxForm"))
                Assert.False(server.DownloadDirectory(folder.Key + "/lib", target));
            // The local file that blocked the folder keeps its content.
            Assert.Equal("mine", File.ReadAllText(Path.Combine(target, "sub")));
            server.Close();
        }

        [Fact]
        public void FilesThatGrewAfterTheScanFillTheProgressBarToTheEnd()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            // This is the disk path of the server file, so the test can grow it in the middle of
            // the download.
            string remoteFile = Path.Combine(folder.Value, "lib", "a.php");
            Servers.Write(remoteFile, "a");
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());
            int shown = -1;

            // The file grows once the scan has counted it; the bar is read after the dialog's own handler.
            FTPFileTransferEventHandler grow = null;
            grow = (sender, e) =>
            {
                server.Connection.Downloading -= grow;
                // The scan counted 1 byte; appending 100000 more means far more bytes arrive than
                // the dialog expects.
                File.AppendAllText(remoteFile, new string('x', 100000));
                DownloadFolderDialog dialog = Application.OpenForms.OfType<DownloadFolderDialog>().First();
                ProgressBar bar = FormDriver<DownloadFolderDialog>.Field<ProgressBar>(dialog, "downloadProgress");
                // This handler is added after the dialog's own BytesTransferred handler, so each
                // reading takes the value the dialog has just set.
                server.Connection.BytesTransferred += (s, b) => shown = bar.Value;
            };
            server.Connection.Downloading += grow;

            Assert.True(server.DownloadDirectory(folder.Key + "/lib", Path.Combine(TestFolders.Create(), "lib")));
            // The last reading must be exactly 100, so the bar ends full even though more bytes
            // came than were scanned.
            Assert.Equal(100, shown);
            server.Close();
        }

        [Fact]
        public void FileTimesAreFoundForRelativePathsWithBackslashes()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            DateTime time = DateTime.Now.AddDays(-2);
            Servers.Write(Path.Combine(folder.Value, "inc", "a.php"), "a", time);
            RemoteServer server = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());

            // The path is relative and uses a backslash. A two-minute window on either side of the
            // set time is accepted.
            Assert.InRange(server.FileModifiedTime("inc\\a.php", false), time.AddMinutes(-2), time.AddMinutes(2));
            server.Close();
        }

        [Fact]
        public void DownloadLibraryPathFlattensTheRemotePathUnderLibraries()
        {
            string project = TestFolders.Create();
            RemoteServer server = new RemoteServer();

            // No connection is needed. For example, "/lib/pear" gives "_lib_pear" with a leading
            // underscore, and "lib\\pear" gives "lib_pear".
            Assert.Equal(Path.Combine(project, ".libraries", "_lib_pear"), server.GetDownloadLibraryPath("/lib/pear", project));
            Assert.Equal(Path.Combine(project, ".libraries", "lib_pear"), server.GetDownloadLibraryPath("lib\\pear", project));
        }

        [Fact]
        public void SmbIsRefusedAndOptionsXmlPicksActiveMode()
        {
            // The five-argument Init refuses the file protocol with this exact message.
            Assert.Equal("Only FTP, SFTP and FTP/S are allowed", Assert.Throws<Exception>(() =>
                new RemoteServer().Init(VSPhpRemoteProtocol.PRP_PROTOCOL_SMB, "127.0.0.1", 0, "u", "p")).Message);

            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            Servers.Write(Path.Combine(folder.Value, "a.php"), "a");
            // FtpConnectionType Active in the options XML gives ACTIVE mode; listing must still
            // work in that mode.
            RemoteServer active = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create(),
                "<Options><FtpConnectionType>Active</FtpConnectionType></Options>");
            Assert.Equal(FTPConnectMode.ACTIVE, active.Connection.ConnectMode);
            Assert.Equal("a.php,", active.GetFileList(folder.Key));
            active.Close();
            // With empty options the mode is PASV.
            RemoteServer passive = Servers.Connect(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, TestFolders.Create());
            Assert.Equal(FTPConnectMode.PASV, passive.Connection.ConnectMode);
            passive.Close();
        }

        [Fact]
        public void MissingUserNameAsksForCredentialsUntilLoginOrCancel()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            RemoteServer server = new RemoteServer();
            // A null user name makes Init show CredentialsForm. The user entered there is used to
            // connect and is then readable through username.
            using (new FormDriver<CredentialsForm>(form => FormDriver<CredentialsForm>.LogIn(form, Servers.User, Servers.Password)))
                server.Init(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, "127.0.0.1", 2121, null, null, folder.Key, "", TestFolders.Create());
            Assert.True(server.Connection.IsConnected);
            Assert.Equal(Servers.User, server.username);
            server.Close();

            Exception cancelled;
            // Cancelling the form makes Init throw with this message.
            using (new FormDriver<CredentialsForm>(form => FormDriver<CredentialsForm>.Field<Button>(form, "cancelBtn").PerformClick()))
                cancelled = Assert.Throws<Exception>(() => new RemoteServer().Init(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, "127.0.0.1", 2121, null, null));
            Assert.Equal("Authentication cancelled by user", cancelled.Message);
        }

        [Fact]
        public void DownloadDocumentAsksForCredentialsOnA401AndRetries()
        {
            using (HttpListener listener = new HttpListener())
            {
                // The listener takes a free loopback port, so the test does not depend on a fixed
                // one.
                string prefix = "http://127.0.0.1:" + FreePort() + "/";
                listener.Prefixes.Add(prefix);
                listener.Start();
                string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("web:pass"));
                // Any path but /secret gets 200 with "page " plus the path. /secret needs the
                // exact Basic header for web:pass and otherwise gets 401 with a WWW-Authenticate
                // challenge.
                Thread serve = new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once the listener stops, which ends the serving
                        // thread.
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        bool allowed = context.Request.Url.AbsolutePath != "/secret" || context.Request.Headers["Authorization"] == expected;
                        if (!allowed)
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                        context.Response.StatusCode = allowed ? 200 : 401;
                        byte[] body = Encoding.UTF8.GetBytes(allowed ? "page " + context.Request.Url.AbsolutePath : "denied");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true };
                serve.Start();

                // An open page is fetched without any prompt.
                Assert.Equal("page /open", RemoteServer.DownloadDocument(prefix + "open"));
                using (new FormDriver<CredentialsForm>(form => FormDriver<CredentialsForm>.LogIn(form, "web", "pass")))
                    Assert.Equal("page /secret", RemoteServer.DownloadDocument(prefix + "secret"));
                listener.Stop();
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port. It is released before returning, so another
            // process could take it before the HttpListener binds it.
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    public class DeployServerTests
    {
        /// <summary>
        /// The Progress handler records each message and answers 1, which cancels, when the message
        /// count reaches cancelAt; the default -1 never matches.
        /// </summary>
        static DeployServer Init(VSPhpRemoteProtocol protocol, string directory, string localPath, List<string> messages, int cancelAt = -1)
        {
            DeployServer deploy = new DeployServer();
            deploy.Progress += (string msg, int error, out int retVal) =>
            {
                messages.Add(msg);
                retVal = messages.Count == cancelAt ? 1 : 0;
            };
            // The file protocol needs no server, port or login; directory is then a plain folder
            // path.
            if (protocol == VSPhpRemoteProtocol.PRP_PROTOCOL_SMB)
                deploy.Init(protocol, "", 0, "", "", directory, "", localPath);
            else
                deploy.Init(protocol, "127.0.0.1", Servers.Port(protocol), Servers.UserOf(protocol), Servers.Password, directory, "", localPath);
            return deploy;
        }

        [Fact]
        public void DeployToAFolderCopiesQueuedFilesAndSkipsNewerAndInSyncTargetsUnlessForced()
        {
            string project = TestFolders.Create();
            string share = TestFolders.Create();
            DateTime time = DateTime.Now.AddHours(-1);
            Servers.Write(Path.Combine(project, "new.php"), "new");
            // Cases per file: new.php has no remote copy, newer.php's remote is 5 minutes newer,
            // same.php's has the same time but other content, and old.php's remote is 5 minutes
            // older.
            Servers.Write(Path.Combine(project, "inc", "newer.php"), "local", time);
            Servers.Write(Path.Combine(share, "inc", "newer.php"), "remote", time.AddMinutes(5));
            Servers.Write(Path.Combine(project, "same.php"), "local", time);
            Servers.Write(Path.Combine(share, "same.php"), "remote", time);
            Servers.Write(Path.Combine(project, "old.php"), "local", time);
            Servers.Write(Path.Combine(share, "old.php"), "remote", time.AddMinutes(-5));
            List<string> messages = new List<string>();
            DeployServer deploy = Init(VSPhpRemoteProtocol.PRP_PROTOCOL_SMB, share, project, messages);
            // One file path uses a forward slash inside Path.Combine, and the deploy must still
            // map it under inc.
            foreach (string name in new[] { "new.php", "inc/newer.php", "same.php", "old.php" })
                deploy.AddFile(Path.Combine(project, name));

            // Unforced: new and old are copied, while newer and same are skipped with one message
            // each, in queue order. same.php keeps "remote" because the times match.
            deploy.Deploy(0);

            Assert.Equal("new", File.ReadAllText(Path.Combine(share, "new.php")));
            Assert.Equal("remote", File.ReadAllText(Path.Combine(share, "inc", "newer.php")));
            Assert.Equal("remote", File.ReadAllText(Path.Combine(share, "same.php")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(share, "old.php")));
            Assert.Equal(new[] { "Copy file to: ", "File exist on remote server but remote file is newer",
                "File already exists on remote server and is in sync with local file", "Copy file to: " }, messages);

            // Forced, with the queue kept from the first Deploy, the skipped files are overwritten
            // too.
            deploy.Deploy(1);

            Assert.Equal("local", File.ReadAllText(Path.Combine(share, "inc", "newer.php")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(share, "same.php")));
        }

        [Fact]
        public void FileOutsideTheLocalPathIsReportedAndSkipped()
        {
            string project = TestFolders.Create();
            string share = TestFolders.Create();
            string outside = Path.Combine(TestFolders.Create(), "x.php");
            Servers.Write(outside, "x");
            Servers.Write(Path.Combine(project, "a.php"), "a");
            List<string> messages = new List<string>();
            DeployServer deploy = Init(VSPhpRemoteProtocol.PRP_PROTOCOL_SMB, share, project, messages);
            // A file outside the local path is reported first and skipped, while the queued
            // project file is still copied.
            deploy.AddFile(outside);
            deploy.AddFile(Path.Combine(project, "a.php"));

            deploy.Deploy(0);

            Assert.Equal("File does not exist in local directory", messages[0]);
            Assert.Equal(new[] { "a.php" }, Directory.GetFiles(share).Select(Path.GetFileName));
        }

        [Fact]
        public void ProgressListenerAnsweringOneCancelsTheDeploy()
        {
            string project = TestFolders.Create();
            string share = TestFolders.Create();
            Servers.Write(Path.Combine(project, "a.php"), "a");
            List<string> messages = new List<string>();
            // cancelAt 1 answers the very first message with 1.
            DeployServer deploy = Init(VSPhpRemoteProtocol.PRP_PROTOCOL_SMB, share, project, messages, 1);
            deploy.AddFile(Path.Combine(project, "a.php"));

            // Cancelling makes Deploy throw, copies nothing, and sends the cancel message through
            // Progress as well.
            Assert.Equal("DEPLOY CANCELLED BY USER", Assert.Throws<Exception>(() => deploy.Deploy(0)).Message);

            Assert.Empty(Directory.GetFiles(share));
            Assert.Equal("DEPLOY CANCELLED BY USER", messages.Last());
        }

        [Fact]
        public void InitRefusesMissingPathsAndUnknownProtocols()
        {
            // Each call leaves out one required value or uses the unknown protocol, and must fail
            // with its own message.
            Assert.Equal("localPath can not be null", Assert.Throws<Exception>(() =>
                new DeployServer().Init(VSPhpRemoteProtocol.PRP_PROTOCOL_SMB, "", 0, "", "", "/tmp", "", null)).Message);
            Assert.Equal("remotePath can not be null", Assert.Throws<Exception>(() =>
                new DeployServer().Init(VSPhpRemoteProtocol.PRP_PROTOCOL_SMB, "", 0, "", "", null, "", "/tmp")).Message);
            Assert.Equal("Only FTP, SFTP, FTPS and SMB/CIFS Allowed to connect to Remote Host", Assert.Throws<Exception>(() =>
                new DeployServer().Init(VSPhpRemoteProtocol.vsphp_remote_protocol_unknown, "", 0, "", "", "/tmp", "", "/tmp")).Message);
        }

        [Theory]
        [InlineData(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP)]
        [InlineData(VSPhpRemoteProtocol.PRP_PROTOCOL_SFTP)]
        public void DeployOverTheConnectionCreatesFoldersAndUploads(VSPhpRemoteProtocol protocol)
        {
            var folder = Servers.NewFolder(protocol);
            string project = TestFolders.Create();
            Servers.Write(Path.Combine(project, "a.php"), "a");
            Servers.Write(Path.Combine(project, "inc", "deep", "b.php"), "b");
            List<string> messages = new List<string>();
            // The remote directory ends in a slash and does not exist yet, so site and the nested
            // inc/deep folders must be made before uploading.
            DeployServer deploy = Init(protocol, folder.Key + "/site/", project, messages);
            deploy.AddFile(Path.Combine(project, "a.php"));
            deploy.AddFile(Path.Combine(project, "inc", "deep", "b.php"));

            deploy.Deploy(0);

            Assert.Equal("a", File.ReadAllText(Path.Combine(folder.Value, "site", "a.php")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder.Value, "site", "inc", "deep", "b.php")));
            Assert.Equal(2, messages.Count(m => m == "Copy file to: "));
            deploy.Close();
        }

        [Fact]
        public void DeployOverFtpSkipsRemoteFilesMoreThanFifteenSecondsNewerUnlessForced()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            string project = TestFolders.Create();
            // Remote newer.php is 60 seconds ahead and close.php 10 seconds ahead. Only the first
            // passes the 15-second margin, so close.php is overwritten.
            DateTime local = DateTime.Now.AddHours(-1);
            Servers.Write(Path.Combine(project, "newer.php"), "local", local);
            Servers.Write(Path.Combine(project, "close.php"), "local", local);
            Servers.Write(Path.Combine(folder.Value, "newer.php"), "remote", local.AddSeconds(60));
            Servers.Write(Path.Combine(folder.Value, "close.php"), "remote", local.AddSeconds(10));
            List<string> messages = new List<string>();
            DeployServer deploy = Init(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, project, messages);
            deploy.AddFile(Path.Combine(project, "newer.php"));
            deploy.AddFile(Path.Combine(project, "close.php"));

            deploy.Deploy(0);

            Assert.Equal("remote", File.ReadAllText(Path.Combine(folder.Value, "newer.php")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(folder.Value, "close.php")));
            Assert.Contains("File exist on remote server but remote file is newer", messages);

            // Forcing overwrites newer.php despite its newer remote time.
            deploy.Deploy(1);
            Assert.Equal("local", File.ReadAllText(Path.Combine(folder.Value, "newer.php")));
            deploy.Close();
        }

        [Fact]
        public void WebsiteCopyShowsBothSidesAndSynchronizingDownloadsTheDifferingFiles()
        {
            var folder = Servers.NewFolder(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP);
            string project = TestFolders.Create();
            Servers.Write(Path.Combine(folder.Value, "remote.php"), "remote");
            Servers.Write(Path.Combine(project, "local.php"), "local");
            DeployServer deploy = Init(VSPhpRemoteProtocol.PRP_PROTOCOL_FTP, folder.Key, project, new List<string>());
            // dirty starts at 1, so the test can see ShowWebsiteCopy set it to 0.
            int dirty = 1;
            int rows = 0;

            using (new FormDriver<WebCopyDialog>(dialog =>
            {
                // The dialog's private syncView is expected to list one row per file, 2 here. Its
                // SynchronizeButton, clicked through reflection, downloads remote.php into the
                // project before the dialog is closed.
                object sync = FormDriver<WebCopyDialog>.Field<object>(dialog, "syncView");
                rows = FormDriver<WebCopyDialog>.Field<ListView>(sync, "list").Items.Count;
                ((Button)sync.GetType().GetProperty("SynchronizeButton").GetValue(sync)).PerformClick();
                dialog.Close();
            }))
                deploy.ShowWebsiteCopy(ref dirty);

            Assert.Equal(2, rows);
            Assert.Equal(0, dirty);
            Assert.Equal("remote", File.ReadAllText(Path.Combine(project, "remote.php")));
            deploy.Close();
        }
    }
}
