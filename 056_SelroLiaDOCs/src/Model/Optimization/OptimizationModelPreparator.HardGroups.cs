/*
 * Builds the nested group structure the optimizer works on from a list of works. Works tied by
 * hard links are first collected into groups. Each group is widened by its flexible-link extension
 * works and by whatever those works hard-link to. Groups that still share a work are merged, and
 * every work left over becomes a group of its own. Each resulting group then becomes a soft-link
 * group made of hard-link groups, and each hard-link group holds start-to-start sub-groups plus
 * its internal end-to-start links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Math;
using SelroLia.DOCs.Logging;
using SelroLia.DOCs.Model.Optimization.Math;
using SelroLia.DOCs.Model.Optimization.Model;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Model.Total.Calendars;
using SelroLia.DOCs.Model.Optimization.Plan;
using SelroLia.DOCs.Model.Optimization.Plan.Limits;
using SelroLia.DOCs.Model.Optimization.Plan.Limits.Items;
using SelroLia.DOCs.Model.Optimization.Plan.Limits.Settings;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.Model.Optimization
{
	using Helpers;

	internal static partial class OptimizationModelPreparator
	{
		#region private static List<SoftWorkLinkGroupInfo> GetHardLinkedGroupOfWork(IList<Work> works)
		private static List<SoftWorkLinkGroupInfo> GetHardLinkedGroupOfWork(IList<Work> works)
		{
			var res = new List<WorkGroup>();
			foreach (var hardGroup in SplitHardLinkedGroupOfWork(works))
			{
				var g = new List<Work[]> { hardGroup };
				var inter = new HashSet<Work>();

				// Each pass adds the extension works of the current groups to inter, then
				// re-splits the not yet collected works they hard-link to into the groups for the
				// next pass; the loop ends once a pass finds no new hard-linked works.
				while (true)
				{
					inter.AddRange(g.SelectMany(x => x));
					var extWorks = g
						.Select(GetFlexLinkGroupExtensionWorks)
						.ToArray()
						.SelectMany(x => x)
						.Except(inter)
						.ToArray();
					inter.AddRange(extWorks);
					var withDuplications = extWorks
						.SelectMany(x => x.Get().Links().Hard())
						.SelectMany(x => x)
						.Distinct().Except(inter).ToArray();
					if (withDuplications.Length == 0) break;
					g = SplitHardLinkedGroupOfWork(withDuplications);
				}

				res.Add(new WorkGroup(inter));
			}

			res = res.Distinct().ToList();

			// Pairs each work with every group that contains it and keeps, for each work found in
			// two or more groups, the array of those groups; for example, a work in groups A and B
			// yields [A, B].
			var groupsWithCommonWork = res
				.SelectMany(x => x.Select(w => Tuple.Create(w, x)))
				.GroupBy(x => x.Item1)
				.Select(x => x.ToArray())
				.Where(x => x.Length > 1)
				.Select(x => x.Select(y => y.Item2).ToArray())
				.ToList();

			// Overlapping groups leave res here and return only as merged groups below.
			groupsWithCommonWork.SelectMany(x => x)
				.Iter(x => res.Remove(x));

			var actionQueue = new List<WorkGroup[]>();
			// The first entry absorbs every other entry that shares a work with it and is requeued
			// at the end. It moves to actionQueue only when it absorbed nothing, so the chains A–B
			// and B–C finish as one set A, B, C.
			while (groupsWithCommonWork.Count > 0)
			{
				var currentGroup = groupsWithCommonWork[0];
				groupsWithCommonWork.RemoveAt(0);

				var itemWorks = currentGroup.SelectMany(x => x).Distinct().ToArray();
				var siblings = groupsWithCommonWork.Where(x => itemWorks.Any(w => x.Any(z => z.Contains(w))))
					.ToArray();

				siblings.Iter(x => groupsWithCommonWork.Remove(x));

				var newCurrentGroup = siblings.SelectMany(x => x).Concat(currentGroup).Distinct().ToArray();
				if (siblings.Length == 0)
				{
					actionQueue.Add(newCurrentGroup);
				}
				else
				{
					groupsWithCommonWork.Add(newCurrentGroup);
				}
			}

			var clearedGroupsOfWork = actionQueue.Select(x => new WorkGroup(x.SelectMany(w => w))).ToArray();
			res.AddRange(clearedGroupsOfWork);

			// Works reached by no hard-linked group get a single-work group, so every input work
			// ends up in some group of the result.
			var noProcessedWorks = works.Except(res.SelectMany(x => x)).ToArray();
			res.AddRange(noProcessedWorks.Select(x => new WorkGroup(new[] { x })));

			return res.Select(MakeGroupHierarhy).ToList();
		}
		#endregion

		#region static private SoftWorkLinkGroupInfo MakeGroupHierarhy(WorkGroup works)
		static private SoftWorkLinkGroupInfo MakeGroupHierarhy(WorkGroup works)
		{
			var workHs = works.ToHashSet();

			var hardLinkedGroups = SplitHardLinkedGroupOfWork(workHs).Select(MakeHardGroupHierarhy).ToList();
			// Works outside every hard-linked group are wrapped as single-work hard groups, so the
			// work-to-group map below covers each work of the set.
			var others = workHs.Except(hardLinkedGroups.SelectMany(x => x)).ToList();
			var otherGroups = others.Select(MakeHardGroupHierarhy).ToList();
			hardLinkedGroups.AddRange(otherGroups);

			var workToHardGroupMap = hardLinkedGroups.ToChildToParentMap(x => x);

			var roots = workHs.GetRoots(x => x, x => x.Get().Child().Flat().LinkedWorks());

			// Keeps the first root work found in each hard group that contains a root, giving at
			// most one root per hard group.
			var rootsHardGroups = roots.GroupBy(x => workToHardGroupMap[x]).Select(x => x.First()).ToHashSet();

			// Collects works that sit on the parent side of links from this set but are not
			// members of it.
			var primaryToSecondaryWorks = workHs
				.SelectMany(x => x.Get().Parent().Flat().LinkedWorks())
				.Except(workHs)
				.ToList();

			return new SoftWorkLinkGroupInfo(
				source: workHs,
				hardWorkLinkGroups: hardLinkedGroups.AsReadOnly(),
				workToHardGroupMap: workToHardGroupMap,
				primaryWorkLinkedWorks: others.AsReadOnly(),
				rootHardGroups: rootsHardGroups,
				currentIterationPrimaryWorks: primaryToSecondaryWorks.AsReadOnly(),
				nodeId: Guid.NewGuid(),
				parent: null);
		}
		#endregion

		#region private static HardWorkLinkGroupInfo MakeHardGroupHierarhy(Work work)

		/// <summary>
		/// Wraps one work as a hard group with a single start-to-start group that holds only that
		/// work at zero offset, with no resources and no links.
		/// </summary>
		private static HardWorkLinkGroupInfo MakeHardGroupHierarhy(Work work)
		{
			var src = new HashSet<Work> { work };
			var ssGroups = new List<HardStartToStartWorkLinkGroupInfo>
			{
				new HardStartToStartWorkLinkGroupInfo(
					source: src.ToList().AsReadOnly(),
					resources: new List<Resource>().AsReadOnly(),
					nodeId: Guid.NewGuid(),
					workModelToMapping: src.ToDictionary(x => x, x => TimeSpan.Zero),
					originalWork: work)
			}.AsReadOnly();

			return new HardWorkLinkGroupInfo(
				source: src,
				hardStartToStartHardWorkLinkGroups: ssGroups,
				hardWorkLinks: new List<WorkLink>().AsReadOnly(),
				nodeId: Guid.NewGuid());
		}
		#endregion

		#region private static HardWorkLinkGroupInfo MakeHardGroupHierarhy(Work[] works)

		private static HardWorkLinkGroupInfo MakeHardGroupHierarhy(Work[] works)
		{
			// The works are split into start-to-start sub-groups, and each sub-group is turned
			// into its own node.
			var ssGroups = SplitHardGroupByEsLink(works).Select(MakeSsGroupHierarhy).ToList().AsReadOnly();

			// Get all Works

			var allWorks = works.ToHashSet();

			// Get all links

			var links = allWorks
				.SelectMany(x => x.Get().Flat().Hard().Links())
				.Distinct()
				.Where(x => x.All(allWorks.Contains))
				.Where(x => x.LinkType == WorkLinkType.EndToStart)
				.ToList()
				.AsReadOnly();

			// Only end-to-start links whose every work lies inside this group are kept, so links
			// that leave the group are dropped.
			return new HardWorkLinkGroupInfo(
				source: allWorks,
				hardStartToStartHardWorkLinkGroups: ssGroups,
				hardWorkLinks: links,
				nodeId: Guid.NewGuid());
		}
		#endregion
	}
}
