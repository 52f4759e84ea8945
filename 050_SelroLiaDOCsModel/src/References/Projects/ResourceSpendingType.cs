/*
 * When a resource is spent: at the start, continuously, at the end, or distributed.
 */
namespace SelroLia.DOCs.Model.References.Projects
{
    public enum ResourceSpendingType
    {
        AtTheBegining,

        Continuously,

        AtTheEnd,

        Distribution
    }
}
