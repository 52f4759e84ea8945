/*
 * Lets the user pick, and optionally create, a folder on the machine that hosts the database
 * server, shown as a tree of FolderNode objects: the server at the root, its drives below it, and
 * folders loaded only when a node is first filled. The constructor makes sure the server's system
 * variables are loaded so the root can use the server's directory separator. On load, the tree is
 * expanded along SelectedPath while _initializing stops BeforeExpand from loading in parallel.
 * Focusing a node writes its path back to SelectedPath, which is the dialog's result.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.DatabaseToolkit;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;

namespace SelroLia.DOCs.ServerSetup
{
    using SelroLia.DOCs.Common.Extensions;

    public partial class ServerFolderBrowserDialog : DevExpress.XtraEditors.XtraForm
    {
        private readonly DatabaseInfo _databaseInfo;

        /// <summary>
        /// True only during the Load handler, while nodes are being expanded by code and filled
        /// explicitly.
        /// </summary>
        private bool _initializing;

		public ServerFolderBrowserDialog(DatabaseInfo databaseInfo)
		{
			this.InitializeComponent();

            this.Icon = Icon.FromHandle((_iconImages.Images[3] as Bitmap).GetHicon());

            _databaseInfo = databaseInfo;

            this.ReloadDatabaseVariables();

            // ShowNewFolderButton can only be set after construction, so this sees its default and
            // the Load handler applies it again.
            _newFolderButton.Visible = this.ShowNewFolderButton;
		}

        public bool IsLocal => _databaseInfo.IsServerLocal;

        public bool ShowNewFolderButton { get; set; }

        public String SelectedPath { get => _pathEdit.Text; set => _pathEdit.Text = value; }

        private void ReloadDatabaseVariables()
        {
            // Loads the variables once per connection features object, and skips the load when
            // they are already present.
            if (_databaseInfo.ServerConnection.Features.SystemVariables != null)
                return;

            bool opened = false;

            try
            {
                if (_databaseInfo.ServerConnection.Connection.State != System.Data.ConnectionState.Open)
                {
                    // Remembers whether this method opened the connection so that the finally
                    // block closes only a connection it opened, leaving one the caller already had
                    // open as it was.
                    opened = true;

                    _databaseInfo.ServerConnection.Connection.Open();
                }

                _databaseInfo.ServerConnection.Features.ReloadDatabaseVariables(String.Empty);
            }
            finally
            {
                if (opened)
                    _databaseInfo.ServerConnection.Connection.Close();
            }
        }

        private void ServerFolderBrowserDialog_Load(object sender, EventArgs e)
        {
            _newFolderButton.Visible = this.ShowNewFolderButton;

            try
            {
                _initializing = true;

                this.Cursor = Cursors.WaitCursor;

                FolderNode serverNode;

                // The Dot server type labels the root with the local machine name and uses the
                // local separator. Any other type uses the database's machine name and relies on
                // the SystemVariables that ReloadDatabaseVariables filled in.
                if (_databaseInfo.DatabaseServer == Common.DatabaseServerType.Dot)
                {
                    serverNode = FolderNode.Create(Environment.MachineName, FolderNodeType.Server, _folderTree, null, false);
                    serverNode.DirectorySeparatorChar = Path.DirectorySeparatorChar;
                }
                else
                {
                    serverNode = FolderNode.Create(_databaseInfo.MachineName, FolderNodeType.Server, _folderTree, null, false);
                    serverNode.DirectorySeparatorChar = _databaseInfo.ServerConnection.Features.SystemVariables.DirectorySeparatorChar;
                }

                foreach (string drive in _databaseInfo.GetDrives())
                {
                    FolderNode.Create(drive, FolderNodeType.Drive, _folderTree, serverNode.TreeNode, true);
                }

                // Marks the root as filled so that FillChildNodes never clears the drive nodes and
                // replaces them with a directory listing.
                serverNode.IsLoaded = true;

                if (!String.IsNullOrEmpty(this.SelectedPath))
                {
                    FolderNode parentNode = serverNode;

                    // Walks the path part by part, matching child names case-insensitively and
                    // filling each matched node before looking at the next part. It stops at the
                    // first part with no match, so for a path with parts A, B and C where B is not
                    // found, A's node gets the focus.
                    String[] pathParts = this.SelectedPath.NormalizePath().Split(Path.DirectorySeparatorChar);

                    foreach (String part in pathParts)
                    {
                        parentNode.TreeNode.Expanded = true;

                        FolderNode node = parentNode.FirstOrDefault((child) => (String.Equals(child.Name, part, StringComparison.OrdinalIgnoreCase)));

                        if (node == null)
                            break;

                        this.FillChildNodes(node);

                        parentNode = node;
                    }

                    _folderTree.FocusedNode = parentNode.TreeNode;
                }
                else
                {
                    serverNode.TreeNode.Expanded = true;
                    serverNode.TreeNode.Selected = true;
                }
            }
            catch (Exception ex)
            {
                SetupLogger.NLog.Error(ex);

                DevExpress.XtraEditors.XtraMessageBox.Show(
                    this,
                    ex.Message,
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                // Any failure while building the tree is logged and shown, then the dialog closes
                // as cancelled.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            finally
            {
                this.Cursor = Cursors.Default;
                _initializing = false;
            }
        }

        private void FillChildNodes(FolderNode parent)
        {
            // Each node is listed at most once, and later expansions reuse the nodes already
            // built.
            if (parent.IsLoaded)
                return;

            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Removes whatever child nodes the node already holds before adding the real
                // directory listing.
                parent.TreeNode.Nodes.Clear();

                foreach (string directory in _databaseInfo.GetDirectories(parent.Path))
                {
                    FolderNode.Create(directory, FolderNodeType.Folder, _folderTree, parent.TreeNode, true);
                }
            }
            catch (Exception ex)
            {
                SetupLogger.NLog.Error(ex);

                DevExpress.XtraEditors.XtraMessageBox.Show(
                    this,
                    ex.Message,
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Set even when listing fails, so a failed node is not queried again on later
                // expansions.
                parent.IsLoaded = true;
                this.Cursor = Cursors.Default;
            }
        }

        private void folderTree_GetStateImage(object sender, GetStateImageEventArgs e)
        {
            FolderNode node = e.Node.Tag as FolderNode;

            if (node != null)
                e.NodeImageIndex = node.IconIndex;
        }

        private void folderTree_GetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
        {
            if (e.Node.Tag is FolderNode)
                e.Value = e.Node.Tag.ToString();
        }

        private void folderTree_BeforeExpand(object sender, BeforeExpandEventArgs e)
        {
            // Load fills nodes itself while expanding along the path, so expansion events during
            // that time are ignored.
            if (_initializing)
                return;

            FolderNode node = e.Node.Tag as FolderNode;

            if (node != null)
                this.FillChildNodes(node);
        }

        private void folderTree_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            FolderNode node = e.Node.Tag as FolderNode;

            if (node != null)
                this.SelectedPath = node.Path;
        }

        private void newFolderButton_Click(object sender, EventArgs e)
        {
            if (_folderTree.FocusedNode == null || !(_folderTree.FocusedNode.Tag is FolderNode))
                return;

            FolderNode parentNode = (FolderNode)_folderTree.FocusedNode.Tag;

            // Folders cannot be created directly under the server root, only under a drive or a
            // folder.
            if (parentNode.Type == FolderNodeType.Server)
                return;

            var directoryNameDialog = new DirectoryNameInputDialog
            {
                DirectoryName = ServerSetup.Properties.Resources.NewFolder
            };

            if (directoryNameDialog.ShowDialog() != DialogResult.OK)
                return;

            String newDirectory = Path.Combine(parentNode.Path, directoryNameDialog.DirectoryName);

            // Nothing else happens unless DirectoryExists reports true for the combined path.
            if (!_databaseInfo.DirectoryExists(newDirectory, true))
                return;

            // If the parent had not been filled yet, this lists it and the new folder comes back
            // from the server; the focus is then left where it was.
            this.FillChildNodes(parentNode);

            FolderNode newFolder = parentNode.FirstOrDefault((child) => (String.Equals(child.Name, directoryNameDialog.DirectoryName, StringComparison.OrdinalIgnoreCase)));

            // When the parent was already filled, the listing is not refreshed, so the node is
            // added by hand and focused.
            if (newFolder == null)
            {
                newFolder = FolderNode.Create(directoryNameDialog.DirectoryName, FolderNodeType.Folder, _folderTree, parentNode.TreeNode, true);
                _folderTree.FocusedNode = newFolder.TreeNode;
            }
        }
    }
}
