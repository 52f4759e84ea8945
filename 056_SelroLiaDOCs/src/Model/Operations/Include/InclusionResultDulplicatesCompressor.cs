/*
 * Merges duplicate task entries in an inclusion-result tree. For each parent, task children that
 * point to the same linked object Guid are replaced by one new TaskInclusionResultObject, built
 * from the first of them and given the group size. The same is done recursively below. The input
 * array is modified in place and returned, and top-level entries are never merged with each other.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Extensions;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Include
{
    public static class InclusionResultDulplicatesCompressor
    {
        public static TaskInclusionResultObject[] GetInclusionResultWithoutDuplicates(TaskInclusionResultObject[] inclusionResult)
        {
            foreach (var parent in inclusionResult)
            {
                ReplaceInclusionResultDuplicates(parent);
            }
            return inclusionResult;
        }

        private static void ReplaceInclusionResultDuplicates(InclusionResultObject parentInclusionResult)
        {
            List<InclusionResultObject> children = parentInclusionResult.Children.ToList();

            List<TaskInclusionResultObject> tasksToInclude = children.OfType<TaskInclusionResultObject>().ToList();

            if (!tasksToInclude.Any())
                return;

            var countedDuplicates = tasksToInclude.GroupBy(x => x.LinkedObject.Guid)
                .Select(g => new
                {
                    Objects = g.ToList(),
                    Guid = g.Key,
                    Count = g.Count()
                })
                .Where(x => x.Count > 1).ToList();

            foreach (var countedDuplicatesChild in countedDuplicates)
            {
                TaskInclusionResultObject firstDuplicated = countedDuplicatesChild.Objects.First();
                int firstDuplicatedIndex = children.IndexOf(firstDuplicated);
                var newTaskInclusionObject = new TaskInclusionResultObject(new DesktopObjectWithLink(firstDuplicated.LinkedObject),
                    firstDuplicated.ElementType as ProjectManagementType, firstDuplicated.ReferenceDataProvider,
                    firstDuplicated.Parent, countedDuplicatesChild.Count, null);
                // Example: children [A1, B, A2, A3], where the A entries share a Guid, form a
                // group of 3. The merged entry N is inserted at index 0, giving [N, A1, B, A2,
                // A3], and RemoveAll then drops A1, A2 and A3, leaving [N, B].
                children.Insert(firstDuplicatedIndex, newTaskInclusionObject);
                children.RemoveAll(x => x.LinkedObject.Guid == countedDuplicatesChild.Guid && !ReferenceEquals(x, newTaskInclusionObject));
            }
            parentInclusionResult.Children = children;
            // Recursion runs over the task children gathered before merging, not over the new
            // merged entries.
            foreach (TaskInclusionResultObject child in tasksToInclude)
            {
                ReplaceInclusionResultDuplicates(child);
            }
        }
    }
}
