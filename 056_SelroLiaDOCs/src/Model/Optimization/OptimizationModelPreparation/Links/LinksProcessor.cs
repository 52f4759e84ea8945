/*
 * Rewrites project work links into simpler forms for the optimization model by inserting buffer
 * works and replacement links. Each internal pass walks totalInfo.WorkLinks and runs a lazy
 * iterator per link. The iterator adds new works and links to the works and removes the original
 * link; the pass then copies any added works into allWorks, reports counts to the statistics
 * calculator and finally calls totalInfo.Refresh. The iterators act only while being enumerated,
 * so callers force them with ToArray. GetLinkType, IsSourceStart and IsTargetStart translate
 * between link types and the side of each work, start or end, that a link attaches to.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Statistic;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.Links
{
    internal static class LinksProcessor
    {
        /// <summary>
        /// Handles every link except ParentToChild. Each yielded tuple holds exactly one non-null
        /// item, so the two counts passed to AddRangeReplacement are the added works and the added
        /// links.
        /// </summary>
        internal static void ReplaceLinksDelayRange(TotalInfo totalInfo, List<Work> allWorks, PreparationStatisticCalculator statCalc)
        {
            var linksToReplace = totalInfo.WorkLinks.Where(x => x.LinkType != WorkLinkType.ParentToChild);
            foreach (var link in linksToReplace)
            {
                // ToArray runs the iterator to its end; stopping early would leave the original
                // link in place, because RemoveFromWorks is the iterator's last step.
                var allResults = CreateDelayRangeLinks(link).ToArray();
                var addedWorks = allResults.Select(x => x.AddedWork).SkipNulls().ToArray();
                allWorks.AddRange(addedWorks);
                if (allResults.Length != 0)
                    statCalc.AddRangeReplacement(addedWorks.Length, allResults.Length - addedWorks.Length);
            }

            totalInfo.Refresh();
        }
        /// <summary>
        /// Yields nothing and keeps the link when both bounds are null. When both bounds are
        /// unbounded but not both null, nothing is yielded, yet the original link is still removed
        /// at the end.
        /// </summary>
        private static IEnumerable<(Work AddedWork, WorkLink AddedLink)> CreateDelayRangeLinks(WorkLink link)
        {
            var minDelay = link.MinDelay;
            var maxDelay = link.MaxDelay;
            var slaveWork = link.SlaveWork;
            var parentWork = link.MasterWork;
            if (minDelay == null && maxDelay == null)
                yield break;
            var linkType = link.LinkType;
            var project = parentWork.Project;

            // Null and either TimeSpan extreme all count as an unbounded side.
            var isMinInfinite = minDelay == null || minDelay == TimeSpan.MinValue || minDelay == TimeSpan.MaxValue;
            var isMaxInfinite = maxDelay == null || maxDelay == TimeSpan.MinValue || maxDelay == TimeSpan.MaxValue;

            // A finite minimum with no maximum and no minimum calendar leaves the original link
            // untouched.
            if (!isMinInfinite && isMaxInfinite && link.MinDelayCalendar == null)
                yield break;

            // Equal bounds on the same calendar form a fixed delay, built as one hard chain.
            // Otherwise each finite bound gets its own chain, named with the suffix End for the
            // minimum and Start for the maximum.
            if (!isMinInfinite && !isMaxInfinite &&
                minDelay == maxDelay &&
                link.MinDelayCalendar == link.MaxDelayCalendar)
            {
                foreach (var result in CreateDelayLinks(minDelay.Value, "Delay", false, string.Empty, link.MinDelayCalendar, true))
                    yield return result;
            }
            else
            {
                if (!isMinInfinite)
                {
                    foreach (var result in CreateDelayLinks(minDelay.Value, "MinDelay", false, "End", link.MinDelayCalendar, false))
                        yield return result;
                }
                if (!isMaxInfinite)
                {
                    foreach (var result in CreateDelayLinks(maxDelay.Value, "MaxDelay", true, "Start", link.MaxDelayCalendar, false))
                        yield return result;
                }
            }
            // Runs only after every earlier yield has been consumed.
            link.RemoveFromWorks();

            // With no calendar, the delay stays on the link and the buffer has zero length; with a
            // calendar, the delay becomes the buffer's duration and the link delay is zero. For
            // example, an EndToStart link of 2h with a calendar gives parent end to buffer start
            // at 0, a 2h buffer, then a link from the buffer to the target.
            IEnumerable<(Work AddedWork, WorkLink AddedLink)> CreateDelayLinks(TimeSpan delay, string workPrefix, bool isMax, string workSuffix, Calendar delayCalendar, bool isHard)
            {
                var withoutCalendar = delayCalendar == null;
                // A fixed delay without a calendar needs no buffer, only a single link of the
                // original type that carries the delay.
                if (isHard && withoutCalendar)
                {
                    var hardLink = new WorkLink(linkType, parentWork, slaveWork, delay, Guid.NewGuid());
                    hardLink.AddToWorks();
                    yield return (null, hardLink);
                    yield break;
                }

                var workDelay = withoutCalendar ? TimeSpan.Zero : delay;
                var linkDelay = withoutCalendar ? delay : TimeSpan.Zero;
                var bufferWork = CreateBufferWork(workDelay, Texts.BufferWorkName.FormatWith($"{workPrefix} {delay}"), delayCalendar);
                yield return (bufferWork, null);

                // The source side matches the original link's source. A non-negative work delay
                // attaches to the buffer's start and a negative one to its end, so with -2h the
                // buffer ends at the parent's point and begins 2h before it.
                var bufferLink = new WorkLink(
                    GetLinkType(IsSourceStart(linkType), workDelay >= TimeSpan.Zero),
                    parentWork,
                    bufferWork,
                    linkDelay,
                    Guid.NewGuid());
                bufferLink.AddToWorks();
                yield return (null, bufferLink);

                var isTargetStart = IsTargetStart(linkType);
                var softTarget = slaveWork;
                // A minimum chain's target link attaches to a start and a maximum chain's to an
                // end. When the original target side differs, a zero-length work bridges the gap
                // through an EndToStart link: it comes after the slave for a minimum and before it
                // for a maximum.
                if (!isHard)
                {
                    if (isMax ? isTargetStart : !isTargetStart)
                    {
                        softTarget = new Work(TimeSpan.Zero, Texts.BufferWorkName.FormatWith($"{workPrefix} {delay} {workSuffix}"), 1, Guid.NewGuid());
                        project.AddWork(softTarget);
                        yield return (softTarget, null);
                        var softMasterWork = isMax ? softTarget : slaveWork;
                        var softSlaveWork = isMax ? slaveWork : softTarget;
                        var softLink = new WorkLink(
                            WorkLinkType.EndToStart,
                            softMasterWork,
                            softSlaveWork,
                            TimeSpan.Zero,
                            Guid.NewGuid());
                        softLink.AddToWorks();
                        yield return (null, softLink);
                    }
                }

                // The source is the buffer's start when the work delay is negative, otherwise its
                // end. A hard chain keeps the original target side with zero delay; a min or max
                // chain uses the side chosen above with a null delay.
                var targetLink = new WorkLink(
                    GetLinkType(workDelay < TimeSpan.Zero, isHard ? isTargetStart : !isMax),
                    bufferWork,
                    softTarget,
                    isHard ? TimeSpan.Zero : (TimeSpan?)null,
                    Guid.NewGuid());
                targetLink.AddToWorks();
                yield return (null, targetLink);
            }
            // The duration is the absolute delay, so a negative delay still gives a
            // positive-length buffer, and its start is seeded from the parent's start. A dedicated
            // resource carrying the given calendar, which may be null, is attached with usage 1.
            Work CreateBufferWork(TimeSpan valueOfLastBuffer, string name, Calendar lastBufferCalendar)
            {
                var delay = valueOfLastBuffer < TimeSpan.Zero ? -valueOfLastBuffer : valueOfLastBuffer;
                var bufferWork = new Work(delay, name, 0, Guid.NewGuid()) { StartTime = parentWork.StartTime };
                project.AddWork(bufferWork);

                var resource = new Resource($"Resource for {name}", 1, 1, Guid.NewGuid(), lastBufferCalendar);

                var resourceUsage = new ResourceUsage(bufferWork, resource, 1m, Guid.NewGuid(), false);
                bufferWork.ResourceUsages.Add(resourceUsage);

                return bufferWork;
            }
        }
        /// <summary>
        /// Offers every link to TryReplaceSoftEsLink and counts works and links the same way as
        /// ReplaceLinksDelayRange.
        /// </summary>
        internal static void ReplaceSoftEsLinks(TotalInfo totalInfo, List<Work> allWorks, PreparationStatisticCalculator statCalc)
        {
            foreach (WorkLink link in totalInfo.WorkLinks)
            {
                var allResults = TryReplaceSoftEsLink(link).ToArray();
                
                var addedWorks = allResults.Select(x => x.AddedWork).SkipNulls().ToArray();
                allWorks.AddRange(addedWorks);
                if (allResults.Length != 0)
                    statCalc.AddSoftEsLinkReplacement(addedWorks.Length, allResults.Length - addedWorks.Length);
            }

            totalInfo.Refresh();
        }

        /// <summary>
        /// Only EndToStart links with a null minimum delay qualify. The query from the master
        /// through Get, Child, Flat and Hard is filtered to EndToStart links with zero minimum
        /// delay, and its first linked work is reused as the bridge. Otherwise a zero-length bridge
        /// starting at the master's end is created. The slave is then tied to the bridge by a
        /// StartToStart link with a null delay, and the original link is removed.
        /// </summary>
        private static IEnumerable<(Work AddedWork, WorkLink AddedLink)> TryReplaceSoftEsLink(WorkLink link)
        {
            if (link.LinkType != WorkLinkType.EndToStart) yield break;
            if (link.MinDelay != null) yield break;

            var parent = link.MasterWork;
            var work = parent
                .Get()
                .Child()
                .Flat()
                .Hard()
                .Where(x => x.LinkType == WorkLinkType.EndToStart && x.MinDelay == TimeSpan.Zero)
                .LinkedWorks()
                .FirstOrDefault();
            
            // A reused work gets neither a new work entry nor a master-to-bridge link; only the
            // StartToStart link below is added.
            var useExisting = work != null;
            if (!useExisting)
            {
                // 1. создаем заготовку, которая должна быть после наших работ
                work = new Work(TimeSpan.Zero, Texts.BufferWorkName.FormatWith($"Soft ES {link}"), 0, Guid.NewGuid());

                work.StartTime = link.MasterWork.EndTime;

                link.MasterWork.Project.AddWork(work);
                yield return (work, null);
            }

            // 2. создаем связь ES
            if (!useExisting)
            {
                var linkEs = new WorkLink(WorkLinkType.EndToStart, link.MasterWork, 
                    work, TimeSpan.Zero, 
                    Guid.NewGuid());
                linkEs.AddToWorks();
                yield return (null, linkEs);
            }

            // необходимо свзязать заготовку с работой через SS
            var linkSs = new WorkLink(WorkLinkType.StartToStart, work, link.SlaveWork, null, Guid.NewGuid());
            linkSs.AddToWorks();            
            yield return (null, linkSs);

            link.RemoveFromWorks();
        }


        /// <summary>
        /// The EndToEnd pass is forced to completion by ToArray before Refresh and the StartToEnd
        /// pass run; Refresh runs again after the second pass.
        /// </summary>
        internal static void ReplaceLinksToEnd(TotalInfo totalInfo, List<Work> allWorks, PreparationStatisticCalculator statCalc)
        {
            var addedBuffers = totalInfo.WorkLinks.SelectMany(x => TryReplaceEndToEndLink(x, statCalc)).ToArray();
            allWorks.AddRange(addedBuffers);

            totalInfo.Refresh();

            totalInfo.WorkLinks.ForEach(x => TryReplaceStartToEndLink(x, statCalc));
            
            totalInfo.Refresh();
        }

        /// <summary>
        /// An EE link from master to slave with 3h becomes ES master to buffer with 3h plus EE
        /// buffer to slave with 0h. A null delay gives ES with 0h and EE with null. The new links
        /// and the counter increment run only after the buffer is yielded, so the consumer must
        /// keep enumerating.
        /// </summary>
        private static IEnumerable<Work> TryReplaceEndToEndLink(WorkLink link, PreparationStatisticCalculator statCalc)
        {
            if (link.LinkType != WorkLinkType.EndToEnd) yield break;

            var work = new Work(TimeSpan.Zero, Texts.BufferWorkName.FormatWith($"EE {link}"), 0, Guid.NewGuid());
            
            // The zero-length buffer starts where the master ends, matching the end-to-start link
            // with the master's delay.
            work.StartTime = link.MasterWork.EndTime;

            link.MasterWork.Project.AddWork(work);
            yield return work;

            // новые связи
            // 1. от старого мастера в новую
            new WorkLink(WorkLinkType.EndToStart, link.MasterWork, work, link.MinDelay ?? TimeSpan.Zero, Guid.NewGuid()).AddToWorks();
            // 2. от новой работы к старому слейву
            new WorkLink(WorkLinkType.EndToEnd, 
                work, 
                link.SlaveWork, 
                link.MinDelay != null ? TimeSpan.Zero : (TimeSpan?)null,
                Guid.NewGuid()).AddToWorks();
            link.RemoveFromWorks();

            statCalc.EndToEndLinkReplacedCount++;
        }

        /// <summary>
        /// Reverses the direction and negates the delay, keeping the original Guid: SE from A to B
        /// with 2h becomes ES from B to A with -2h. TimeSpan.MinValue maps to null because negating
        /// it overflows, and a null delay stays null.
        /// </summary>
        private static void TryReplaceStartToEndLink(WorkLink link, PreparationStatisticCalculator statCalc)
        {
            if (link.LinkType != WorkLinkType.StartToEnd) return;

            // поменяли местами (мастер и слэйв), изменили знак задержки
            var newLink = new WorkLink(WorkLinkType.EndToStart, link.SlaveWork, link.MasterWork,
                link.MinDelay == TimeSpan.MinValue
                    ? (TimeSpan?)null
                    : -link.MinDelay,
                link.Guid);

            // The old link is removed before the new link, which shares its Guid, is added.
            link.RemoveFromWorks();
            newLink.AddToWorks();

            statCalc.StartToEndLinkReplacedCount++;
        }

        /// <summary>
        /// Inverse of IsSourceStart and IsTargetStart: it picks the type from which side of the
        /// source and target works the link attaches to.
        /// </summary>
        internal static WorkLinkType GetLinkType(bool isSourceStart, bool isTargetStart)
        {
            if (isSourceStart && isTargetStart) return WorkLinkType.StartToStart;
            if (isSourceStart && !isTargetStart) return WorkLinkType.StartToEnd;
            if (!isSourceStart && isTargetStart) return WorkLinkType.EndToStart;
            return WorkLinkType.EndToEnd;
        }

        /// <summary>
        /// Any type other than the four start and end combinations, ParentToChild among them,
        /// throws.
        /// </summary>
        internal static bool IsTargetStart(WorkLinkType type) => type switch
            {
            WorkLinkType.StartToStart or WorkLinkType.EndToStart => true,
            WorkLinkType.StartToEnd or WorkLinkType.EndToEnd => false,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            }
            ;

        /// <summary>
        /// As in IsTargetStart, any type other than the four combinations throws, so ParentToChild
        /// links must be filtered out before this is called.
        /// </summary>
        internal static bool IsSourceStart(WorkLinkType type) => type switch
            {
            WorkLinkType.StartToStart or WorkLinkType.StartToEnd => true,
            WorkLinkType.EndToStart or WorkLinkType.EndToEnd => false,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
    }
}
