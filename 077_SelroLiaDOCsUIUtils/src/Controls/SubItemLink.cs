/*
 * Link type registered for SubItem; adds nothing to BarSubItemLink.
 */
using DevExpress.Xpf.Bars;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class SubItemLink : BarSubItemLink
    {
        public SubItemLink()
            : base()
        {

        }
    }
}
