/*
 * TreeListView preset with whole-row navigation, auto-fitted columns, per-pixel eased scrolling
 * and no search or filter panels. It also hides grid lines and the indicator, and turns off
 * column, cell and summary menus, filtering, column moving and sorting.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Utils;
using DevExpress.Xpf.Grid;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class TreeDataView : TreeListView
    {
        public TreeDataView()
            : base()
        {
            // The tree is built from flat data in which each row's ParentId matches its parent's
            // Id, so bound items need both properties.
            this.KeyFieldName = "Id";
            this.ParentFieldName = "ParentId";
            this.NavigationStyle = GridViewNavigationStyle.Row;
            this.VerticalScrollbarVisibility = ScrollBarVisibility.Auto;
            this.ShowSearchPanelMode = ShowSearchPanelMode.Never;
            this.ShowFilterPanelMode = ShowFilterPanelMode.Never;
            this.ScrollAnimationMode = ScrollAnimationMode.EaseOut;
            this.AllowPerPixelScrolling = true;
            this.AutoWidth = true;
            this.ShowVerticalLines = false;
            this.ShowHorizontalLines = false;
            this.ShowIndicator = false;
            this.IsTotalSummaryMenuEnabled = false;
            this.IsColumnMenuEnabled = false;
            this.IsRowCellMenuEnabled = false;
            this.AllowColumnFiltering = false;
            this.AllowColumnMoving = false;
            this.AllowSorting = false;
            this.AllowFilterEditor = DefaultBoolean.False;

        }
    }
}
