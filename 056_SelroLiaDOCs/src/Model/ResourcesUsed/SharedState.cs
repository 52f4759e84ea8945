/*
 * Bundles the shared storages that several resource managers work against, all built over one
 * ReferencesStorage whose connection is exposed as Connection. Storages that need the reference
 * cache are created in the constructor, while the relation store and the work-time cache need
 * nothing and are created with the instance. Every field is readonly, so the set is fixed once the
 * object is built.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed;

using References;

internal sealed class SharedState
{
    public readonly ServerConnection Connection;
    public readonly ReferencesStorage ReferenceCache;
    public readonly MasterObjectsStorageShared MasterObjectsStorageShared;
    public readonly ProjectsStorage ProjectsStorage;
    public readonly ResourcesStorageShared ResourcesStorageShared;
    public readonly UsedResourcesStorageShared UsedResourcesStorageShared;
    public readonly GroupsStorageShared GroupsStorageShared;
    public readonly WorkTimeManagerSharedState WorkTimeManagerSharedState;
    public readonly ResourceUsedResourceRelationStorageShared ResourceUsedResourceRelationStorage = new();
    public readonly WorkTimeManagerCacheSharedState WorkTimeManagerCacheSharedState = new();

    public SharedState(ReferencesStorage storage)
    {
        Connection = storage.Connection;
        ReferenceCache = storage;
        MasterObjectsStorageShared = new MasterObjectsStorageShared(ReferenceCache);
        ProjectsStorage = new ProjectsStorage(ReferenceCache);
        ResourcesStorageShared = new ResourcesStorageShared(ReferenceCache);
        UsedResourcesStorageShared = new UsedResourcesStorageShared(ReferenceCache);
        GroupsStorageShared = new GroupsStorageShared(ReferenceCache);
        WorkTimeManagerSharedState = new WorkTimeManagerSharedState(ReferenceCache);
    }
}
