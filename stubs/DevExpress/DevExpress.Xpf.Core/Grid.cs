// Compile-only stand-in for DevExpress.Xpf.Grid: the tree view control (on a WPF TreeView), its
// node image selector and node sort event, and the tree list node the data layer gives.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Data.TreeList
{
	public class TreeListNodeBase
	{
		public object Content { get; set; }
	}
}

namespace DevExpress.Xpf.Grid
{
	public class RowData
	{
		public object Row { get; set; }
	}

	public class TreeViewCustomNodeSortEventArgs : RoutedEventArgs
	{
		public object Node1 { get; set; }

		public object Node2 { get; set; }

		public int Result { get; set; }
	}

	public class TreeViewControl : TreeView
	{
		public static readonly DependencyProperty ChildNodesPathProperty = DependencyProperty.Register(nameof(ChildNodesPath), typeof(string), typeof(TreeViewControl));

		public static readonly DependencyProperty TreeViewFieldNameProperty = DependencyProperty.Register(nameof(TreeViewFieldName), typeof(string), typeof(TreeViewControl));

		public static readonly DependencyProperty CheckBoxFieldNameProperty = DependencyProperty.Register(nameof(CheckBoxFieldName), typeof(string), typeof(TreeViewControl));

		public static readonly DependencyProperty NodeImageSelectorProperty = DependencyProperty.Register(nameof(NodeImageSelector), typeof(TreeList.TreeListNodeImageSelector), typeof(TreeViewControl));

		public string ChildNodesPath
		{
			get => (string)GetValue(ChildNodesPathProperty);
			set => SetValue(ChildNodesPathProperty, value);
		}

		public string TreeViewFieldName
		{
			get => (string)GetValue(TreeViewFieldNameProperty);
			set => SetValue(TreeViewFieldNameProperty, value);
		}

		public string CheckBoxFieldName
		{
			get => (string)GetValue(CheckBoxFieldNameProperty);
			set => SetValue(CheckBoxFieldNameProperty, value);
		}

		public bool ShowCheckboxes { get; set; }

		public bool AllowRecursiveNodeChecking { get; set; }

		public TreeList.TreeListNodeImageSelector NodeImageSelector
		{
			get => (TreeList.TreeListNodeImageSelector)GetValue(NodeImageSelectorProperty);
			set => SetValue(NodeImageSelectorProperty, value);
		}

		/// <summary>
		/// Never raised in this stub; DevExpress raises it while sorting nodes.
		/// </summary>
		public event EventHandler<TreeViewCustomNodeSortEventArgs> CustomNodeSort;

		/// <summary>
		/// Only nodes whose containers are already generated are expanded, and children that
		/// expanding brings in are not reached; DevExpress expands every node.
		/// </summary>
		public void ExpandAllNodes() => SetExpanded(this, true);

		public void CollapseAllNodes() => SetExpanded(this, false);

		/// <summary>
		/// Clears the check field of every node (the field CheckBoxFieldName names).
		/// </summary>
		public void UncheckAllNodes()
		{
			if (ItemsSource == null || string.IsNullOrEmpty(CheckBoxFieldName))
				return;
			// Only top-level items are cleared here, through a property of that name, skipped
			// where missing; DevExpress clears every node of the tree.
			foreach (var item in ItemsSource)
				item.GetType().GetProperty(CheckBoxFieldName)?.SetValue(item, (bool?)false);
		}

		private static void SetExpanded(ItemsControl control, bool expanded)
		{
			foreach (var item in control.Items)
			{
				if (control.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
				{
					container.IsExpanded = expanded;
					SetExpanded(container, expanded);
				}
			}
		}
	}
}

namespace DevExpress.Xpf.Grid.TreeList
{
	public class TreeListRowData : RowData
	{
		public bool IsExpanded { get; set; }

		public TreeListNode Node { get; set; }
	}

	public abstract class TreeListNodeImageSelector
	{
		public abstract ImageSource Select(TreeListRowData rowData);
	}
}

namespace DevExpress.Xpf.Grid
{
	public enum ShowSearchPanelMode { Default, Always, Never, Hidden }

	public enum ShowFilterPanelMode { Default, ShowAlways, Never }

	public enum ScrollAnimationMode { EaseOut, EaseInOut, Linear, Custom }

	public enum GridViewNavigationStyle { Row, Cell, None }

	public abstract class DataViewBase : Control
	{
		public ScrollBarVisibility VerticalScrollbarVisibility { get; set; }

		public ShowSearchPanelMode ShowSearchPanelMode { get; set; }

		public ScrollAnimationMode ScrollAnimationMode { get; set; }

		public bool AllowPerPixelScrolling { get; set; }

		public bool IsColumnMenuEnabled { get; set; } = true;

		public bool IsRowCellMenuEnabled { get; set; } = true;

		public bool IsTotalSummaryMenuEnabled { get; set; } = true;

		public bool AllowColumnFiltering { get; set; } = true;

		public bool AllowColumnMoving { get; set; } = true;

		public bool AllowSorting { get; set; } = true;

		public DevExpress.Utils.DefaultBoolean AllowFilterEditor { get; set; }

		public GridViewNavigationStyle NavigationStyle { get; set; }

		public DataControlBase DataControl { get; internal set; }

		public bool ShowAutoFilterRow { get; set; }

		public Style RowStyle { get; set; }

		public string SearchString { get; set; }

		public Control SearchControl { get; set; }
	}

	public abstract class GridDataViewBase : DataViewBase
	{
		public ShowFilterPanelMode ShowFilterPanelMode { get; set; }

		public bool AutoWidth { get; set; }

		public bool ShowVerticalLines { get; set; } = true;

		public bool ShowHorizontalLines { get; set; } = true;

		public bool ShowIndicator { get; set; } = true;
	}

	public class TableView : GridDataViewBase
	{
		public bool ShowGroupPanel { get; set; } = true;
	}

	public class TreeListView : GridDataViewBase
	{
		public string KeyFieldName { get; set; }

		public string ParentFieldName { get; set; }

		public TreeListNode FocusedNode { get; set; }

		/// <summary>
		/// Both lookups throw here, where DevExpress returns a node.
		/// </summary>
		public TreeListNode GetNodeByContent(object content) => throw new NotSupportedException("compile-only stand-in");

		public TreeListNode GetNodeByRowHandle(int rowHandle) => throw new NotSupportedException("compile-only stand-in");
	}

	/// <summary>
	/// The grid, on a WPF DataGrid; its view sets how rows are shown.
	/// </summary>
	public abstract class DataControlBase : DataGrid
	{
		public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get; set; }
	}

	public class GridControl : DataControlBase
	{
		private DataViewBase _view;

		/// <summary>
		/// The view's DataControl is the grid it is set on.
		/// </summary>
		public DataViewBase View
		{
			get => _view;
			set
			{
				_view = value;
				if (value != null)
					value.DataControl = this;
			}
		}

		/// <summary>
		/// Columns added here never reach the DataGrid's own columns, so they are not shown;
		/// DevExpress shows them.
		/// </summary>
		public new System.Collections.ObjectModel.ObservableCollection<ColumnBase> Columns { get; } = new System.Collections.ObjectModel.ObservableCollection<ColumnBase>();

		public bool? AllowLiveDataShaping { get; set; }
	}

	public class TreeListControl : GridControl
	{
	}

	public abstract class ColumnBase : FrameworkContentElement
	{
		public object Header { get; set; }

		public string FieldName { get; set; }
	}

	public class GridColumn : ColumnBase
	{
	}

	public class TreeListColumn : ColumnBase
	{
	}

	public class TreeListNode
	{
		public object Content { get; set; }

		public TreeListNode ParentNode { get; set; }

		public bool IsExpanded { get; set; }
	}

	public class TreeListNodeAllowEventArgs : RoutedEventArgs
	{
		public TreeListNode Node { get; set; }

		public bool Allow { get; set; } = true;
	}

	public class TreeListNodeFilterEventArgs : System.ComponentModel.HandledEventArgs
	{
		public TreeListNode Node { get; set; }

		public bool Visible { get; set; }
	}

	public class FocusedRowHandleChangedEventArgs : RoutedEventArgs
	{
		public RowData RowData { get; set; }
	}

	public class RowDoubleClickEventArgs : RoutedEventArgs
	{
	}

	public abstract class CellEditorBase : DevExpress.Xpf.Editors.InplaceEditorBase
	{
		public bool IsFocusedCell { get; set; }
	}
}

namespace DevExpress.Xpf.Grid.LookUp
{
	/// <summary>
	/// A combo box whose drop-down shows the content template given (a grid or a tree).
	/// </summary>
	public class LookUpEdit : DevExpress.Xpf.Editors.LookUpEditBase
	{
		public ControlTemplate PopupContentTemplate { get; set; }

		public bool AutoPopulateColumns { get; set; }
	}
}

namespace DevExpress.Data.Filtering
{
	/// <summary>
	/// A filter condition.
	/// </summary>
	public abstract class CriteriaOperator
	{
	}
}

namespace DevExpress.Data.Filtering.Helpers
{
	/// <summary>
	/// Tells whether an object fits a filter condition.
	/// </summary>
	public class ExpressionEvaluator
	{
		public ExpressionEvaluator(System.ComponentModel.PropertyDescriptorCollection properties, CriteriaOperator criteria, bool caseSensitive)
		{
		}

		/// <summary>
		/// Fit throws and the constructor keeps nothing, where DevExpress tests the object against
		/// the criteria.
		/// </summary>
		public bool Fit(object theObject) => throw new System.NotSupportedException("compile-only stand-in");
	}
}
