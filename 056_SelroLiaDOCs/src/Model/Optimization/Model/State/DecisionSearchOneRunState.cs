/*
 * Holds the mutable state of one decision-search run and can rewind it to how it was at
 * construction. The constructor keeps the caller's passive, active and placed work sets as they
 * are and changes them in place. It feeds each pre-placed work through the group tracking and
 * books their resource usages onto per-resource interval sets. It then snapshots the groups, work
 * sets, intervals and every work's start time. Reset clears the live collections and refills them
 * from those snapshots, while UpdateGroupsInPlacing is called as each further work is placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Model.State
{
	internal class DecisionSearchOneRunState
	{
		/// <summary>
		/// Both stacks are cleared by Reset and not refilled, so each run starts with them empty.
		/// </summary>
		public readonly Stack<int> NodeStack = new Stack<int>();
		public readonly Stack<Work> WorkStack = new Stack<Work>();

		private readonly HashSet<Work> _passiveWorks;
		/// <summary>
		/// The public work sets are the caller's own instances, while the private copies hold their
		/// contents at construction for Reset.
		/// </summary>
		public readonly HashSet<Work> PassiveWorks;

		private readonly HashSet<Work> _activeWorks;
		public readonly HashSet<Work> ActiveWorks;

		private readonly HashSet<Work> _placedWorks;
		public readonly HashSet<Work> PlacedWorks;

		public readonly Dictionary<Work, HashSet<Work>> FoldersInPlacing = new Dictionary<Work, HashSet<Work>>();
		public readonly HashSet<Work> PlacedFolders = new HashSet<Work>();

		/// <summary>
		/// Maps each hard group that is partly placed to its works still waiting, with the start
		/// times computed when the group was first met; an emptied group moves to PlacedHardGroups.
		/// </summary>
		public readonly Dictionary<HardWorkLinkGroupInfo, Dictionary<Work, DateTime>> HardGroupsInPlacing = new Dictionary<HardWorkLinkGroupInfo, Dictionary<Work, DateTime>>();
		public readonly Dictionary<HardStartToStartWorkLinkGroupInfo, HashSet<Work>> SsHardGroupsInPlacing = new Dictionary<HardStartToStartWorkLinkGroupInfo, HashSet<Work>>();
		public readonly HashSet<HardWorkLinkGroupInfo> PlacedHardGroups = new HashSet<HardWorkLinkGroupInfo>();
		public readonly HashSet<HardStartToStartWorkLinkGroupInfo> PlacedSsHardGroups = new HashSet<HardStartToStartWorkLinkGroupInfo>();

		private readonly HashSet<HardWorkLinkGroupInfo> _startPlacedHardGroups;
		private readonly HashSet<HardStartToStartWorkLinkGroupInfo> _startPlacedSsHardGroups;

		private readonly Dictionary<HardWorkLinkGroupInfo, Dictionary<Work, DateTime>> _startHardGroupsInPlacing;
		private readonly Dictionary<HardStartToStartWorkLinkGroupInfo, HashSet<Work>> _startSsHardGroupsInPlacing;

		public readonly Dictionary<SoftWorkLinkGroupInfo, HashSet<Work>> SoftGroupsInPlacing = new Dictionary<SoftWorkLinkGroupInfo, HashSet<Work>>();
		public readonly HashSet<SoftWorkLinkGroupInfo> PlacedSoftGroups = new HashSet<SoftWorkLinkGroupInfo>();

		private readonly HashSet<SoftWorkLinkGroupInfo> _startPlacedSoftGroups;

		private readonly Dictionary<SoftWorkLinkGroupInfo, HashSet<Work>> _startSoftGroupsInPlacing;

		public readonly Dictionary<Resource, ResourceUsageIntervalSet> ResourcesUsageIntervals;
		private readonly Dictionary<Resource, ResourceUsageIntervalSet> _resourcesUsageIntervals;

		/// <summary>
		/// Start times of all works in TotalInfo.AllWorks, captured before any run changes them.
		/// </summary>
		private readonly Dictionary<Work, DateTime> _worksStarts;
		public readonly TotalInfo TotalInfo;

		public DecisionSearchOneRunState(
			HashSet<Work> passiveWorks,
			HashSet<Work> activeWorks,
			HashSet<Work> placedWorks,
			TotalInfo totalInfo,
			Dictionary<Work, HierarchyWorkLinkGroupInfo> workLinkGroups)
		{
			PassiveWorks = passiveWorks;
			ActiveWorks = activeWorks;
			PlacedWorks = placedWorks;
			TotalInfo = totalInfo;

			// This runs before the snapshots below, so the start state already counts groups that
			// the pre-placed works have partly or fully completed.
			placedWorks.ForEach(x => UpdateGroupsInPlacing(x, workLinkGroups));

			_startPlacedHardGroups = PlacedHardGroups.ToHashSet();
			_startPlacedSoftGroups = PlacedSoftGroups.ToHashSet();
			_startPlacedSsHardGroups = PlacedSsHardGroups.ToHashSet();

			// The inner dictionaries are copied, so later removals during a run leave the snapshot
			// unchanged.
			_startHardGroupsInPlacing = HardGroupsInPlacing.ToDictionary(
				x => x.Key,
				x => x.Value.ToDictionary(
					y => y.Key,
					y => y.Value));
			_startSoftGroupsInPlacing = SoftGroupsInPlacing.ToDictionary(x => x.Key, x => x.Value.ToHashSet());
			_startSsHardGroupsInPlacing = SsHardGroupsInPlacing.ToDictionary(x => x.Key, x => x.Value.ToHashSet());

			ResourcesUsageIntervals = totalInfo.Resources
				.ToDictionary(
					x => x,
					x => new ResourceUsageIntervalSet(x));

			_passiveWorks = passiveWorks.ToHashSet();
			_activeWorks = activeWorks.ToHashSet();
			_placedWorks = placedWorks.ToHashSet();

			_worksStarts = totalInfo.AllWorks.ToDictionary(
				x => x,
				x => x.StartTime);

			// Every resource starts from one interval covering all time with usage 0, and
			// pre-placed usages are added on top of it.
			var defaultInterval = new ResourceUsageInterval(DateTimeInterval.Infinite, 0, true);

			ResourcesUsageIntervals.Values.ForEach(x => x.Clear());
			ResourcesUsageIntervals.Values.ForEach(x => x.Add(defaultInterval));

			PlacedWorks
				.SelectMany(x => x.ResourceUsages)
				.ForEach(x => ResourcesUsageIntervals[x.Resource]
					.AddRange(ResourceUsageInterval.CreateFromResourceUsage(x).ToArray()));

			// The clones are taken after the pre-placed usages are added, so Reset restores that
			// load rather than an empty timeline.
			_resourcesUsageIntervals = ResourcesUsageIntervals.ToDictionary(x => x.Key, x => x.Value.Clone());
		}

		public void Reset()
		{
			ActiveWorks.Clear();
			PassiveWorks.Clear();
			PlacedWorks.Clear();
			NodeStack.Clear();
			WorkStack.Clear();
			FoldersInPlacing.Clear();
			PlacedFolders.Clear();
			HardGroupsInPlacing.Clear();
			SsHardGroupsInPlacing.Clear();
			PlacedHardGroups.Clear();
			PlacedSsHardGroups.Clear();
			SoftGroupsInPlacing.Clear();
			PlacedSoftGroups.Clear();

			_activeWorks.ForEach(x => ActiveWorks.Add(x));
			_passiveWorks.ForEach(x => PassiveWorks.Add(x));
			_placedWorks.ForEach(x => PlacedWorks.Add(x));

			_startPlacedHardGroups.ForEach(x => PlacedHardGroups.Add(x));
			_startPlacedSoftGroups.ForEach(x => PlacedSoftGroups.Add(x));
			_startPlacedSsHardGroups.ForEach(x => PlacedSsHardGroups.Add(x));
			// Fresh copies are made on every reset, so one run's removals never reach the snapshot
			// used by the next.
			_startHardGroupsInPlacing.ForEach(
				x => HardGroupsInPlacing.Add(
					x.Key,
					x.Value.ToDictionary(y => y.Key, y => y.Value)));
			_startSoftGroupsInPlacing.ForEach(x => SoftGroupsInPlacing.Add(x.Key, x.Value.ToHashSet()));
			_startSsHardGroupsInPlacing.ForEach(x => SsHardGroupsInPlacing.Add(x.Key, x.Value.ToHashSet()));

			// Each existing set object is refilled from its snapshot through SetFrom, rather than
			// replaced in the dictionary.
			ResourcesUsageIntervals.ForEach(x => x.Value.SetFrom(_resourcesUsageIntervals[x.Key]));

			// Placed works keep their current start times, and only active and passive works get
			// their captured start back.
			foreach (var work in _activeWorks.Concat(_passiveWorks))
			{
				work.StartTime = _worksStarts[work];
			}
		}

		public void UpdateGroupsInPlacing(Work currentWork, Dictionary<Work, HierarchyWorkLinkGroupInfo> workLinkGroups)
		{
			// The work is walked down three nested levels (soft group, then hard group, then
			// start-to-start group), and each level follows the same pattern. For a soft group of
			// A, B and C, placing A creates {A,B,C} and removes A, leaving {B,C}. Once C is
			// removed the set is empty, so the group leaves the in-placing map and joins
			// PlacedSoftGroups.
			var softGroup = workLinkGroups[currentWork].GetGroup(currentWork);

			var softGroupWorks = SoftGroupsInPlacing.GetDictValueOrDefault(softGroup);

			if (softGroupWorks == null)
			{
				softGroupWorks = softGroup.ToHashSet();
				SoftGroupsInPlacing.Add(softGroup, softGroupWorks);
			}

			softGroupWorks.Remove(currentWork);

			if (softGroupWorks.Count == 0)
			{
				SoftGroupsInPlacing.Remove(softGroup);
				PlacedSoftGroups.Add(softGroup);
			}

			var hardGroup = softGroup.GetGroup(currentWork);

			var hardGroupWorks = HardGroupsInPlacing.GetDictValueOrDefault(hardGroup);

			if (hardGroupWorks == null)
			{
				// Unlike the other two levels, the entry is built by the helper from the work just
				// placed, giving each remaining work a start time rather than plain membership.
				hardGroupWorks = GroupsPositionCalculationHelper.CalcHardGroupWorksPositionsByPlacedWorks(hardGroup, currentWork);
				HardGroupsInPlacing.Add(hardGroup, hardGroupWorks);
			}

			hardGroupWorks.Remove(currentWork);

			if (hardGroupWorks.Count == 0)
			{
				HardGroupsInPlacing.Remove(hardGroup);
				PlacedHardGroups.Add(hardGroup);
			}

			var ssHardGroup = hardGroup.GetGroup(currentWork);

			var ssHardGroupWorks = SsHardGroupsInPlacing.GetDictValueOrDefault(ssHardGroup);

			if (ssHardGroupWorks == null)
			{
				// The start-to-start level tracks membership only, seeded from the group's Works.
				ssHardGroupWorks = ssHardGroup.Works.ToHashSet();
				SsHardGroupsInPlacing.Add(ssHardGroup, ssHardGroupWorks);
			}

			ssHardGroupWorks.Remove(currentWork);

			if (ssHardGroupWorks.Count == 0)
			{
				SsHardGroupsInPlacing.Remove(ssHardGroup);
				PlacedSsHardGroups.Add(ssHardGroup);
			}
		}
	}
}
