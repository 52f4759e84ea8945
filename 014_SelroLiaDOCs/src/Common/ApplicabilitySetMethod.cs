/*
 * Chooses setting applicability by versions, the zero default, or by products.
 */
namespace SelroLia.DOCs.Common
{
    public enum ApplicabilitySetMethod
    {
        Versions = 0,
        Products = 1
    }
}
