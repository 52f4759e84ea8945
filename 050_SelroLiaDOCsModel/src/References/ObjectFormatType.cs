/*
 * Format choice for an object: default, override or inherit.
 */
namespace SelroLia.DOCs.Model.References
{
    public enum ObjectFormatType
    {
        Default,
        Override,
        Inherit
    }
}
