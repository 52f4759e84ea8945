/*
 * Prepares optimization-model data from a set of works by grouping them and detaching some
 * folders. Soft link groups are built from hard-linked groups of works. Each start-to-start hard
 * group gets fixed per-work offsets and, per soft group, possible offset intervals, which
 * SoftGroupOffsetsSetter applies to every soft group. Soft groups are merged into hierarchy groups
 * by following hierarchy links between their works until no new group is reached. Folders with no
 * resource usages are cut out of the hierarchy: their child links move to their own parent, then
 * their parent links are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Optimization.Model;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization {
    internal static partial class OptimizationModelPreparator {
        /// <summary>
        /// Consumes the caller's list, since every group is removed from it either as a seed or
        /// when reached, so it is empty on return. Each outer pass seeds a component with the first
        /// remaining group and grows it to a fixed point, following the Parent and Child hierarchy
        /// links of gathered works to ungathered works and mapping those back to their soft groups.
        /// Every linked work must belong to some input group, or the map lookup throws. Example:
        /// A{w1}, B{w2}, C{w3} with w1 hierarchy-linked to w2 gives components [A,B] and [C].
        /// </summary>
        private static List<SelroLia.DOCs.Model.Optimization.Model.Groups.HierarhyWorkLinkGroupInfo> GetHierarhyGroups(System.Collections.Generic.List<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo> groups) {
            List<System.Collections.ObjectModel.ReadOnlyCollection<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo>> temp = new List<System.Collections.ObjectModel.ReadOnlyCollection<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo>>();
            HashSet<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo> newGroups = new HashSet<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo>();
            // Keyed by work so that works reached through links can be turned back into the soft
            // group that holds them.
            Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo>
                workToSoftGroupMap = groups.ToChildToParentMap(x => x);
            while(groups.Count > 0) {
                SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo birthWorkGroup = groups[0];
                groups.Remove(birthWorkGroup);
                newGroups.Add(birthWorkGroup);
                bool progress = true;
                while(progress) {
                    progress = false;
                    // Recomputed on every pass because groups added in the previous pass bring
                    // works whose links must also be followed.
                    HashSet<SelroLia.DOCs.Model.Optimization.Model.Total.Work> currentWorks = newGroups.SelectMany(x => x).ToHashSet();
                    SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo[] leftGroups = currentWorks
                        .FlattenManyUnique(x => x.Get().Parent().Hierarhy().LinkedWorks(), x => x.Guid)
                        .Where(y => !currentWorks.Contains(y))
                        .Select(x => workToSoftGroupMap[x])
                    .ToArray();
                    // Removing the found groups from the input list keeps them from seeding
                    // another component; newGroups is a set, so a group reached through several of
                    // its works is held once.
                    leftGroups.Iter(x => groups.Remove(x));
                    newGroups.AddRange(leftGroups);
                    // The fixed point is reached only when a pass finds no new group in either
                    // direction.
                    progress |= leftGroups.Length > 0;
                    SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo[] rightGroups = currentWorks
                        .FlattenManyUnique(x => x.Get().Child().Hierarhy().LinkedWorks(), x => x.Guid)
                        .Where(y => !currentWorks.Contains(y))
                        .Select(x => workToSoftGroupMap[x])
                    .ToArray();
                    rightGroups.Iter(x => groups.Remove(x));
                    newGroups.AddRange(rightGroups);
                    progress |= rightGroups.Length > 0;
                }
                temp.Add(newGroups.Distinct().ToList().AsReadOnly());
                // The same set is reused for the next component, so it is emptied only after its
                // contents have been copied into temp.
                newGroups.Clear();
            }
            // Each component becomes a hierarchy group carrying its soft groups, the folder works
            // among all their works, and a fresh Guid.
            return temp.Select(x => new HierarhyWorkLinkGroupInfo(x, x.SelectMany(y => y).Where(y => y.IsFolder).ToList().AsReadOnly(), Guid.NewGuid()))
                .ToList();
        }

        /// <summary>
        /// Order matters: hard offsets are needed to pick each hard group's first work, both feed
        /// the soft shifts, and the setter combines all three for each soft group.
        /// </summary>
        private static List<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo> GetSoftLinkGroup(System.Collections.Generic.IList<SelroLia.DOCs.Model.Optimization.Model.Total.Work> allWorks) {
            List<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo> softWorkGroups = GetHardLinkedGroupOfWork(allWorks);

            Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo,
               Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpan>>
               hardOffsets = GetHardOffsets(softWorkGroups);
            // A hard group's first work is the one whose offset is zero. First throws if no work
            // has a zero offset; if several do, the one met first in enumeration order wins.
            Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, SelroLia.DOCs.Model.Optimization.Model.Total.Work>
                firstWorks = hardOffsets.ToDictionary(x => x.Key, x => x.Value.First(y => y.Value == TimeSpan.Zero).Key);

            Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>>> softShifts
                = GetSoftShifts(softWorkGroups, hardOffsets, firstWorks);

            SoftGroupOffsetsSetter offsetSetter = new SoftGroupOffsetsSetter(hardOffsets, softShifts, firstWorks);
            return softWorkGroups
               .Select(x => offsetSetter.Set(x))
               .ToList();
        }

        /// <summary>
        /// For each soft group, gathers every start-to-start hard group nested in its hard groups
        /// and computes possible work offset intervals for each of them. It does this from the full
        /// set of those hard groups, the soft group, the fixed offsets and the first works. A null
        /// result aborts with an exception, and a soft group or hard group seen twice makes Add
        /// throw.
        /// </summary>
        private static Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo,
                Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo,
                    Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>>
                > GetSoftShifts(List<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo> groups, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpan>> hardOffsets, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, SelroLia.DOCs.Model.Optimization.Model.Total.Work> firstWorks) {
            Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo,
                Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo,
                    Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>>
                > result = new Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>>>();
            for(int i = 0; i < groups.Count; i++) {
                SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo group = groups[i];
                SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo[] allHardGroups = group.HardWorkGroups
                    .SelectMany(x => x.StartToStartWorkGroups)
                .ToArray();
                Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>>
                    intervals = new Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>>();
                foreach (SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo hardGroup in allHardGroups) {
                    Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpanInterval>
                        offsetsDict = GetPossibleIntervalsOffsets(allHardGroups, hardGroup, group,
                        hardOffsets, firstWorks);
                    if(offsetsDict.IsNull()) {
                        throw new Exception();
                    }
                    intervals.Add(hardGroup, offsetsDict);
                }
                result.Add(group, intervals);
            }
            return result;
        }

        /// <summary>
        /// Computes the fixed offset of every work inside each start-to-start hard group of every
        /// soft group. All soft groups share one result dictionary, so a hard group appearing in
        /// two soft groups makes Add throw; a null offset map throws as well.
        /// </summary>
        private static Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpan>> GetHardOffsets(List<SelroLia.DOCs.Model.Optimization.Model.Groups.SoftWorkLinkGroupInfo> groups) {
            Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo,
                Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpan>> result
                = new Dictionary<SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo, Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpan>>();
            for(int i = 0; i < groups.Count; i++) {
                foreach (SelroLia.DOCs.Model.Optimization.Model.Groups.HardStartToStartWorkLinkGroupInfo hardStartToStartG in groups[i].HardWorkGroups.SelectMany(x => x.StartToStartWorkGroups)
                    .ToArray()) {
                    Dictionary<SelroLia.DOCs.Model.Optimization.Model.Total.Work, TimeSpan> offsetsDict = GetWorkInHardLinkedSetOffsets(hardStartToStartG.Works);
                    if(offsetsDict.IsNull()) {
                        throw new Exception();
                    }
                    result.Add(hardStartToStartG, offsetsDict);
                }
            }
            return result;
        }

        /// <summary>
        /// Clear folders are folders with no resource usages. Passes repeat until one finds no
        /// clear folder with child-side hierarchy links, because links moved up to a parent that is
        /// itself a clear folder must be moved on again.
        /// </summary>
        private static void PropagateClearFoldersHierarhyLinksToParents(System.Collections.Generic.IList<SelroLia.DOCs.Model.Optimization.Model.Total.Work> allWorks) {
            Work[] clearFolders = allWorks.Where(x => x.IsFolder && x.ResourceUsages.Count == 0)
                .ToArray();
            Work[] clearFoldersWithHierarhyLinks;
            do {
                clearFoldersWithHierarhyLinks = clearFolders.Where(x => x.Get().Child().Hierarhy().LinkedWorks().Any())
                   .ToArray();
                clearFoldersWithHierarhyLinks.Iter(PropagateClearFolderHierarhyLinksToParents);
            } while(clearFoldersWithHierarhyLinks.Length > 0);
            // Runs only after the loop, when clear folders have no child-side links left, so this
            // removes their parent-side links and leaves them out of the hierarchy. ToArray
            // snapshots the links before removal changes the collections being read.
            clearFolders.SelectMany(x => x.Get().Parent().Hierarhy().Links())
                .ToArray()
                .Iter(x => x.RemoveFromWorks());
        }

        /// <summary>
        /// Moves a folder's children up one level. For each child-side hierarchy link, a new
        /// ParentToChild link from the folder's parent to the link's slave work is added, then the
        /// old link is removed. Example: P→F→{A,B} becomes P→A, P→B. SingleOrDefault throws if the
        /// folder has more than one parent-side link, and a folder without a parent just loses its
        /// child links.
        /// </summary>
        private static void PropagateClearFolderHierarhyLinksToParents(Work folder) {
            Work parent = folder.Get().Parent().Hierarhy().LinkedWorks().SingleOrDefault();
            // Snapshot taken before any link is added or removed, so the new links added below are
            // not among those removed afterwards.
            WorkLink[] rightLinks = folder.Get().Child().Hierarhy().Links().ToArray();
            if(parent.IsNotNull()) {
                rightLinks.Select(x => new WorkLink(WorkLinkType.ParentToChild, parent, x.SlaveWork, null, Guid.NewGuid()))
                    .Iter(x => x.AddToWorks());
            }
            rightLinks.Iter(x => x.RemoveFromWorks());
        }
    }
}
