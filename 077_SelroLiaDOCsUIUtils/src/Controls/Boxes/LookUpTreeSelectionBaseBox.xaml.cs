/*
 * Shows lookup items in a tree list inside the drop-down of a lookup box and builds on
 * LookUpSelectionBaseBox. When the popup grid is initialized, the tree control and view are found
 * by name and the columns gathered in Columns are added to the tree; members that use the tree
 * control or view depend on that step having run. View events are passed on as the base class's
 * focus-change and popup-close calls and as a routed NodeExpanding event.
 * BeginRefreshItemsAfterUpdate and EndRefreshItemsAfterUpdate work as a pair around a reload of
 * ItemsSource: the first saves the expanded nodes by Id and the selection, and the second restores
 * them. A custom node filter applies the view's filter criteria and an optional
 * CustomFilterEvaluator, and opens or closes the ancestors of nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Grid.TreeList;

namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
    /// <summary>
    /// Логика взаимодействия для LookUpTreeSelectionBaseBox.xaml
    /// </summary>
    public partial class LookUpTreeSelectionBaseBox : LookUpSelectionBaseBox
    {
        #region IHierarchicalSelection Members

        /// <summary>
        /// Direct routing means only handlers attached to this box receive the event; it does not
        /// bubble to parents.
        /// </summary>
        public static readonly RoutedEvent NodeExpandingEvent = EventManager.RegisterRoutedEvent("NodeExpanding", RoutingStrategy.Direct, typeof(LookUpViewHandler), typeof(LookUpTreeSelectionBaseBox));

        public event LookUpViewHandler NodeExpanding
        {
            add { AddHandler(NodeExpandingEvent, value); }
            remove { RemoveHandler(NodeExpandingEvent, value); }
        }

        /// <summary>
        /// The item may be null, because the caller gets it with an "as" cast of the node content.
        /// </summary>
        protected void RaiseNodeExpandingEvent(ILookUpViewItem item)
        {
            LookUpViewArgs arguments = new LookUpViewArgs(NodeExpandingEvent, item);
            RaiseEvent(arguments);
        }

        #endregion

        #region Lookup properties

        /// <summary>
        /// Columns placed here before the popup grid is initialized are copied into the tree
        /// control at that time; columns added to this list later are not copied, so AddColumn must
        /// be used once the popup exists.
        /// </summary>
        private readonly List<TreeListColumn> _columns = new List<TreeListColumn>();
        /// <summary>
        /// Stays null until popupLookUpGrid_Initialized runs, and the same holds for the view
        /// below.
        /// </summary>
        private TreeListControl _treeListControl;
        private TreeListView _treeListView;

        #endregion

        public LookUpTreeSelectionBaseBox()
        {
            InitializeComponent();
            OnBoxInitialized();
            LookUpEdit.IsReadOnly = true;
        }

        #region Lookup handlers

        /// <summary>
        /// The sender is the popup's Grid, and the names "treeListControl" and "treeListView" must
        /// match the names used in the XAML.
        /// </summary>
        private void popupLookUpGrid_Initialized(object sender, EventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            _treeListControl = (TreeListControl)grid.FindName("treeListControl");
            _treeListView = (TreeListView)grid.FindName("treeListView");

            foreach (var column in Columns)
                _treeListControl.Columns.Add(column);

            OnPopupLookUpGridInitialized(grid);
        }

        #endregion

        #region LookUp properties

        public List<TreeListColumn> Columns
        {
            get { return _columns; }
        }
        public Func<ILookUpViewItem, bool> CustomFilterEvaluator { get; set; }
        public TreeListControl TreeListControl
        {
            get { return _treeListControl; }
        }
        public TreeListView TreeListView
        {
            get { return _treeListView; }
        }

        public override LookUpEdit LookUpEdit
        {
            get { return lookUpEdit; }
        }

        protected override DataControlBase PopupControl
        {
            get { return _treeListControl; }
        }
        protected override GridDataViewBase PopupView
        {
            get { return _treeListView; }
        }

        #endregion

        #region LookUp methods

        /// <summary>
        /// Needs the popup to be initialized first, because _treeListControl is null until then;
        /// the same holds for the overload below.
        /// </summary>
        public void AddColumn(TreeListColumn column)
        {
            _treeListControl.Columns.Add(column);
        }

        public TreeListColumn AddColumn(string header, string fieldName)
        {
            TreeListColumn column = CreateColumn<TreeListColumn>(header, fieldName);
            _treeListControl.Columns.Add(column);

            return column;
        }

        /// <summary>
        /// Marking the preview double-click as handled keeps it from reaching any further routed
        /// handlers.
        /// </summary>
        private void TreeListView_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TreeListView_NodeExpanding(object sender, TreeListNodeAllowEventArgs e)
        {
            var item = e.Node.Content as ILookUpViewItem;
            RaiseNodeExpandingEvent(item);
        }

        private void TreeListView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            RaiseFocusedRowChangedEvent(e.RowData.Row as ILookUpViewItem);
        }


        /// <summary>
        /// A row double-click accepts the choice just as OK does; Cancel passes false instead.
        /// </summary>
        private void TreeListView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            ClosePopup(true);
        }

        #endregion





        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup(false);
        }

        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            OnExpandButtonClick(sender);
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            OnUpdateButtonClick(sender);
        }

        /// <summary>
        /// Gives null when no node is focused or when the node content is not an ILookUpViewItem.
        /// </summary>
        public override ILookUpViewItem GetViewSelectedItem()
        {
            if (_treeListView.FocusedNode == null)
                return null;

            return _treeListView.FocusedNode.Content as ILookUpViewItem;
        }

        protected override void SetShowAutoFilterRow(bool value)
        {
            _treeListView.ShowAutoFilterRow = value;
        }

        protected override void SetRowStyle(Style rowStyle)
        {
            _treeListView.RowStyle = rowStyle;
        }

        /// <summary>
        /// The selected item is captured only when the box is loaded, and the focused row and
        /// expanded Ids only when the popup is loaded as well. For example, if rows 1 and 3 of five
        /// are expanded, the list holds the Ids of those two items.
        /// </summary>
        public RefreshTreeItemsData BeginRefreshItemsAfterUpdate()
        {
            var currentSelectedItem = IsLoaded ? LookUpEdit.SelectedItem as ILookUpViewItem : null;
            ILookUpViewItem currentViewFocusedRow = null;
            var expandedIdNodes = new List<int>();
            if (IsLoaded && IsPopupLoaded)
            {
                currentViewFocusedRow = TreeListView.DataControl.SelectedItem as ILookUpViewItem;
                if (ItemsSource != null)
                {
                    // Row handles 0..Count-1 are walked; a handle with no node gives a null node
                    // here and is skipped.
                    for (int i = 0; i < ItemsSource.Count(); i++)
                    {
                        var currentNode = TreeListView.GetNodeByRowHandle(i);
                        if (currentNode != null && currentNode.IsExpanded)
                            expandedIdNodes.Add((currentNode.Content as ILookUpViewItem).Id);
                    }
                }
            }

            return new RefreshTreeItemsData(currentSelectedItem, currentViewFocusedRow, expandedIdNodes);
        }

        /// <summary>
        /// Expanded Ids are restored in their saved order, and the loop stops at the first Id that
        /// is no longer in ItemsSource. With saved Ids {4, 7, 9} and item 7 removed, only node 4 is
        /// expanded again. The view's focused row is reset only when the edit's selection itself
        /// had to be restored.
        /// </summary>
        public void EndRefreshItemsAfterUpdate(RefreshTreeItemsData data)
        {
            if (!IsLoaded)
                return;

            foreach (var id in data.ExpandedIdNodes)
            {
                var item = ItemsSource.FirstOrDefault(ti => ti.Id == id);
                if (item == null)
                    break;

                TreeListView.GetNodeByContent(item).IsExpanded = true;
            }

            if (LookUpEdit.SelectedItem != data.CurrentSelectedItem)
            {
                LookUpEdit.SelectedItem = data.CurrentSelectedItem;
                if (IsPopupLoaded && TreeListView.DataControl.SelectedItem != data.CurrentViewFocusedRow)
                    TreeListView.DataControl.SelectedItem = data.CurrentViewFocusedRow;
            }
        }

        /// <summary>
        /// Возвращает node по переданному контенту, если найден<br/>
        /// </summary>
        public TreeListNode GetNodeByItem(ILookUpViewItem item)
        {
            return TreeListView.GetNodeByContent(item);
        }

        /// <summary>
        /// When the item has no node, the result is null and the focus is cleared.
        /// </summary>
        public void FocusItem(ILookUpViewItem expandingItem)
        {
            TreeListView.FocusedNode = GetNodeByItem(expandingItem);
        }

        /// <summary>
        /// Раскрытие/Свертывание node по переданному контенту, и выбор этого node<br/>
        /// </summary>
        public void ExpandItem(ILookUpViewItem expandingItem, bool isExpanded = true)
        {
            // The node is focused and then its focus is cleared at once, so no node stays focused
            // afterwards.
            var node = GetNodeByItem(expandingItem);
            if (node != null)
            {
                node.IsExpanded = isExpanded;
                TreeListView.FocusedNode = node;
                TreeListView.FocusedNode = null;
            }
        }

        /// <summary>
        /// With no filter criteria, every node's ancestors are expanded while search text is
        /// present and collapsed when it is not. With criteria set, the item's properties are
        /// evaluated against them and a match expands its ancestors. Only a false result from
        /// CustomFilterEvaluator hides the node, and it marks the event handled; in every other
        /// case the view's own visibility decision stands.
        /// </summary>
        private void TreeListView_CustomNodeFilter(object sender, TreeListNodeFilterEventArgs e)
        {
            var filter = _treeListView.DataControl.FilterCriteria;
            if (filter == null)
            {
                bool expading = _treeListView.SearchControl != null && !string.IsNullOrEmpty(_treeListView.SearchString);
                MakeNodeVisible(e.Node, expading);
            }
            else
            {
                var item = e.Node.Content as ILookUpViewItem;

                var evaluator = new DevExpress.Data.Filtering.Helpers.ExpressionEvaluator(System.ComponentModel.TypeDescriptor.GetProperties(item.GetType()), filter, false);

                if (evaluator.Fit(item))
                    MakeNodeVisible(e.Node);

                if (CustomFilterEvaluator != null && !CustomFilterEvaluator(item))
                {
                    e.Visible = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Walks up the chain of parents by recursion and stops at the root or at a node whose item
        /// is still loading data. For C under B under A, B is set first and then A.
        /// </summary>
        private void MakeNodeVisible(TreeListNode node, bool expanding = true)
        {
            if ((node.Content as ILookUpViewItem).IsDataLoading)
                return;

            var parent = node.ParentNode;
            if (parent == null)
                return;

            if (parent.IsExpanded != expanding)
                parent.IsExpanded = expanding;

            MakeNodeVisible(parent, expanding);
        }
    }
}
