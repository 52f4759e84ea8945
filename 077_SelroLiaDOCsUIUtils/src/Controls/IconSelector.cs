/*
 * Supplies tree list node images: nodes whose content implements IIconContent get their icon at 16
 * pixels, and other nodes get null.
 */
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class IconSelector : TreeListNodeImageSelector
    {
        public override ImageSource Select(TreeListRowData rowData)
        {
            var node = rowData.Node;
            var content = node?.Content as IIconContent;

            return content?.Icon.GetImageSource(16);
        }
    }
}
