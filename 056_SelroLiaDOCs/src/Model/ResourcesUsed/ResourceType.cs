/*
 * Classifies a resource as expendable, non-expendable or a group used.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public enum ResourceType
    {
        Expendable = 0,
        NonExpendable = 1,
        GroupUsed = 2
    }
}
