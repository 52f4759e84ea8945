/*
 * Computes each work's start-time offset from the earliest start in a hard-linked set. It
 * temporarily moves works to spread the set out from one root along its hard links, then checks
 * the layout against every link and against resource overlaps. It reads off the offsets and
 * restores the original start times before returning. It returns null when the links cannot all be
 * satisfied.
 */
namespace SelroLia.DOCs.Model.Optimization {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Common.Helpers;
    using SelroLia.DOCs.Model.Optimization.Model.State;
    using SelroLia.DOCs.Model.Optimization.Model.Total;
    
    
    internal static partial class OptimizationModelPreparator {
        
        private static Dictionary<Work, TimeSpan> GetWorkInHardLinkedSetOffsets(ReadOnlyCollection<Work> works) {
            if ((works.Count == 0)) {
                throw new Exception();
            }
            // A single work is its own set, so its offset is zero and no link or resource checks
            // run.
            if ((works.Count == 1)) {
                return works.ToDictionary(work => work, work => TimeSpan.Zero);
            }
            if (works.Any(work => IsUnsuitableForHardLinkedSet(work))) {
                throw new Exception();
            }
            // Start times are mutated while placing, so they are saved here and written back
            // before each return.
            Dictionary<Work, DateTime> initialStartTimes = works.ToDictionary(work => work, work => work.StartTime);
            // Placement is anchored on the first hierarchy root, which keeps its current start
            // time.
            Work root = HierarchyHelper.GetRoots(works, work => GetHierarchyId(work), work => GetHierarchyParents(work)).ToArray().First();
            HashSet<Work> placedWorks = new HashSet<Work>() {
                        root};
            while (true) {
                // Picks any unplaced work sharing a hard link with a placed work; null ends the
                // loop once nothing more is reachable.
                Work work = works.Except(placedWorks).FirstOrDefault(candidate => candidate.Get().Flat().Hard().Links().Any(hardLink => (placedWorks.Contains(hardLink.MasterWork) || placedWorks.Contains(hardLink.SlaveWork))));
                if (work.IsNull()) {
                    break;
                }
                WorkLink link = work.Get().Flat().Hard().Links().Where(hardLink => (placedWorks.Contains(hardLink.MasterWork) || placedWorks.Contains(hardLink.SlaveWork))).ToArray().First();
                TimeSpan delay = link.Delay.Value;
                Work linkedWork;
                // When the work is the link's master, the delay is negated: slave at 12:00 with a
                // 2h delay puts the master at 10:00.
                if ((link.MasterWork == work)) {
                    linkedWork = link.SlaveWork;
                    delay = TimeSpan.FromTicks(((-1L) 
                                * delay.Ticks));
                }
                else {
                    linkedWork = link.MasterWork;
                }
                DateTime startTime;
                if ((link.LinkType == WorkLinkType.FinishStart)) {
                    startTime = (linkedWork.StartTime + delay);
                }
                else {
                    throw new ArgumentOutOfRangeException();
                }
                if ((work.StartTime != startTime)) {
                    work.StartTime = startTime;
                }
                placedWorks.Add(work);
            }
            // Works never reached through hard links leave the set disconnected, which is
            // rejected.
            if ((placedWorks.Count != works.Count)) {
                throw new Exception();
            }
            // Placement followed only one link per work, so every internal link is rechecked; a
            // cycle with inconsistent delays fails here.
            foreach (WorkLink link in placedWorks.SelectMany(work => work.Get().Flat().Hard().Links()).Where(hardLink => (placedWorks.Contains(hardLink.MasterWork) && placedWorks.Contains(hardLink.SlaveWork))).Distinct().ToArray()) {
                DateTime masterStartTime;
                if ((link.LinkType == WorkLinkType.FinishStart)) {
                    masterStartTime = link.MasterWork.StartTime;
                }
                else {
                    throw new ArgumentOutOfRangeException();
                }
                DateTime expectedStartTime = (masterStartTime + link.Delay.Value);
                if ((link.SlaveWork.StartTime != expectedStartTime)) {
                    initialStartTimes.Iter(pair => pair.Key.StartTime = pair.Value);
                    return null;
                }
            }
            // Each resource gets one interval set collecting usages across all works in their
            // placed positions.
            Dictionary<Resource, ResourceUsageIntervalSet> resourcesUsageIntervals = works.SelectMany(work => GetResourceUsages(work)).Select(usage => usage.Resource).Distinct().ToDictionary(resource => resource, resource => CreateResourceUsageIntervalSet(resource));
            works.Iter(work => AddResourceUsageIntervals(work, resourcesUsageIntervals));
            if (resourcesUsageIntervals.Where(pair => HasIntersectingIntervals(pair.Value)).ToArray().Any()) {
                throw new Exception();
            }
            // Example: starts 10:00, 12:00 and 09:00 give offsets 1h, 3h and 0.
            Work first = placedWorks.MinItem(work => work.StartTime, null);
            Dictionary<Work, TimeSpan> offsets = placedWorks.ToDictionary(work => work, work => (work.StartTime - first.StartTime));
            initialStartTimes.Iter(pair => pair.Key.StartTime = pair.Value);
            return offsets;
        }
    }
}
