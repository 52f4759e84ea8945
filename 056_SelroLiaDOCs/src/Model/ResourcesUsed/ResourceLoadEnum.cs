/*
 * Names resource loading milestones: tree, work time managers, resources uploaded.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public enum ResourceLoadEnum
    {
        ResourceTreeLoaded,
        WorkTimeManagersLoaded,
        ResourcesUploaded
    }
}
