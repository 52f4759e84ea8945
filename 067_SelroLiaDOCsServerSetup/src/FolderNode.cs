/*
 * Wraps each node of a DevExpress tree list as a server, drive, folder or empty-placeholder entry,
 * with the wrapper and the tree node pointing at each other through Tag. Create appends the tree
 * node and copies the parent's separator, so a whole branch shares one separator. Path and
 * enumeration both walk the tree nodes through those Tag links.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.ServerSetup
{
    internal class FolderNode : IEnumerable<FolderNode>
    {
        /// <summary>
        /// Set only by Create, from the parent, before any child copies it.
        /// </summary>
        public Char DirectorySeparatorChar { get; internal set; } = System.IO.Path.DirectorySeparatorChar;

        private FolderNode()
        { }

        public Int32 IconIndex
        {
            get
            {
                switch (this.Type)
                {
                    case FolderNodeType.Server: return 0;
                    case FolderNodeType.Drive: return 1;
                    // Folders change icon when expanded or collapsed; any other type, such as
                    // Empty, gets -1.
                    case FolderNodeType.Folder: return this.TreeNode.Expanded ? 2 : 3;
                }

                return -1;
            }
        }

        public Boolean IsLoaded { get; set; }

        public String Name { get; private set; }

        public String Path
        {
            get
            {
                // Root nodes, and nodes whose parent is not a FolderNode, have no path.
                if (this.TreeNode == null || this.TreeNode.ParentNode == null || !(this.TreeNode.ParentNode.Tag is FolderNode))
                    return null;

                FolderNode parent = (FolderNode)this.TreeNode.ParentNode.Tag;
                // Example: a drive "C:" under a server gives "C:\", and its folder "Docs" gives
                // "C:\Docs\".
                if (parent.Type == FolderNodeType.Server)
                    return this.Name + this.DirectorySeparatorChar;

                return (parent.Path + this.Name + this.DirectorySeparatorChar);
            }
        }

        public DevExpress.XtraTreeList.Nodes.TreeListNode TreeNode { get; private set; }

        public FolderNodeType Type { get; private set; }

        public static FolderNode Create(String name, FolderNodeType type, DevExpress.XtraTreeList.TreeList tree, DevExpress.XtraTreeList.Nodes.TreeListNode parent, Boolean createEmpty = true)
        {
            // Trimming strips slashes and spaces from both ends, so "\Docs/ " becomes "Docs".
            FolderNode node = new FolderNode() { Name = name.Trim('\\', '/', ' '), Type = type };
            
            node.TreeNode = tree.AppendNode(node, parent);
            node.TreeNode.Tag = node;
            FolderNode parentNode = parent?.Tag as FolderNode;
            if (parentNode != null)
                node.DirectorySeparatorChar = parentNode.DirectorySeparatorChar;

            // The placeholder child is made with createEmpty false, so it gets no placeholder of
            // its own.
            if (createEmpty)
                FolderNode.Create(String.Empty, FolderNodeType.Empty, tree, node.TreeNode, false);

            return node;
        }

        public IEnumerator<FolderNode> GetEnumerator()
        {
            // Enumerates only after IsLoaded is set. Any Empty placeholder still in the tree is
            // also yielded, as it too is a FolderNode.
            if (!this.IsLoaded)
                throw new InvalidOperationException("Not loaded");

            return this.TreeNode.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Where(node => node.Tag is FolderNode).Select(node => (FolderNode)node.Tag).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override String ToString()
        {
            // Drives are shown through the DriveText resource format.
            if (this.Type == FolderNodeType.Drive)
                return String.Format(Properties.Resources.DriveText, this.Name);

            return this.Name;
        }
    }
}
