/*
 * Derives a start time for every work in a hard link group from one work that already has a start
 * time. Each start-to-start subgroup gets an anchor, which is a placed work's start minus that
 * work's offset in its subgroup. Subgroups without an anchor are then anchored one per pass. Each
 * pass follows an Es hard link that joins an anchored subgroup to one without an anchor, moving
 * forward from a master or backward from a slave.
 */
namespace SelroLia.DOCs.Model.Optimization.Model.State;

using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;

internal static class GroupsPositionCalculationHelper
{
	public static Dictionary<Work, DateTime> CalcHardGroupWorksPositionsByPlacedWorks(HardWorkLinkGroupInfo group, Work placedWork)
	{
		var subGroupsPositions = CalcHardSubGroupsPositionsByPlacedWorks(group, new HashSet<Work>() { placedWork });

		// Each work's time is its subgroup's anchor plus its offset. The helper returns only once
		// every subgroup has an anchor, or it throws, so this lookup is always filled.
		return group.ToDictionary(x => x, x => subGroupsPositions[group.GetGroup(x)] + group.GetGroup(x).GetOffset(x));
	}

	private static Dictionary<HardStartToStartWorkLinkGroupInfo, DateTime> CalcHardSubGroupsPositionsByPlacedWorks(
		HardWorkLinkGroupInfo group,
		HashSet<Work> placedWorks)
	{
		var res = new Dictionary<HardStartToStartWorkLinkGroupInfo, DateTime>();
		foreach (var work in placedWorks)
		{
			var workGroup = group.GetGroup(work);
			var workGroupStartPos = work.StartTime - workGroup.GetOffset(work);

			// Two placed works in the same subgroup must yield the same anchor. Conflicting
			// anchors throw instead of one overwriting the other.
			if (res.TryGetValue(workGroup, out var oldWorkGroupStartPos) && oldWorkGroupStartPos != workGroupStartPos)
			{
				throw new Exception();
			}

			res[workGroup] = workGroupStartPos;
		}

		// Each pass adds one subgroup to res, so the loop ends after at most as many passes as
		// there are subgroups.
		while (true)
		{
			var notPlacedWorkGroups = group.StartToStartWorkGroups.Where(x => !res.ContainsKey(x)).ToArray();

			if (!notPlacedWorkGroups.Any())
			{
				return res;
			}

			var worksFromPlacedGroups =
				group.StartToStartWorkGroups.Where(x => res.ContainsKey(x))
					.SelectMany(x => x.Works)
					.ToHashSet();

			var worksFromNotPlacedGroup =
				notPlacedWorkGroups.SelectMany(x => x.Works)
					.ToHashSet();

			var link =
				group.EsHardLinks.FirstOrDefault(
					x => x.Any(worksFromPlacedGroups.Contains) && x.Any(worksFromNotPlacedGroup.Contains));
			// No link joins the anchored part to the rest, so the remaining subgroups cannot be
			// positioned and the method throws.
			if (link == null)
			{
				throw new Exception();
			}

			var masterGroup = group.GetGroup(link.MasterWork);
			var slaveGroup = group.GetGroup(link.SlaveWork);

			if (worksFromPlacedGroups.Contains(link.MasterWork))
			{
				// Example: the master's subgroup is anchored at 08:00 and the master's offset is
				// 2h, so the master starts at 10:00. Its end, rounded toward the future, plus
				// MinDelay gives the slave's earliest start. Subtracting the slave's offset gives
				// the slave subgroup's anchor.
				var masterGroupPosition = res[masterGroup] + masterGroup.GetOffset(link.MasterWork);
				var workEndTime =
					link.MasterWork.GetEndTime(
						masterGroupPosition,
						mode: SelroLia.DOCs.Model.Optimization.Common.WorkTimeRoundMode.Future);
				var slaveMinStartTime = workEndTime + link.MinDelay;
				var slaveWorkPosition = slaveMinStartTime.Value - slaveGroup.GetOffset(link.SlaveWork);
				res.Add(slaveGroup, slaveWorkPosition);
			}
			else
			{
				// This is the reverse case: the slave's start minus MinDelay is taken as the
				// master's end. The master's start is then found with rounding toward the past, so
				// the master never ends later than the delay allows.
				var slaveGroupPosition = res[slaveGroup] + slaveGroup.GetOffset(link.SlaveWork);
				var workStartTime =
					link.MasterWork.GetStartTime(
						slaveGroupPosition - link.MinDelay.Value,
						mode: SelroLia.DOCs.Model.Optimization.Common.WorkTimeRoundMode.Past);
				DateTime masterWorkPosition = workStartTime.Value - masterGroup.GetOffset(link.MasterWork);
				res.Add(masterGroup, masterWorkPosition);
			}
		}
	}
}
