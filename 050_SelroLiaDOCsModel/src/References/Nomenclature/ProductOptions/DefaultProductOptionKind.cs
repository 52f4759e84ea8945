/*
 * A default product option is either minor (0) or major (1).
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.ProductOptions
{
    public enum DefaultProductOptionKind
    {
        Minor,

        Major
    }
}
