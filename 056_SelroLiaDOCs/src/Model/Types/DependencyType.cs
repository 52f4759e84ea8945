/*
 * Lists dependency kinds: four finish/start pairings, parent-to-child and synchronization,
 * numbered 0 to 5.
 */
namespace SelroLia.DOCs.Model.Types
{
    public enum DependencyType
    {
        FinishToStart = 0,
        FinishToFinish = 1,
        StartToStart = 2,
        StartToFinish = 3,
        ParentToChild = 4,
        Synchronization = 5
    }
}
