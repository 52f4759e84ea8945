/*
 * Partitions works into groups of linked works. Each method seeds a set, takes any remaining work
 * and expands it along its links with FlattenManyUnique keyed by Guid. It then records that group
 * and removes its members from the set until the set is empty. The methods differ only in which
 * links they follow: all links, hard links, or hard start-to-start links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.GroupMaking
{
    internal static class GroupSplitter
    {
        public static List<Work[]> SplitLinkedGroupOfWork(IList<Work> works)
        {
            // The seed set holds each directly linked work plus the inputs themselves, so a work
            // without links still forms its own group.
            var hardLinkedWorks = works.SelectMany(x => x.Get().Flat().Links()).SelectMany(x => x).Concat(works).Distinct().ToHashSet();

            var groupsOfWork = new List<Work[]>();

            while (hardLinkedWorks.Count > 0)
            {
                var currentGroup = hardLinkedWorks.First().FlattenManyUnique(x => x.Get().Flat().Links().SelectMany(y => y), x => x.Guid).Distinct().ToArray();
                groupsOfWork.Add(currentGroup);

                currentGroup.ForEach(x => hardLinkedWorks.Remove(x));
            }

            return groupsOfWork;
        }

        public static List<Work[]> SplitHardLinkedGroupOfWork(IEnumerable<Work> works)
        {
            // The inputs are not added here, so a work without hard links ends up in no group.
            var hardLinkedWorks = works.SelectMany(x => x.Get().Flat().Hard().Links()).SelectMany(x => x).Distinct().ToHashSet();

            var groupsOfWork = new List<Work[]>();

            while (hardLinkedWorks.Count > 0)
            {
                var currentGroup = hardLinkedWorks.First().FlattenManyUnique(x => x.Get().Flat().Hard().Links().SelectMany(y => y), x => x.Guid).Distinct().ToArray();
                groupsOfWork.Add(currentGroup);

                currentGroup.ForEach(x => hardLinkedWorks.Remove(x));
            }

            return groupsOfWork;
        }

        public static List<Work[]> SplitHardGroupByEsLink(Work[] works)
        {
            var worksCopy = works.ToHashSet();
            var result = new List<Work[]>();
            while(worksCopy.Count > 0)
            {
                var work = worksCopy.First();
                // Removing the seed first guarantees each pass shrinks the set.
                worksCopy.Remove(work);
                // Only start-to-start hard links are followed, so one hard group may split into
                // several.
                var foundGroup = work.FlattenManyUnique(x => x.Get().Flat().Hard().Where(y => y.LinkType == WorkLinkType.StartToStart).LinkedWorks(), x => x.Guid).ToArray();
                worksCopy.ExceptWith(foundGroup);
                result.Add(foundGroup);
            }
            return result;
        }
    }
}
