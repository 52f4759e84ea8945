/*
 * Selects showing projects by resource, or as a project tree by resource.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public enum ResourcesUsedViewMode
    {
        ProjectByResource,
        ProjectTreeByResource
    }
}
