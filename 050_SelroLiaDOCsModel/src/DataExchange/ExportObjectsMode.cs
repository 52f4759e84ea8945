/*
 * Chooses which objects to export: none, all, specified, or specified with children.
 */
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.DataExchange
{
    public enum ExportObjectsMode
    {
        None,
        All,
        Specified,
        SpecifiedAndChildren
    }
}
