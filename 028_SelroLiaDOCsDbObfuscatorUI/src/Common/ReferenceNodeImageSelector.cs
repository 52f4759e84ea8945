/*
 * Chooses the tree-list icon for a row. Rows that are not a ReferenceInfoNode get no icon,
 * forbidden nodes get a lock, folders show an open or closed image depending on expansion, and the
 * other known node types map to fixed images.
 */
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using SelroLia.DOCs.DbObfuscatorUI.Models;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	public class ReferenceNodeImageSelector : TreeListNodeImageSelector
	{
		public override ImageSource Select(TreeListRowData rowData)
		{
			if (!(((RowData)rowData).Row is ReferenceInfoNode rireRow))
				return null;

            // The lock check runs before the type switch, so a forbidden folder shows the lock
            // instead of a folder image.
            if (rireRow.IsForbidden)
                return ImageStorage.GetImageSource("Lock_small");

            string imagePath;
            switch (rireRow.TreeNodeType)
            {
                case TreeNodeType.Folder:
                    imagePath = rowData.IsExpanded ?
                        "FolderOpened_small" :
                        "FolderClosed_small";
                    break;
				case TreeNodeType.Link:
					imagePath = "Link_small";
					break;
				case TreeNodeType.Parameter:
                    imagePath = "List_small";
                    break;
				case TreeNodeType.ParameterGroup:
                    imagePath = "MenuList_small";
                    break;
                default:
                    imagePath = null;
                    break;
            }

            // Node types with no fixed image are looked up by the node's Id string instead.
            return ImageStorage.GetImageSource(imagePath ?? rireRow.Id.ToString());
		}
    }
}
