/*
 * Wraps a search Windows Forms control with its icon and a close operation.
 */
using System.Windows.Forms;

namespace SelroLia.PdmFramework.Search
{
    public interface ISearchControl
    {
        Control Control { get; }
        System.Drawing.Icon Icon { get; }
        void Close();
    }
}
