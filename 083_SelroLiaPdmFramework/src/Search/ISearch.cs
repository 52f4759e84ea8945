/*
 * A search provider creates its user interface control on demand.
 */
using System.Windows.Forms;

namespace SelroLia.PdmFramework.Search
{
    public interface ISearch
    {
        ISearchControl CreateControl();
    }
}
