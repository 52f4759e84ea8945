/*
 * Turns the caller's schedule into the model the decision search runs on: it clones TotalInfo,
 * rebinds the works to the clone by Guid, rewrites links, merges repeated resource usages, and
 * resolves the resource and folder hierarchies. It then derives the search horizon, the link
 * groups and the fixed works. Every step changes the same clone and reports into one shared
 * PreparationStatisticCalculator, whose statistic is returned together with the PreparedModel.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.GroupMaking;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.Links;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy;
using SelroLia.DOCs.Model.Optimization.Statistic;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation
{
	internal static class OptimizationModelPreparator
	{
		public static Tuple<PreparedModel, PreparationStatistic> PrepareOptimizationModel(
			TotalInfo totalInfo,
			List<Work> allWorks,
			DecisionSearchUserParameters parameters)
		{
			totalInfo = totalInfo.Clone();

			// Rebinds each passed work to the clone's work with the same Guid, so later steps
			// change and compare one set of objects.
			allWorks = allWorks.Select(x => totalInfo.GuidToWorkMap[x.Guid]).ToList();

			var statCalc = new PreparationStatisticCalculator();

			LinksProcessor.ReplaceLinksDelayRange(totalInfo, allWorks, statCalc);
			LinksProcessor.ReplaceLinksToEnd(totalInfo, allWorks, statCalc);
			LinksProcessor.ReplaceSoftEsLinks(totalInfo, allWorks, statCalc);

			SumMultiResourceUsages(totalInfo);

			ResourceHierarchy.ResourceHelper.ProcessResourceHierarchy(totalInfo, statCalc);

			// From here allWorks excludes folders, and the horizon, groups and fixed set are all
			// computed on this list.
			var (workWithoutFolders, needPostPositioningByParentWorks, needPostNextPositioningByParentWorks) = WorkFolderHierarchyProcessor.ProcessFolderHierarchy(totalInfo, allWorks, parameters, statCalc);
			allWorks = workWithoutFolders;

			var maxSearchTime = CalcMaxSearchTime(allWorks);

			// Soft-linked groups are formed within the maxSearchTime horizon, then regrouped by
			// hierarchy, and each resulting group is recorded in the statistic.
			var groups = WorkFolderHierarchyProcessor.GetHierarchyGroups(SoftLinkGroupCalculator.GetSoftLinkedGroupOfWork(allWorks, maxSearchTime));
			groups.ForEach(x => statCalc.AddGroup(x));
			var internalParameters = new InternalDecisionSearchParameters(maxSearchTime);

			var fixedWorks = allWorks.Where(x => x.IsStartFixed || x.IsEndFixed).ToHashSet();

			var preparedModel = new PreparedModel(totalInfo,
				allWorks,
				fixedWorks,
				groups,
				internalParameters,
				needPostPositioningByParentWorks);

			var preparationStatistic = statCalc.GetStatistic();

			return Tuple.Create(preparedModel, preparationStatistic);
		}

		/// <summary>
		/// On each work, merges the usages that name the same resource into one, keeping the first
		/// usage's Usage and IsExclusive under a new Guid. Example: R1 2h, R1 3h and R2 1h on a
		/// work with TimeUsage 4h sum R1 to 5h, so TimeUsage grows to 5h and two usages remain.
		/// </summary>
		private static void SumMultiResourceUsages(TotalInfo totalInfo)
		{
			foreach (var work in totalInfo.AllWorks)
			{
				var resourceUsagesCount = work.ResourceUsages.Count;
				if (resourceUsagesCount <= 1)
					continue;

				var resourcesForUsage = work.ResourceUsages.Select(x => x.Resource).Distinct().ToArray();
				if (resourcesForUsage.Length == resourceUsagesCount)
					continue;

				var resourceUsages = new List<ResourceUsage>();

				foreach (var resource in resourcesForUsage)
				{
					var groupOfResourceUsages = work.ResourceUsages.Where(x => x.Resource == resource).ToList();
					var summedTimeUsage = TimeSpan.Zero;
					foreach (var resourceUsage in groupOfResourceUsages)
					{
						summedTimeUsage += resourceUsage.Info.TimeUsage;
					}

					// Если суммарное использование ресурса больше использования работы - просто расширяем
					if (summedTimeUsage > work.TimeUsage)
					{
						work.TimeUsage = summedTimeUsage;
					}

					var firstResourceUsage = groupOfResourceUsages.First();
					resourceUsages.Add(new ResourceUsage(work, resource, firstResourceUsage.Usage, Guid.NewGuid(),
						firstResourceUsage.IsExclusive));
				}

				work.ResourceUsages.Clear();
				resourceUsages.ForEach(work.ResourceUsages.Add);
			}

			totalInfo.Refresh();
		}

		/// <summary>
		/// Returns twice the sum of the calendar durations and the absolute MinDelay values, plus
		/// one day. For example, durations 3d and 2d with delays +1d and -2d give 2*(5d+3d)+1d =
		/// 17d. An empty work list makes the unseeded Aggregate throw.
		/// </summary>
		private static TimeSpan CalcMaxSearchTime(IList<Work> allWorks)
		{
			var sumAllWorksTime = allWorks.Select(x => x.CalendarDuration).Aggregate((x, y) => x + y);

			var allMinDelayWorkLinks = allWorks.SelectMany(x => x.Get().Links())
				.Where(x => x.MinDelay.HasValue).Distinct().ToArray();

			var sumMinDelayWorkLinkAbsoluteDuration = allMinDelayWorkLinks.Length > 0
				? allMinDelayWorkLinks.Select(x => x.MinDelay!.Value).Select(x => x >= TimeSpan.Zero ? x : -x).Aggregate((x, y) => x + y)
				: TimeSpan.Zero;

			return sumAllWorksTime + sumMinDelayWorkLinkAbsoluteDuration + sumAllWorksTime + sumMinDelayWorkLinkAbsoluteDuration + TimeSpan.FromDays(1);
		}
	}
}
