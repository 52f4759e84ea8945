/*
 * Link type that ButtonItem registers; it adds nothing to BarButtonItemLink.
 */
using DevExpress.Xpf.Bars;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class ButtonItemLink : BarButtonItemLink
    {
    }
}
