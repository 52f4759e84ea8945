/*
 * Link type that CheckButtonItem registers; it adds nothing to BarCheckItemLink.
 */
using DevExpress.Xpf.Bars;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class CheckButtonItemLink : BarCheckItemLink
    {
    }
}
