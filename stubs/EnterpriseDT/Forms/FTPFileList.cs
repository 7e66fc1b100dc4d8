// Stand-in for the file-list controls of the EnterpriseDT FTP library: FTPRemoteFileList lists the
// connection's ServerDirectory, FTPLocalFileList its LocalDirectory. Opening a folder (or "..") by
// double-click or Enter changes into it. They carry the sub-controls and properties that designer
// code sets; the context-menu file operations of the real controls are not part of this
// stand-in, so the Allow* flags, PromptOnDelete, ReadOnly and the MenuItem* entries are kept as given.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// An entry of a file list; FileInfo describes the file or folder (".." for the parent).
    /// </summary>
    public class FTPFileListItem
    {
        internal FTPFileListItem(FTPFile fileInfo)
        {
            FileInfo = fileInfo;
        }

        public FTPFile FileInfo { get; private set; }
    }

    public abstract class FTPFileList : UserControl
    {
        protected readonly ListView list = new ListView();
        private SecureFTPConnection connection;

        protected FTPFileList()
        {
            DirectoryPanel = new Panel();
            DirectoryLabel = new Label();
            DirectoryTextBox = new TextBox();
            ColumnName = new ColumnHeader();
            ColumnSize = new ColumnHeader();
            ColumnDate = new ColumnHeader();
            MenuItemDownload = new MenuItem();
            MenuItemUpload = new MenuItem();
            MenuItemRename = new MenuItem();
            MenuItemDelete = new MenuItem();
            MenuItemCreateDirectory = new MenuItem();

            ColumnName.Text = "Name";
            ColumnName.Width = 160;
            ColumnSize.Text = "Size";
            ColumnSize.TextAlign = HorizontalAlignment.Right;
            ColumnDate.Text = "Modified";
            ColumnDate.Width = 120;
            list.Columns.AddRange(new[] { ColumnName, ColumnSize, ColumnDate });
            list.View = View.Details;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.Dock = DockStyle.Fill;
            list.SelectedIndexChanged += (sender, e) => OnSelectedIndexChanged(e);
            list.ItemActivate += (sender, e) => OpenFocusedFolder();

            DirectoryLabel.Text = "Directory:";
            DirectoryLabel.AutoSize = false;
            DirectoryLabel.Width = 64;
            DirectoryLabel.Dock = DockStyle.Left;
            DirectoryLabel.TextAlign = ContentAlignment.MiddleLeft;
            DirectoryTextBox.ReadOnly = true;
            DirectoryTextBox.Dock = DockStyle.Fill;
            DirectoryPanel.Height = 24;
            DirectoryPanel.Dock = DockStyle.Top;
            DirectoryPanel.Controls.Add(DirectoryTextBox);
            DirectoryPanel.Controls.Add(DirectoryLabel);

            Controls.Add(list);
            Controls.Add(DirectoryPanel);
        }

        public event EventHandler SelectedIndexChanged;

        public Panel DirectoryPanel { get; private set; }
        public Label DirectoryLabel { get; private set; }
        public TextBox DirectoryTextBox { get; private set; }
        public ColumnHeader ColumnName { get; private set; }
        public ColumnHeader ColumnSize { get; private set; }
        public ColumnHeader ColumnDate { get; private set; }
        public MenuItem MenuItemDownload { get; private set; }
        public MenuItem MenuItemUpload { get; private set; }
        public MenuItem MenuItemRename { get; private set; }
        public MenuItem MenuItemDelete { get; private set; }
        public MenuItem MenuItemCreateDirectory { get; private set; }
        public bool AllowContextMenu { get; set; }
        public bool AllowCreateDirectory { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowDownload { get; set; }
        public bool AllowRename { get; set; }
        public bool AllowUpload { get; set; }
        public bool PromptOnDelete { get; set; }
        public bool ReadOnly { get; set; }

        public bool DirectoryPanelVisible
        {
            get { return DirectoryPanel.Visible; }
            set { DirectoryPanel.Visible = value; }
        }

        public Color ListBackColor
        {
            get { return list.BackColor; }
            set { list.BackColor = value; }
        }

        public SortOrder Sorting
        {
            get { return list.Sorting; }
            set { list.Sorting = value; }
        }

        public bool MultiSelect
        {
            get { return list.MultiSelect; }
            set { list.MultiSelect = value; }
        }

        /// <summary>
        /// The selected entry, or null.
        /// </summary>
        public FTPFileListItem FocusedFile
        {
            get
            {
                ListViewItem item = list.FocusedItem != null && list.FocusedItem.Selected ? list.FocusedItem
                    : list.SelectedItems.Count > 0 ? list.SelectedItems[0] : null;
                return item == null ? null : (FTPFileListItem)item.Tag;
            }
        }

        /// <summary>
        /// Setting it lists the connection's directory.
        /// </summary>
        public SecureFTPConnection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                RefreshFileList();
            }
        }

        public void RefreshFileList()
        {
            if (connection == null || !CanList)
                return;
            list.BeginUpdate();
            list.Items.Clear();
            DirectoryTextBox.Text = CurrentDirectory;
            list.Items.Add(Row(new FTPFile("..", true, 0, DateTime.MinValue, null)));
            FTPFile[] entries = ListEntries();
            foreach (FTPFile file in entries)
                if (file.Dir)
                    list.Items.Add(Row(file));
            foreach (FTPFile file in entries)
                if (!file.Dir)
                    list.Items.Add(Row(file));
            list.EndUpdate();
        }

        private static ListViewItem Row(FTPFile file)
        {
            ListViewItem row = new ListViewItem(new[]
            {
                file.Name,
                file.Dir ? "" : file.Size.ToString(),
                file.Name == ".." ? "" : file.LastModified.ToString("g"),
            });
            row.Tag = new FTPFileListItem(file);
            return row;
        }

        private void OpenFocusedFolder()
        {
            FTPFileListItem item = FocusedFile;
            if (item == null || !item.FileInfo.Dir)
                return;
            try
            {
                OpenFolder(item.FileInfo.Name);
                RefreshFileList();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            EventHandler handler = SelectedIndexChanged;
            if (handler != null)
                handler(this, e);
        }

        protected abstract bool CanList { get; }
        protected abstract string CurrentDirectory { get; }
        protected abstract FTPFile[] ListEntries();
        protected abstract void OpenFolder(string name);
    }

    public class FTPRemoteFileList : FTPFileList
    {
        protected override bool CanList
        {
            get { return Connection.IsConnected; }
        }

        protected override string CurrentDirectory
        {
            get { return Connection.ServerDirectory; }
        }

        protected override FTPFile[] ListEntries()
        {
            return Connection.GetFileInfos("");
        }

        protected override void OpenFolder(string name)
        {
            Connection.ChangeWorkingDirectory(name);
        }
    }

    public class FTPLocalFileList : FTPFileList
    {
        public FTPLocalFileList()
        {
            DirectoryButton = new Button();
            DirectoryButton.Text = "...";
            DirectoryButton.Width = 32;
            DirectoryButton.Dock = DockStyle.Right;
            DirectoryButton.Click += (sender, e) => BrowseForFolder();
            DirectoryPanel.Controls.Add(DirectoryButton);
            DirectoryPanel.Controls.SetChildIndex(DirectoryButton, 1);
        }

        public Button DirectoryButton { get; private set; }

        protected override bool CanList
        {
            get { return true; }
        }

        protected override string CurrentDirectory
        {
            get { return Connection.LocalDirectory ?? Directory.GetCurrentDirectory(); }
        }

        protected override FTPFile[] ListEntries()
        {
            return LocalFiles(CurrentDirectory);
        }

        protected override void OpenFolder(string name)
        {
            Connection.LocalDirectory = new DirectoryInfo(Path.Combine(CurrentDirectory, name)).FullName;
        }

        private void BrowseForFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = CurrentDirectory;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Connection.LocalDirectory = dialog.SelectedPath;
                    RefreshFileList();
                }
            }
        }

        internal static FTPFile[] LocalFiles(string directory)
        {
            FileSystemInfo[] entries = new DirectoryInfo(directory).GetFileSystemInfos();
            FTPFile[] files = new FTPFile[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                FileInfo file = entries[i] as FileInfo;
                files[i] = new FTPFile(entries[i].Name, file == null, file == null ? 0 : file.Length, entries[i].LastWriteTime, null);
            }
            return files;
        }
    }
}
