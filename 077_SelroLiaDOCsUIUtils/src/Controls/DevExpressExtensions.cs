/*
 * Resets a lookup editor to show no selection: it clears the index, the item and the multi-select
 * list, and sets the edit value to an empty string rather than null.
 */
using DevExpress.Xpf.Editors;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public static class DevExpressExtensions
    {
        public static void ClearSelection(this LookUpEditBase lookUpEditBase)
        {
            lookUpEditBase.SelectedIndex = -1;
            lookUpEditBase.SelectedItem = null;
            lookUpEditBase.SelectedItems.Clear();
            lookUpEditBase.EditValue = string.Empty;
        }
    }
}
