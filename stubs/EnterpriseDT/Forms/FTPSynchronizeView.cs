// Stand-in for the synchronize view of the EnterpriseDT FTP library: it shows the files of the
// connection's LocalDirectory against those of its ServerDirectory and, on its SynchronizeButton,
// copies the differing ones in its Direction: downloads the remote files that are missing locally,
// differ in size or are newer, or uploads the local ones likewise. SyncLocalDateAfterDownload gives
// a downloaded file the remote file's time. The DirectionButton switches the direction.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    public class FTPSynchronizeView : UserControl
    {
        /// <summary>Times closer than this count as the same.</summary>
        private static readonly TimeSpan Tolerance = TimeSpan.FromSeconds(2);

        private readonly ListView list = new ListView();
        private SecureFTPConnection connection;
        private TransferDirection direction = TransferDirection.DOWNLOAD;

        public FTPSynchronizeView()
        {
            ColumnFileName = new ColumnHeader { Text = "File", Width = 140 };
            ColumnLocalSize = new ColumnHeader { Text = "Local size", TextAlign = HorizontalAlignment.Right };
            ColumnLocalDate = new ColumnHeader { Text = "Local date", Width = 110 };
            ColumnRemoteSize = new ColumnHeader { Text = "Remote size", TextAlign = HorizontalAlignment.Right };
            ColumnRemoteDate = new ColumnHeader { Text = "Remote date", Width = 110 };
            ColumnMatch = new ColumnHeader { Text = "Match", Width = 90 };
            ColumnAction = new ColumnHeader { Text = "Action", Width = 80 };
            list.Columns.AddRange(new[] { ColumnFileName, ColumnLocalSize, ColumnLocalDate, ColumnRemoteSize,
                ColumnRemoteDate, ColumnMatch, ColumnAction });
            list.View = View.Details;
            list.Dock = DockStyle.Fill;

            LocalDirLabel = new Label { Text = "Local:", Dock = DockStyle.Left, Width = 50 };
            LocalDirTextBox = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
            RemoteDirLabel = new Label { Text = "Remote:", Dock = DockStyle.Left, Width = 50 };
            RemoteDirTextBox = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
            Panel localPanel = new Panel { Dock = DockStyle.Top, Height = 22 };
            localPanel.Controls.Add(LocalDirTextBox);
            localPanel.Controls.Add(LocalDirLabel);
            Panel remotePanel = new Panel { Dock = DockStyle.Top, Height = 22 };
            remotePanel.Controls.Add(RemoteDirTextBox);
            remotePanel.Controls.Add(RemoteDirLabel);

            DirectionButton = new Button { Dock = DockStyle.Left, Width = 120 };
            DirectionButton.Click += (sender, e) =>
                Direction = Direction == TransferDirection.DOWNLOAD ? TransferDirection.UPLOAD : TransferDirection.DOWNLOAD;
            SynchronizeButton = new Button { Text = "Synchronize", Dock = DockStyle.Right, Width = 120 };
            SynchronizeButton.Click += (sender, e) => SynchronizeAndShowErrors();
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(DirectionButton);
            buttons.Controls.Add(SynchronizeButton);

            Controls.Add(list);
            Controls.Add(remotePanel);
            Controls.Add(localPanel);
            Controls.Add(buttons);
            ShowDirection();
        }

        public ColumnHeader ColumnFileName { get; private set; }
        public ColumnHeader ColumnLocalSize { get; private set; }
        public ColumnHeader ColumnLocalDate { get; private set; }
        public ColumnHeader ColumnRemoteSize { get; private set; }
        public ColumnHeader ColumnRemoteDate { get; private set; }
        public ColumnHeader ColumnMatch { get; private set; }
        public ColumnHeader ColumnAction { get; private set; }
        public Button DirectionButton { get; private set; }
        public Button SynchronizeButton { get; private set; }
        public Label LocalDirLabel { get; private set; }
        public TextBox LocalDirTextBox { get; private set; }
        public Label RemoteDirLabel { get; private set; }
        public TextBox RemoteDirTextBox { get; private set; }
        public bool SyncLocalDateAfterDownload { get; set; }

        public bool FullRowSelect
        {
            get { return list.FullRowSelect; }
            set { list.FullRowSelect = value; }
        }

        public Color ListBackColor
        {
            get { return list.BackColor; }
            set { list.BackColor = value; }
        }

        public TransferDirection Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                ShowDirection();
                RefreshView();
            }
        }

        /// <summary>
        /// Setting it shows the connection's two directories side by side.
        /// </summary>
        public SecureFTPConnection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                RefreshView();
            }
        }

        private void ShowDirection()
        {
            DirectionButton.Text = direction == TransferDirection.DOWNLOAD ? "<< Download" : "Upload >>";
        }

        /// <summary>
        /// Lists each file of the two directories with what synchronizing would do to it.
        /// </summary>
        private void RefreshView()
        {
            if (connection == null || !connection.IsConnected)
                return;
            list.BeginUpdate();
            list.Items.Clear();
            LocalDirTextBox.Text = LocalDirectory;
            RemoteDirTextBox.Text = connection.ServerDirectory;
            foreach (Pair pair in Compare())
            {
                list.Items.Add(new ListViewItem(new[]
                {
                    pair.Name,
                    pair.Local == null ? "" : pair.Local.Size.ToString(),
                    pair.Local == null ? "" : pair.Local.LastModified.ToString("g"),
                    pair.Remote == null ? "" : pair.Remote.Size.ToString(),
                    pair.Remote == null ? "" : pair.Remote.LastModified.ToString("g"),
                    pair.Match,
                    pair.Copies(direction) ? (direction == TransferDirection.DOWNLOAD ? "Download" : "Upload") : "",
                }));
            }
            list.EndUpdate();
        }

        private void SynchronizeAndShowErrors()
        {
            try
            {
                Synchronize();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshView();
        }

        /// <summary>
        /// Copies the differing files in Direction.
        /// </summary>
        private void Synchronize()
        {
            string local = LocalDirectory;
            foreach (Pair pair in Compare())
            {
                if (!pair.Copies(direction))
                    continue;
                string localPath = Path.Combine(local, pair.Name);
                if (direction == TransferDirection.UPLOAD)
                {
                    connection.UploadFile(localPath, pair.Name, false);
                    continue;
                }
                connection.DownloadFile(localPath, pair.Name);
                if (SyncLocalDateAfterDownload)
                    File.SetLastWriteTime(localPath, pair.Remote.LastModified);
            }
        }

        private string LocalDirectory
        {
            get { return connection.LocalDirectory ?? Directory.GetCurrentDirectory(); }
        }

        private List<Pair> Compare()
        {
            SortedDictionary<string, Pair> pairs = new SortedDictionary<string, Pair>();
            foreach (FTPFile file in FTPLocalFileList.LocalFiles(LocalDirectory))
                if (!file.Dir)
                    pairs[file.Name] = new Pair { Name = file.Name, Local = file };
            foreach (FTPFile file in connection.GetFileInfos(""))
            {
                if (file.Dir)
                    continue;
                Pair pair;
                if (!pairs.TryGetValue(file.Name, out pair))
                    pairs[file.Name] = pair = new Pair { Name = file.Name };
                pair.Remote = file;
            }
            return new List<Pair>(pairs.Values);
        }

        private class Pair
        {
            public string Name;
            public FTPFile Local;
            public FTPFile Remote;

            private bool LocalNewer
            {
                get { return Local.LastModified - Remote.LastModified > Tolerance; }
            }

            private bool RemoteNewer
            {
                get { return Remote.LastModified - Local.LastModified > Tolerance; }
            }

            public string Match
            {
                get
                {
                    if (Remote == null) return "Local only";
                    if (Local == null) return "Remote only";
                    if (Local.Size != Remote.Size) return "Size differs";
                    if (LocalNewer) return "Local newer";
                    if (RemoteNewer) return "Remote newer";
                    return "Same";
                }
            }

            public bool Copies(TransferDirection direction)
            {
                if (direction == TransferDirection.DOWNLOAD)
                    return Remote != null && (Local == null || Local.Size != Remote.Size || RemoteNewer);
                return Local != null && (Remote == null || Local.Size != Remote.Size || LocalNewer);
            }
        }
    }
}
