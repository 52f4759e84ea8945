/*
 * Sets how far linked objects are included in an export, from none to all.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public enum ExportLinkedObjectsMode
    {
        None,
        DependentObjects,
        DependentObjectsAndStructure,
        All
    }
}
