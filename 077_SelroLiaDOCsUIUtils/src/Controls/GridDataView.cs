/*
 * DevExpress table view preset for plain lists. The constructor turns off the search and filter
 * panels, grid lines, row indicator, group panel, context menus, sorting, column moving and
 * filtering. It enables auto column width, per-pixel ease-out scrolling and an automatic vertical
 * scrollbar.
 */
using System.Windows.Controls;
using DevExpress.Utils;
using DevExpress.Xpf.Grid;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class GridDataView : TableView
    {
        public GridDataView()
        {
            VerticalScrollbarVisibility = ScrollBarVisibility.Auto;
            ShowSearchPanelMode = ShowSearchPanelMode.Never;
            ShowFilterPanelMode = ShowFilterPanelMode.Never;
            ScrollAnimationMode = ScrollAnimationMode.EaseOut;
            AllowPerPixelScrolling = true;
            AutoWidth = true;
            ShowGroupPanel = false;
            ShowVerticalLines = false;
            ShowHorizontalLines = false;
            ShowIndicator = false;
            IsTotalSummaryMenuEnabled = false;
            IsColumnMenuEnabled = false;
            IsRowCellMenuEnabled = false;
            AllowColumnFiltering = false;
            AllowColumnMoving = false;
            AllowSorting = false;
            AllowFilterEditor = DefaultBoolean.False;
        }
    }
}
