/*
 * Checks a scheduling model in two phases. ValidateOptimizationModelBeforePreparing walks the
 * projects, resources, works and links of a TotalInfo and adds a text message to a
 * ValidationResult for each problem it finds, so every problem is collected rather than stopping
 * at the first. GetParallelLinks and GetHardGroupsForLinkSlaves build the work sets used by its
 * link checks. After works are placed, ValidatePlacedWorks checks links first, then start
 * calendars, then optionally resource load, and throws an engine exception tagged with a fixed
 * Guid at the first violation.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Resources.ProjectManagement;

#nullable enable

namespace SelroLia.DOCs.Model.Optimization.Validation
{
	public static class DecisionSearchValidator
	{
		#region Before preparing

		/// <summary>
		/// Checks run in a fixed sequence and only append messages, so an empty result means no
		/// check matched.
		/// </summary>
		internal static ValidationResult ValidateOptimizationModelBeforePreparing(TotalInfo totalInfo)
		{
			var result = new ValidationResult();

			// Нет ресурсопотребителей у проектов

			var projectsWithoutWorks = totalInfo.Projects
				.Where(x => x.Works.All(y => y.ResourceUsages.Count == 0))
				.ToList();

			// All is true for an empty sequence, so a project with no works at all is reported
			// here as well.
			if (projectsWithoutWorks.Any())
			{
				result.Add(string.Format(
					Messages.ProjectsWithoutResources,
					projectsWithoutWorks.Select(x => x.Name).Join("\n")
				));
			}

			// Наличие проектов без приоритетов

			if (totalInfo.Projects.Count > 1)
			{
				// Runs only when there are at least two projects, so a single project with
				// priority 0 passes.
				var projectsWithoutPriority = totalInfo.Projects
					.Where(x => x.Priority == 0)
					.ToList();

				if (projectsWithoutPriority.Any())
				{
					result.Add(string.Format(
						Messages.ProjectsWithoutPriority,
						projectsWithoutPriority.Select(x => x.Name).Join("\n")
					));
				}
			}

			// Папки с жесткими связями

			var allHardLinks = totalInfo.WorkLinks
				.Where(x => x.LinkType == WorkLinkType.ParentToChild)
				.Select(x => x.MasterWork)
				.ToArray()
				.SelectMany(x => x.Get().Flat().Hard().Links())
				.ToArray();

			// allHardLinks holds the hard links reachable from the master works of ParentToChild
			// links. Each link enumerates its works, so a folder found in any of them gets one
			// message, deduplicated by Guid, listing every hard link that contains it.
			if (allHardLinks.Length > 0)
			{
				var problemWorks = allHardLinks
					.SelectMany(x => x)
					.Where(x => x.IsFolder)
					.Distinct(x => x.Guid)
					.ToArray();

				foreach (var problemFolder in problemWorks)
				{
					result.Add(string.Format(
						Messages.WorkHasHardLinksWorks,
						problemFolder.Name,
						problemFolder.Number,
						Environment.NewLine + allHardLinks
							.Where(x => x.Contains(problemFolder))
							.Select(x => x.ToString())
							.Join("\n")
					));
				}
			}

			// Превышение допустимого объема затрат ресурсов во времени

			foreach (var resourceUsage in totalInfo.ResourceUsages)
			{
				// The comparison is strict, so a usage exactly equal to MaxUsage passes.
				if (resourceUsage.Usage > resourceUsage.Resource.MaxUsage)
				{
					result.Add(string.Format(
						Messages.ExceedingMaximumResourceUsage,
						resourceUsage.Work.Name,
						resourceUsage.Work.Number,
						resourceUsage.Resource.Name
					));
				}
			}

			// Кольцевые связи Ресурсов

			var resourcesWithRing = new HashSet<Resource>();

			// Duplicate Childs and duplicate Parents are found separately by Guid and reported in
			// one message. A resource is marked as on a ring when it is a direct child of some
			// other resource reachable from it through Childs.
			foreach (var resource in totalInfo.Resources)
			{
				// Дубликаты
				var duplicates = resource.Childs.Duplicates(x => x.Guid)
					.Concat(resource.Parents.Duplicates(x => x.Guid))
					.ToArray();

				if (duplicates.Length > 0)
				{
					result.Add(string.Format(
						Messages.ResourceHasDuplicateLinks,
						resource.Name,
						duplicates.Select(x => x.Name.ToString()).Join("\", \""),
						resource.Name
					));
				}

				// Кольцевая связь

				if (resource.FlattenManyUnique(x => x.Childs, x => x.Guid)
					.Except(resource)
					.SelectMany(x => x.Childs)
					.ToHashSet()
					.Contains(resource))
				{
					resourcesWithRing.Add(resource);
				}
			}

			// Groups the ring resources into connected parts by growing from any remaining member
			// through Childs and Parents. For example, A→B→A and C→D→C with no link between them
			// give two messages.
			while (resourcesWithRing.Count > 0)
			{
				var current = resourcesWithRing.First();
				resourcesWithRing.Remove(current);
				var currentRing = new HashSet<Resource> { current };

				while (true)
				{
					// Members are removed from resourcesWithRing as they join, so found holds only
					// new members and the loop ends once a pass adds nothing.
					var found = currentRing
						.SelectMany(x => x.Childs.Concat(x.Parents))
						.Where(x => resourcesWithRing.Contains(x))
						.ToArray();

					if (found.Length == 0)
					{
						break;
					}

					currentRing.AddRange(found);
					resourcesWithRing.RemoveWhere(x => currentRing.Contains(x));
				}

				var ring = currentRing
					.Select(x => x.Name)
					.Join("\n");

				result.Add(string.Format(
					Messages.ResourceHasLinksRing,
					Environment.NewLine + ring
				));
			}

			// Кольцевые связи Работ

			var worksWithRing = new HashSet<Work>();

			foreach (var work in totalInfo.AllWorks)
			{
				// Uses the same ring test as for resources, but follows the works linked as
				// children.
				if (work.FlattenManyUnique(x => x.Get().Child().LinkedWorks(), x => x.Guid)
					.Except(work)
					.SelectMany(x => x.Get().Child().LinkedWorks())
					.ToHashSet()
					.Contains(work))
				{
					worksWithRing.Add(work);
				}

				// Одинаковые ресурсы на работах

				if (work.ResourceUsages.Duplicates(x => x.Resource.Guid).ToArray().Length != 0)
				{
					// Each group is one resource used more than once on this work. Every usage in
					// the group needs Info. At the first usage without it, a message is added and
					// collection stops, and the intervals gathered so far still go to the overlap
					// check.
					foreach (var groupResourceUsages in work.ResourceUsages
						.GroupBy(x => x.Resource)
						.Where(x => x.Count() > 1)
						.ToList())
					{
						var resInfos = new List<DateTimeInterval>();

						foreach (var groupResourceUsage in groupResourceUsages)
						{
							if (groupResourceUsage.Info is null)
							{
								result.Add(string.Format(
									Messages.WorkHasResourceWithSeveralResourceUsagesWithoutAdditionalInfo,
									work.Name,
									work.Number,
									groupResourceUsages.Key.Name
								));

								break;
							}

							resInfos.Add(groupResourceUsage.Info.LinkInterval);
						}

						var intersectsList = new List<DateTimeIntervalC>();

						// Only neighbouring intervals in list order are intersected, so three
						// usages give two comparisons, first with second and second with third.
						for (var i = 1; i < resInfos.Count; i++)
						{
							intersectsList.Add(resInfos[i].Intersection(resInfos[i - 1]));
						}

						// A null intersection means no overlap.
						intersectsList.RemoveAll(x => x is null);
						// A zero-length intersection, as when two intervals only touch at a
						// boundary, is not reported.
						intersectsList.RemoveAll(x => x.Length is { Ticks: 0 });

						if (intersectsList.Count > 0)
						{
							result.Add(string.Format(
								Messages.WorkHasResourceWithSeveralResourceUsagesWithIntersections,
								work.Name,
								work.Number,
								groupResourceUsages.Key.Name,
								intersectsList.Select(x => x.ToString()).Join("\n")
							));
						}
					}
				}

				// Множественные жесткие связи в end to start на ведомой работе

				var parentHardEsLinks = work.GetHardEsParentLinks();

				// A slave work may have at most one hard end-to-start parent link.
				if (parentHardEsLinks.Length > 1)
				{
					result.Add(string.Format(
						Messages.WorkHasSeveralHardLinksEndToStart,
						work.Name,
						work.Number,
						Environment.NewLine + parentHardEsLinks.Select(x => x.ToString()).Join("\n")
					));
				}
			}

			// Collects ring works into connected parts through their linked works, in the same way
			// as for resources.
			while (worksWithRing.Count > 0)
			{
				var current = worksWithRing.First();
				worksWithRing.Remove(current);
				var currentRing = new HashSet<Work> { current };

				while (true)
				{
					var found = currentRing
						.SelectMany(x => x.Get().LinkedWorks())
						.Where(x => worksWithRing.Contains(x))
						.ToArray();

					if (found.Length == 0)
					{
						break;
					}

					currentRing.AddRange(found);
					worksWithRing.RemoveWhere(x => currentRing.Contains(x));
				}

				var set = new HashSet<string>();

				foreach (var work in currentRing)
				{
					// Labels are kept in a HashSet, so works with the same name and number appear
					// only once in the message.
					set.Add($"{work.Name} № {work.Number}");
				}

				var ring = set.Join("\n");

				result.Add(string.Format(
					Messages.WorkHasLinksRing,
					Environment.NewLine + ring
				));
			}

			// Множество параллельных связей у одной работы

			var masterSet = totalInfo.WorkLinks
				.GroupBy(x => x.MasterWork)
				.Select(x => new
				{
					x,
					dup = x.Duplicates(y => y.SlaveWork).ToArray()
				})
				.Where(x => x.dup.Length != 0)
				.Select(x => x.x)
				.ToDictionary(x => x.Key, x => x.ToArray());

			// masterSet keeps the masters whose links point to the same slave more than once. Its
			// message lists all links of that master, not only the repeated ones.
			if (masterSet.Count > 0)
			{
				foreach (var keyValuePair in masterSet)
				{
					result.Add(string.Format(
						Messages.WorkHasTwoParallelWorkDependencies,
						keyValuePair.Key.Name,
						keyValuePair.Key.Number,
						Environment.NewLine + keyValuePair.Value.Select(x => x.ToString()).Join("\n")
					));
				}
			}

			// Множество параллельных связей в виде Min Delay

			var allMinDelayLinks = totalInfo.WorkLinks
				.Where(x => x.MinDelay.HasValue)
				.ToArray();

			// Only links with a MinDelay are checked, and only the end-to-start links among their
			// parallel links are reported.
			foreach (var link in allMinDelayLinks)
			{
				var parallelLinks = GetParallelLinks(link);

				if (parallelLinks.Length == 0)
				{
					continue;
				}

				var endToStartParallelLinks = parallelLinks
					.Where(x => x.LinkType == WorkLinkType.EndToStart)
					.ToArray();

				if (endToStartParallelLinks.Length != 0)
				{
					result.Add(
						string.Format(
							Messages.HardLinkHasParallelLinksEndToStart,
							link.MasterWork.Name,
							link.MasterWork.Number,
							link.SlaveWork.Name,
							link.SlaveWork.Number,
							Environment.NewLine + endToStartParallelLinks.Select(x => x.ToString()).Join("\n")
						)
					);
				}
			}

			//Множество параллельных жестких связей в виде end to start

			var endToStartHardLinks = allMinDelayLinks
				.Where(x => x.LinkType == WorkLinkType.EndToStart)
				.ToArray();

			foreach (var link in endToStartHardLinks)
			{
				// masters and slaves are the works joined by hard links to each end of this link,
				// each grown without stepping through the other end.
				GetHardGroupsForLinkSlaves(link.MasterWork, link.SlaveWork, out var masters, out var slaves);

				var intersections = slaves.Intersect(masters).ToArray();

				// If a work sits in both hard groups, the two ends are joined by another hard
				// path.
				if (intersections.Length != 0)
				{
					result.Add(string.Format(
						Messages.HardLinkHasParallelHardLinks,
						link.MasterWork.Name,
						link.MasterWork.Number,
						link.SlaveWork.Name,
						link.SlaveWork.Number,
						link.MasterWork.Name,
						link.MasterWork.Number,
						link.SlaveWork.Name,
						link.SlaveWork.Number
					));
				}

				////множество жестких связей у перевых слейвов групп

				var slavesSet = slaves.ToHashSet();
				// Collects the child links from any work in the master group to a work in the
				// slave group, other than this link. Any such link is reported by type.
				var otherLinks = masters.SelectMany(x => x.Get().Child().Flat().Links().Where(y => slavesSet.Contains(y.SlaveWork))).Except(link).ToArray();

				if (otherLinks.Length != 0)
				{
					result.Add(string.Format(
						Messages.TwoGroupsHaveAnotherLinks,
						Environment.NewLine + otherLinks.Select(x => x.LinkType.ToString()).Join("\n")
					));
				}
			}

			return result;
		}

		#endregion

		#region Get set for TwoGroupsHaveAnotherLinks check

		/// <summary>
		/// Starts from the works reachable upward from the master and downward from the slave. It
		/// then follows paths that do not use the given link, and common holds the works reached
		/// both downward from the master side and upward from the slave side. With no common works
		/// there is no parallel path, and an empty array is returned. Otherwise the links among the
		/// works on those side paths are gathered, and the given link is excluded.
		/// </summary>
		internal static WorkLink[] GetParallelLinks(WorkLink link)
		{
			var masterParents = link.MasterWork.FlattenManyUnique(x => x.Get().Parent().Flat().LinkedWorks(), x => x.Guid).ToHashSet();
			var slaveChildren = link.SlaveWork.FlattenManyUnique(x => x.Get().Child().Flat().LinkedWorks(), x => x.Guid).ToHashSet();

			var masterChildren = masterParents
				.FlattenManyUnique(x => x.Get().Child().Flat().Where(y => y != link).LinkedWorks(), x => x.Guid)
				.ToArray();

			var slaveParents = slaveChildren
				.FlattenManyUnique(x => x.Get().Parent().Flat().Where(y => y != link).LinkedWorks(), x => x.Guid)
				.ToArray();

			var common = masterChildren.Intersect(slaveParents).ToHashSet();

			if (common.Count == 0)
			{
				return Array.Empty<WorkLink>();
			}

			// These are the master-side works that have a link other than the given one that
			// leaves masterParents and leads to a common work.
			var masterParallelLinkParents = masterParents
				.Where(x => x.Get().Child().Flat().Where(y => y != link)
					.Where(y => !masterParents.Contains(y))
					.LinkedWorks()
					.Any(common.Contains))
				.ToArray();

			var slaveParallelLinkChilds = slaveChildren
				.Where(x => x.Get().Parent().Flat().Where(y => y != link)
					.Where(y => !slaveChildren.Contains(y))
					.LinkedWorks()
					.Any(common.Contains))
				.ToArray();

			// For each such master-side work, this gathers the common works reachable from it
			// outside both end sets, adds the matching slave-side works, and takes the links
			// between members of that set.
			var res = masterParallelLinkParents
				.Select(x => x.FlattenManyUnique(y => y.Get().Child().Flat()
						.Where(common.Contains)
						.Where(z => !masterParents.Contains(z))
						.Where(z => !slaveChildren.Contains(z))
						.Where(z => z != link)
						.LinkedWorks(),
					y => y.Guid).ToArray())
				.Select(x => x.Concat(slaveParallelLinkChilds).ToHashSet())
				.Select(x => x.SelectMany(y => y.Get().Child().Flat().Where(x.Contains).Links()))
				.Select(x => x.Distinct().Except(link).ToArray())
				.ToArray();

			return res.SelectMany(x => x).Distinct().ToArray();
		}

		internal static void GetHardGroupsForLinkSlaves(Work masterWork, Work slaveWork, out Work[] masters, out Work[] slaves)
		{
			// Except at each step keeps the opposite end of the link, and its own hard neighbours,
			// out of each group.
			slaves = slaveWork.FlattenManyUnique(x => x.Get().Flat().Hard().LinkedWorks().Except(masterWork), y => y.Guid).ToArray();
			masters = masterWork.FlattenManyUnique(x => x.Get().Flat().Hard().LinkedWorks().Except(slaveWork), y => y.Guid).ToArray();
		}

		#endregion

		#region Validation Solution

		/// <summary>
		/// When checkRu is false, the resource load check is skipped, and the link and calendar
		/// checks still run.
		/// </summary>
		internal static void ValidatePlacedWorks(HashSet<Work> works, bool checkRu = true)
		{
			ValidateLinksForPlacedWorks(works);
			ValidateStartCalendarsForPlacedWorks(works);

			if (checkRu)
			{
				ValidateResourceUsagesForPlacedWorks(works);
			}
		}

		private static void ValidateResourceUsagesForPlacedWorks(HashSet<Work> works)
		{
			// Builds one interval set per distinct resource used by the given works.
			var resourcesUsageIntervals = works
				.SelectMany(x => x.ResourceUsages)
				.Select(x => x.Resource)
				.Distinct()
				.ToDictionary(x => x, x => new ResourceUsageIntervalSet(x));

			works.ForEach(x =>
			{
				// For each work, only the first usage of each resource, matched by Guid, is added
				// to that resource's interval set.
				x.ResourceUsages
					.Distinct(y => y.Resource.Guid)
					.ForEach(y => resourcesUsageIntervals[y.Resource].AddRange(
						ResourceUsageInterval.CreateFromResourceUsage(y).ToArray()));
			});

			// Every resource with any interval above MaxUsage is gathered into one exception.
			var overload = resourcesUsageIntervals
				.Where(x => x.Value.Any(y => y.Usage > x.Key.MaxUsage))
				.Select(x => x.Key).ToArray();

			if (overload.Length != 0)
			{
				throw new ResourceUsageEngineException(overload, new Guid("7440A540-1694-4F2F-BA65-D94EA8BE4E4F"));
			}
		}

		private static void ValidateStartCalendarsForPlacedWorks(HashSet<Work> works)
		{
			foreach (var work in works)
			{
				// Looks for a work interval of the start calendar both after and before StartTime.
				// Finding none in either direction throws one exception, and finding some where
				// none contains StartTime throws the other.
				var foundIntervals = new[]
					{
						work.StartCalendar.FindWorkInterval(work.StartTime, TimeSpan.MaxValue, Calendar.SearchDirection.After, false),
						work.StartCalendar.FindWorkInterval(work.StartTime, TimeSpan.MaxValue, Calendar.SearchDirection.Before, false)
					}
					.SkipNulls()
					.ToArray();

				if (foundIntervals.Length == 0)
				{
					throw new WorkStartEngineException(work, new Guid("FA9E5D0D-378D-4218-87BB-0C1439EB83FE"));
				}

				if (!foundIntervals.Any(x => x.Contains(work.StartTime, true)))
				{
					throw new WorkStartEngineException(work, new Guid("B20BF558-46C5-44B7-A56E-F00365D61A0A"));
				}
			}
		}

		private static void ValidateLinksForPlacedWorks(HashSet<Work> works)
		{
			// Only links whose works are all in the placed set are checked. Distinct is needed
			// because a link is reached from both of its ends.
			foreach (var link in works
				.SelectMany(x => x.Get().Flat().Links())
				.Distinct()
				.Where(x => x.All(works.Contains))
				.ToArray())
			{
				DateTime masterStart, slaveStart;
				bool take;

				// Each link type picks which master time and which slave time are compared. When
				// take is true, the slave time must not come before the master time. When take is
				// false, it must not come after it.
				switch (link.LinkType)
				{
					case WorkLinkType.StartToStart:

						masterStart = link.MasterWork.StartTime;
						slaveStart = link.SlaveWork.StartTime;
						take = true;

						break;

					case WorkLinkType.StartToEnd:

						masterStart = link.MasterWork.StartTime;
						slaveStart = link.SlaveWork.EndTime;
						take = false;

						break;

					case WorkLinkType.EndToStart:

						masterStart = link.MasterWork.EndTime;
						slaveStart = link.SlaveWork.StartTime;
						take = true;

						break;

					case WorkLinkType.EndToEnd:

						masterStart = link.MasterWork.EndTime;
						slaveStart = link.SlaveWork.EndTime;
						take = false;

						break;

					default:

						// Link types not listed here are skipped. continue goes on to the next
						// link of the foreach.
						continue;
				}

				// Without a MinDelay, only order is checked. For example, if an EndToStart master
				// ends at 10:00 and its slave starts at 09:00, the check throws.
				if (link.MinDelay is null)
				{
					if (take && slaveStart < masterStart ||
					    !take && slaveStart > masterStart)
					{
						throw new LinkEngineException(link,
							new Guid("E259A417-331F-41A8-8E06-7081DF7CC21E"));
					}

					continue;
				}

				// Delays measured on a calendar are not checked here.
				if (link.MinDelayCalendar != null || link.MaxDelayCalendar != null)
				{
					continue;
				}

				// The slave time must lie inclusively between master+MinDelay and master+MaxDelay.
				// For example, with a master at 10:00, a MinDelay of 1h and a MaxDelay of 3h,
				// times from 11:00 to 13:00 pass and 13:30 throws.
				if (link.MaxDelay.HasValue)
				{
					if (slaveStart < masterStart + link.MinDelay.Value ||
					    slaveStart > masterStart + link.MaxDelay.Value)
					{
						throw new LinkEngineException(link,
							new Guid("F735F3C8-6871-4A63-B577-1B303A51D63A"));
					}
				}
				else
				{
					// Without a MaxDelay, the slave time must equal master+MinDelay exactly.
					if (masterStart + link.MinDelay.Value != slaveStart)
					{
						throw new LinkEngineException(link,
							new Guid("F735F3C8-6871-4A63-B577-1B303A51D63A"));
					}
				}
			}
		}

		#endregion
	}
}
