/*
 * Kind of load settings, from root objects to start and end products.
 */
namespace SelroLia.DOCs.Model.References
{
    internal enum LoadSettingsType
    {
        Root,
        Relation,
        LinkedObject,
        AnyReference,
        Applicability,
        StartProduct,
        EndProduct
    }
}
