/*
 * A ButtonEdit button that ignores clicks while its editor is read-only, or while the editor's
 * inner EditCore exists but is not loaded. Such clicks are marked as handled. Clones keep this
 * type and copy ToolTip.
 */
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpf.Editors;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class ButtonEditInfo : ButtonInfo
    {
        protected override void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var buttonEdit = LogicalTreeHelper.GetParent(this) as ButtonEdit;

            if (buttonEdit.IsReadOnly
                || (buttonEdit.EditCore != null && !buttonEdit.EditCore.IsLoaded))
            {
                e.Handled = true;
                return;
            }

            // The ButtonEdit found as the logical parent is passed on as the sender, in place of
            // the original sender.
            base.OnButtonClick(buttonEdit, e);
        }

        protected override ButtonInfoBase CreateClone()
        {
            return new ButtonEditInfo();
        }

        protected override List<DependencyProperty> CreateCloneProperties()
        {
            var list = base.CreateCloneProperties();
            // Adds ToolTip to the properties the base copies, so clones keep their tooltip.
            list.Add(ToolTipProperty);
            return list;
        }
    }
}
