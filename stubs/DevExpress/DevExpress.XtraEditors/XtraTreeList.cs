// Stand-in for DevExpress.XtraTreeList: a tree list on a TreeView. A node keeps a value for each
// column; its text is the first visible column's value (as GetNodeDisplayValue gives it) with the
// other visible columns' values after it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
	public class GetStateImageEventArgs : EventArgs
	{
		public GetStateImageEventArgs(TreeListNode node, int nodeImageIndex)
		{
			Node = node;
			NodeImageIndex = nodeImageIndex;
		}

		public TreeListNode Node { get; }

		public int NodeImageIndex { get; set; }
	}

	public delegate void GetStateImageEventHandler(object sender, GetStateImageEventArgs e);

	public class GetNodeDisplayValueEventArgs : EventArgs
	{
		public GetNodeDisplayValueEventArgs(TreeListNode node, TreeListColumn column, object value)
		{
			Node = node;
			Column = column;
			Value = value;
		}

		public TreeListNode Node { get; }

		public TreeListColumn Column { get; }

		public object Value { get; set; }
	}

	public delegate void GetNodeDisplayValueEventHandler(object sender, GetNodeDisplayValueEventArgs e);

	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(TreeListNode node) => Node = node;

		public TreeListNode Node { get; }
	}

	public class FocusedNodeChangedEventArgs : NodeEventArgs
	{
		public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node)
			: base(node) => OldNode = oldNode;

		public TreeListNode OldNode { get; }
	}

	public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

	public class BeforeExpandEventArgs : NodeEventArgs
	{
		public BeforeExpandEventArgs(TreeListNode node)
			: base(node)
		{
		}

		public bool CanExpand { get; set; } = true;
	}

	public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);

	/// <summary>
	/// These options are only stored: the stub's TreeView draws no column headers, indicator or
	/// grid lines and ignores MultiSelect and Editable whatever they hold, whereas DevExpress
	/// changes the tree list's look and behaviour by them.
	/// </summary>
	public class TreeListOptionsView
	{
		public bool ShowColumns { get; set; } = true;

		public bool ShowIndicator { get; set; } = true;

		public bool ShowHorzLines { get; set; } = true;

		public bool ShowVertLines { get; set; } = true;

		public bool ShowRoot { get; set; } = true;

		public bool ShowButtons { get; set; } = true;

		public bool AutoWidth { get; set; } = true;
	}

	public class TreeListOptionsSelection
	{
		public bool EnableAppearanceFocusedCell { get; set; } = true;

		public bool MultiSelect { get; set; }
	}

	public class TreeListOptionsBehavior
	{
		public bool Editable { get; set; } = true;
	}

	public class TreeList : UserControl, ISupportInitialize
	{
		private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
		private TreeListNode _focusedNode;
		private ImageList _stateImageList;
		private int _updateCount;

		public TreeList()
		{
			Nodes = new TreeListNodes(this, null, _tree.Nodes);
			Columns = new TreeListColumnCollection(this);
			_tree.BeforeExpand += (sender, e) =>
			{
				var node = TreeListNode.From(e.Node);
				var args = new BeforeExpandEventArgs(node);
				BeforeExpand?.Invoke(this, args);
				e.Cancel = !args.CanExpand;
			};
			_tree.AfterExpand += (sender, e) => Refresh(TreeListNode.From(e.Node));
			_tree.AfterCollapse += (sender, e) => Refresh(TreeListNode.From(e.Node));
			_tree.AfterSelect += (sender, e) => SetFocusedNode(TreeListNode.From(e.Node));
			Controls.Add(_tree);
		}

		internal TreeView TreeView => _tree;

		public TreeListNodes Nodes { get; }

		public TreeListColumnCollection Columns { get; }

		public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();

		public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();

		public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();

		public object StateImageList
		{
			get => _stateImageList;
			set
			{
				_stateImageList = value as ImageList;
				_tree.ImageList = _stateImageList;
				RefreshAll();
			}
		}

		/// <summary>
		/// SelectImageList is kept but never drawn in this stub, and neither are a node's
		/// ImageIndex and SelectImageIndex; DevExpress shows select images from this list by those
		/// indexes.
		/// </summary>
		public object SelectImageList { get; set; }

		public event GetStateImageEventHandler GetStateImage;

		public event GetNodeDisplayValueEventHandler GetNodeDisplayValue;

		public event FocusedNodeChangedEventHandler FocusedNodeChanged;

		public event BeforeExpandEventHandler BeforeExpand;

		public TreeListNode FocusedNode
		{
			get => _focusedNode;
			set
			{
				if (value == null)
					return;
				_tree.SelectedNode = value.TreeNode;
				SetFocusedNode(value);
			}
		}

		/// <summary>
		/// This stub gives the single focused node here; in DevExpress, Selection is a collection
		/// of the selected nodes (TreeListMultiSelection).
		/// </summary>
		public TreeListNode Selection => _focusedNode;

		private void SetFocusedNode(TreeListNode node)
		{
			if (node == _focusedNode)
				return;
			var old = _focusedNode;
			_focusedNode = node;
			FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
		}

		/// <summary>
		/// Adds a node under the parent (at the root for null); nodeData holds the column values
		/// when it is an array.
		/// </summary>
		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode) =>
			(parentNode == null ? Nodes : parentNode.Nodes).Add(nodeData);

		/// <summary>
		/// parentNodeId is ignored in this stub, so the node always goes to the root; DevExpress
		/// adds it under the node that has that Id.
		/// </summary>
		public TreeListNode AppendNode(object nodeData, int parentNodeId) => AppendNode(nodeData, (TreeListNode)null);

		public void ClearNodes()
		{
			_tree.Nodes.Clear();
			_focusedNode = null;
		}

		public void BeginUpdate()
		{
			_updateCount++;
			_tree.BeginUpdate();
		}

		public void EndUpdate()
		{
			_tree.EndUpdate();
			if (--_updateCount <= 0)
			{
				_updateCount = 0;
				RefreshAll();
			}
		}

		public void BeginUnboundLoad() => BeginUpdate();

		public void EndUnboundLoad() => EndUpdate();

		public void ExpandAll() => _tree.ExpandAll();

		public void CollapseAll() => _tree.CollapseAll();

		public void BeginInit()
		{
		}

		public void EndInit() => RefreshAll();

		public void RefreshAll()
		{
			foreach (var node in Nodes.All())
				Refresh(node);
		}

		/// <summary>
		/// Shows the node's text and image as the columns and the handlers give them.
		/// </summary>
		internal void Refresh(TreeListNode node)
		{
			if (node == null || _updateCount > 0)
				return;
			var columns = Columns.Cast<TreeListColumn>().Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
			var values = new List<string>();
			foreach (var column in columns.DefaultIfEmpty(null))
			{
				var args = new GetNodeDisplayValueEventArgs(node, column, column == null ? null : node.GetValue(column));
				GetNodeDisplayValue?.Invoke(this, args);
				var text = args.Value?.ToString();
				if (!string.IsNullOrEmpty(text))
					values.Add(text);
			}
			node.TreeNode.Text = string.Join("  —  ", values);
			var image = new GetStateImageEventArgs(node, node.StateImageIndex);
			GetStateImage?.Invoke(this, image);
			node.TreeNode.ImageIndex = node.TreeNode.SelectedImageIndex = image.NodeImageIndex;
		}
	}
}

namespace DevExpress.XtraTreeList.Columns
{
	public class TreeListOptionsColumn
	{
		public bool AllowEdit { get; set; } = true;

		public bool ReadOnly { get; set; }

		public bool AllowSort { get; set; } = true;

		public bool AllowMove { get; set; } = true;

		public bool AllowMoveToCustomizationForm { get; set; } = true;

		public bool ShowInCustomizationForm { get; set; } = true;

		public bool AllowFocus { get; set; } = true;
	}

	public class TreeListColumn : Component
	{
		private bool _visible;
		private int _visibleIndex = -1;

		public string Name { get; set; }

		public string FieldName { get; set; } = string.Empty;

		/// <summary>
		/// Caption, Width and MinWidth are stored but never shown, as the stub draws no column
		/// headers and joins the column values into one line of node text.
		/// </summary>
		public string Caption { get; set; }

		public bool Visible
		{
			get => _visible;
			set { _visible = value; if (value && _visibleIndex < 0) _visibleIndex = int.MaxValue; }
		}

		public int VisibleIndex
		{
			get => _visible ? _visibleIndex : -1;
			set { _visibleIndex = value; _visible = value >= 0; }
		}

		public int Width { get; set; } = 75;

		public int MinWidth { get; set; }

		public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();

		public int AbsoluteIndex { get; internal set; }
	}

	public class TreeListColumnCollection : CollectionBase
	{
		private readonly TreeList _owner;

		internal TreeListColumnCollection(TreeList owner) => _owner = owner;

		public TreeListColumn this[int index] => (TreeListColumn)List[index];

		public TreeListColumn this[string fieldName] => List.Cast<TreeListColumn>().FirstOrDefault(c => c.FieldName == fieldName || c.Name == fieldName);

		public int Add(TreeListColumn column) => List.Add(column);

		public TreeListColumn Add()
		{
			var column = new TreeListColumn();
			Add(column);
			return column;
		}

		public void AddRange(TreeListColumn[] columns)
		{
			foreach (var column in columns)
				List.Add(column);
		}

		protected override void OnInsertComplete(int index, object value) => ((TreeListColumn)value).AbsoluteIndex = index;
	}
}

namespace DevExpress.XtraTreeList.Nodes
{
	public class TreeListNode
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private readonly object[] _data;
		private int _stateImageIndex = -1;

		internal TreeListNode(TreeList treeList, TreeListNode parent, object nodeData)
		{
			TreeList = treeList;
			ParentNode = parent;
			_data = nodeData as object[];
			TreeNode = new TreeNode { Tag = this };
			Nodes = new TreeListNodes(treeList, this, TreeNode.Nodes);
		}

		internal static TreeListNode From(TreeNode node) => node?.Tag as TreeListNode;

		internal TreeNode TreeNode { get; }

		public TreeList TreeList { get; }

		public TreeListNode ParentNode { get; }

		public TreeListNodes Nodes { get; }

		public object Tag { get; set; }

		public int Id { get; internal set; }

		public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;

		public bool HasChildren => Nodes.Count > 0;

		public bool Expanded
		{
			get => TreeNode.IsExpanded;
			set
			{
				if (value)
					TreeNode.Expand();
				else
					TreeNode.Collapse();
			}
		}

		public bool Selected
		{
			get => TreeList.FocusedNode == this;
			set
			{
				if (value)
					TreeList.FocusedNode = this;
			}
		}

		public bool Checked
		{
			get => TreeNode.Checked;
			set => TreeNode.Checked = value;
		}

		public int StateImageIndex
		{
			get => _stateImageIndex;
			set
			{
				_stateImageIndex = value;
				TreeList.Refresh(this);
			}
		}

		public int ImageIndex { get; set; } = -1;

		public int SelectImageIndex { get; set; } = -1;

		public void ExpandAll() => TreeNode.ExpandAll();

		public object this[string columnName]
		{
			get => GetValue(TreeList.Columns[columnName]) ?? (_values.TryGetValue(columnName, out var value) ? value : null);
			set => SetValue(columnName, value);
		}

		public object this[TreeListColumn column]
		{
			get => GetValue(column);
			set => SetValue(column.FieldName, value);
		}

		public object GetValue(TreeListColumn column)
		{
			if (column == null)
				return null;
			if (_values.TryGetValue(column.FieldName, out var value) || (column.Name != null && _values.TryGetValue(column.Name, out value)))
				return value;
			return _data != null && column.AbsoluteIndex < _data.Length ? _data[column.AbsoluteIndex] : null;
		}

		public object GetValue(string columnName) => this[columnName];

		public string GetDisplayText(TreeListColumn column) => GetValue(column)?.ToString() ?? string.Empty;

		public void SetValue(string columnName, object value)
		{
			_values[columnName] = value;
			TreeList.Refresh(this);
		}
	}

	public class TreeListNodes : IEnumerable<TreeListNode>, IEnumerable
	{
		private readonly TreeList _treeList;
		private readonly TreeListNode _parent;
		private readonly TreeNodeCollection _nodes;

		internal TreeListNodes(TreeList treeList, TreeListNode parent, TreeNodeCollection nodes)
		{
			_treeList = treeList;
			_parent = parent;
			_nodes = nodes;
		}

		public int Count => _nodes.Count;

		public TreeListNode this[int index] => TreeListNode.From(_nodes[index]);

		public TreeListNode FirstNode => Count > 0 ? this[0] : null;

		public TreeListNode LastNode => Count > 0 ? this[Count - 1] : null;

		public TreeListNode ParentNode => _parent;

		public TreeListNode Add(object nodeData)
		{
			var node = new TreeListNode(_treeList, _parent, nodeData);
			_nodes.Add(node.TreeNode);
			_treeList.Refresh(node);
			return node;
		}

		public void Remove(TreeListNode node) => _nodes.Remove(node.TreeNode);

		public void Clear() => _nodes.Clear();

		internal IEnumerable<TreeListNode> All() => this.SelectMany(n => new[] { n }.Concat(n.Nodes.All()));

		public IEnumerator<TreeListNode> GetEnumerator() => _nodes.Cast<TreeNode>().Select(TreeListNode.From).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
