/*
 * Contract for checking task support, extracting groups from a task list, merging groups, and
 * merging a whole list into a new list.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    public interface IServerTasksMerge
    {
        bool Supported(IServerTask task);

        List<List<IServerTask>> ExtractGroups(List<IServerTask> tasks);

        List<IServerTask> MergeGroups(List<IServerTask> tasks);

        List<IServerTask> Merge(List<IServerTask> tasks);
    }
}
