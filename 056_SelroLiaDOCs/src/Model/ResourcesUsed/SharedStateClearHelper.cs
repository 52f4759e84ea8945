/*
 * Tracks which resource managers use which objects through a two-way multimap, which answers both
 * which objects a manager uses and which managers use an object. ClearRm drops one manager's
 * usages and reports the objects left with no user, so callers can free them. The int subclass
 * serves RU ids in the relation store.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed;

using System.Collections.Generic;
using System.Linq;
using Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;

internal sealed class SharedStateClearHelper : SharedStateClearHelper<int>
{
}

internal class SharedStateClearHelper<T>
{
    private readonly TwoDirectionMultiMap<int, T> _usages = new();

    private IEnumerable<int> GetResourceManagersIdByObjectId(T id) => _usages.GetByT2Values(id);

    private IEnumerable<T> GetObjectsId(int resourceManagerId) => _usages.GetByT1Values(resourceManagerId);

    public void AddUsage(T id, int resourceManagerId)
    {
        _usages.TryAdd(resourceManagerId, id);
    }

    public void AddUsage(IEnumerable<T> ids, int resourceManagerId)
    {
        foreach (var id in ids)
        {
            AddUsage(id, resourceManagerId);
        }
    }

    public void RemoveUsage(T id, int resourceManagerId) => _usages.Remove(resourceManagerId, id);

    /// <summary>
    /// Очищает ссылки для одного ResourceManager
    /// </summary>
    /// <param name="resourceManagerId"></param>
    /// <returns>List of cleared object Ids</returns>
    public T[] ClearRm(int resourceManagerId)
    {
        // Copied to an array before removal, because removing changes the map being read.
        var currentManagerUsages = GetObjectsId(resourceManagerId).ToArray();
        currentManagerUsages.ForEach(x => RemoveUsage(x, resourceManagerId));

        // Example: object 5 is used by managers 1 and 2; ClearRm(1) does not return 5, and a later
        // ClearRm(2) does.
        var listRu = currentManagerUsages.Where(x => !GetResourceManagersIdByObjectId(x).Any());
        return listRu.ToArray();
    }
}
