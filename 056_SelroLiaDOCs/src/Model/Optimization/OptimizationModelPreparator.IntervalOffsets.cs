/*
 * Derives, for a target hard start-to-start group, a range of start offsets for works of other
 * groups, measured against the target group's first work. Start-to-start links without delay that
 * cross hard groups are rewritten as links between the groups' first works. Each rewritten link
 * carries the difference of the two works' offsets inside their groups. Links that do not touch
 * the target's first work are chained with others until they do. The links left from and to the
 * target's first work then give the lower and upper bound of each work's interval. The hardOffsets
 * and firstWorks dictionaries must hold every group that GetSsHardGroup returns for these links,
 * or the lookups throw.
 */
#region Предупреждения компиляции
#pragma warning disable 0219 // Предупреждение: "переменная определена, но не используется"
#pragma warning disable 0168 // Предупреждение: "переменная объявлена, но ни разу не использована"
#pragma warning disable 0162 // Предупреждение: "обнаружен недостижимый код"
#endregion
#region Using list
using System;
using System.Linq;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;
#endregion

namespace SelroLia.DOCs.Model.Optimization
{
	internal static partial class OptimizationModelPreparator
	{
		/// <summary>
		/// Returns null only when there are no cross-group start-to-start links and no delayed
		/// end-to-start links. An empty dictionary covers a single group, and delayed links with
		/// nothing to convert.
		/// </summary>
		private static Dictionary<Work, TimeSpanInterval> GetPossibleIntervalsOffsets(HardStartToStartWorkLinkGroupInfo[] notPlacedGroups, HardStartToStartWorkLinkGroupInfo targetGroup, SoftWorkLinkGroupInfo softWorkLinkGroup, Dictionary<HardStartToStartWorkLinkGroupInfo, Dictionary<Work, TimeSpan>> hardOffsets, Dictionary<HardStartToStartWorkLinkGroupInfo, Work> firstWorks)
		{
			HardStartToStartWorkLinkGroupInfo[] groups = notPlacedGroups.Concat(targetGroup).Distinct().ToArray();
			if (groups.Length == 1)
			{
				return new Dictionary<Work, TimeSpanInterval>();
			}
			var allWorks = groups.SelectMany(x => x.Works).ToHashSet();
			var allLinks = allWorks.SelectMany(x => ((Work.ILinkRequestFilter)x.Get().Flat()).Where(y => allWorks.Contains(y)).Links()).Distinct().ToArray();
			var startAlignLinks = allLinks.Where(x => x.Delay.IsNull() && x.LinkType == WorkLinkType.StartToStart).Distinct().ToArray();
			var delayedLinks = allLinks.Where(x => x.Delay.IsNotNull() && x.LinkType == WorkLinkType.EndToStart).ToArray();
			// Delayed end-to-start links with no start-to-start alignment give no offsets at all.
			if (startAlignLinks.Length == 0 && delayedLinks.Length != 0)
			{
				return new Dictionary<Work, TimeSpanInterval>();
			}
			var convertedLinks = new List<Tuple<WorkLink, TimeSpan>>();
			foreach (var workLink in startAlignLinks)
			{
				var masterHardGroup = softWorkLinkGroup.GetSsHardGroup(workLink.MasterWork);
				var slaveHardGroup = softWorkLinkGroup.GetSsHardGroup(workLink.SlaveWork);
				if (masterHardGroup != slaveHardGroup)
				{
					var masterFirstWork = firstWorks[masterHardGroup];
					var slaveFirstWork = firstWorks[slaveHardGroup];
					if (masterFirstWork == workLink.MasterWork && slaveFirstWork == workLink.SlaveWork)
					{
						convertedLinks.Add(new Tuple<WorkLink, TimeSpan>(workLink, TimeSpan.Zero));
					}
					else
					{
						var masterOffset = hardOffsets[masterHardGroup][workLink.MasterWork];
						var slaveOffset = hardOffsets[slaveHardGroup][workLink.SlaveWork];
						// Example: a master at offset 10 in its group and a slave at offset 3 give
						// a first-work link with offset 7.
						convertedLinks.Add(new Tuple<WorkLink, TimeSpan>(new WorkLink(workLink.LinkType, masterFirstWork, slaveFirstWork, null, workLink.Guid), masterOffset - slaveOffset));
					}
				}
			}

			if (convertedLinks.Count == 0)
			{
				if (delayedLinks.Length == 0)
				{
					return null;
				}
				else
				{
					return new Dictionary<Work, TimeSpanInterval>();
				}
			}
			// Links repeating a master/slave pair are reduced to the one with the largest offset.
			convertedLinks = convertedLinks.GroupBy(x => x.Item1.MasterWork.Guid.ToString() + x.Item1.SlaveWork.Guid.ToString()).Select(x => x.MaxItem(y => y.Item2)).ToList();
			// Links that avoid the target's first work cannot bound anything yet, so they are
			// queued for chaining.
			var firstLinks = convertedLinks.Where(x => !x.Item1.Contains(firstWorks[targetGroup])).ToList();
			firstLinks.Iter(x => convertedLinks.Remove(x));
			var alreadyPropagated = new HashSet<int>();

			while (firstLinks.Count > 0)
			{
				var first = firstLinks.First();
				firstLinks.Remove(first);
				// Recording this hash lets the filtering at the end of the iteration drop later
				// links with the same hash. That filtering is what lets the loop end when links
				// form cycles.
				alreadyPropagated.Add(first.Item1.GetHashCodeByActualLink());
				var byMasterWork = convertedLinks.Concat(firstLinks).GroupBy(x => x.Item1.MasterWork).ToDictionary(x => x.Key, x => x.ToArray());
				var toMasterWork = convertedLinks.Concat(firstLinks).GroupBy(x => x.Item1.SlaveWork).ToDictionary(x => x.Key, x => x.ToArray()).GetValueOrDefault(first.Item1.MasterWork);
				if (toMasterWork.IsNotNull())
				{
					foreach (var tmw in toMasterWork)
					{
						// Chaining a link A→M with offset 4 to the current link M→S with offset 7
						// gives A→S with offset 11. Self-links from cycles are skipped.
						var gen = Tuple.Create(new WorkLink(WorkLinkType.StartToStart, tmw.Item1.MasterWork, first.Item1.SlaveWork, null, Guid.NewGuid()), first.Item2 + tmw.Item2);
						if (gen.Item1.MasterWork == gen.Item1.SlaveWork)
						{
							continue;
						}
						// A chained link that starts at the target's first work is finished. Any
						// other goes back into the queue.
						if (gen.Item1.MasterWork == firstWorks[targetGroup])
						{
							convertedLinks.Add(gen);
						}
						else
						{
							firstLinks.Add(gen);
						}
					}
				}

				var toSlaveWork = byMasterWork.GetValueOrDefault(first.Item1.SlaveWork);
				if (toSlaveWork.IsNotNull())
				{
					foreach (var tsw in toSlaveWork)
					{
						// Forward direction: the current link M→S followed by S→B gives M→B with
						// the summed offset.
						var gen2 = Tuple.Create(new WorkLink(WorkLinkType.StartToStart, first.Item1.MasterWork, tsw.Item1.SlaveWork, null, Guid.NewGuid()), first.Item2 + tsw.Item2);
						if (gen2.Item1.MasterWork == gen2.Item1.SlaveWork)
						{
							continue;
						}
						if (gen2.Item1.SlaveWork == firstWorks[targetGroup])
						{
							convertedLinks.Add(gen2);
						}
						else
						{
							firstLinks.Add(gen2);
						}
					}
				}
				// After each step, both lists are again reduced to one link per pair with the
				// largest offset. This keeps the SingleOrDefault calls below to at most one match
				// per direction.
				convertedLinks = convertedLinks.GroupBy(x => x.Item1.MasterWork.Guid.ToString() + x.Item1.SlaveWork.Guid.ToString()).Select(x => x.MaxItem(y => y.Item2)).Where(x => !alreadyPropagated.Contains(x.Item1.GetHashCodeByActualLink())).ToList();
				firstLinks = firstLinks.GroupBy(x => x.Item1.MasterWork.Guid.ToString() + x.Item1.SlaveWork.Guid.ToString()).Select(x => x.MaxItem(y => y.Item2)).Where(x => !alreadyPropagated.Contains(x.Item1.GetHashCodeByActualLink())).ToList();
			}
			// Every remaining link joins the target's first work with exactly one other work, and
			// the links are grouped by that other work.
			var byFirstNotTargetWork = convertedLinks.GroupBy(x => x.Item1.Except(firstWorks[targetGroup]).First()).ToDictionary(x => x.Key, x => x.ToArray());
			var possibleOffsets = new Dictionary<Work, TimeSpanInterval>();
			foreach (var hghh in byFirstNotTargetWork)
			{
				var wfs = hghh.Value;
				// The lower bound is the offset of the link from the target's first work, or
				// negative infinity when that link is absent.
				var relationFromFirstPossible = wfs.SingleOrDefault(x => x.Item1.MasterWork == firstWorks[targetGroup])?.Item2 ?? TimeSpanInterval.NegativeInfinite;
				var toFirstLink = wfs.SingleOrDefault(x => x.Item1.SlaveWork == firstWorks[targetGroup]);
				// The upper bound is the negated offset of the link into the target's first work,
				// so an offset of 2 gives −2. Without that link the upper bound is positive
				// infinity.
				var relationToFirstPossible = toFirstLink == null ? TimeSpanInterval.PositiveInfinite : -toFirstLink.Item2;
				possibleOffsets.Add(hghh.Key, new TimeSpanInterval(relationFromFirstPossible, relationToFirstPossible, false, false));
			}
			return possibleOffsets;
		}
	}
}
