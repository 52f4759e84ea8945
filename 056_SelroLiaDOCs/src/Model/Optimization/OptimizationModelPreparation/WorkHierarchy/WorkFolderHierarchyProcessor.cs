namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using Extensions;
	using Model;
	using Model.Groups;
	using Model.ProductionCalendars;
	using Model.Resources;
	using Model.State;
	using Model.StaticTotalInfo;
	using Model.Total;
	using OptimizationModelDtos;
	using Statistic;
	using Work = Model.Total.Work;

	internal static class WorkFolderHierarchyProcessor
	{
		public static (List<Work> allWorks, Work[] removedWorksWithoutResourceUsages, Work[] removedWorkWithoutResources) ProcessFolderHierarchy(
			TotalInfo totalInfo,
			List<Work> allWorks, 
			DecisionSearchUserParameters parameters,
			PreparationStatisticCalculator statCalc)
		{
			//Попадаемые в список работы можно было бы не удалять, так как они не влияют на результат расчета, однако с их удалением результаты у сравнения с моделью "До" и 
			//"После" уменьшаем расхождения
			(List<Work> updatedAllWorks, Work[] removedNotFixedWorksWithoutResourceUsages) = WorkHierarchyPropagationHelper.DeleteLeafWorksWithoutResorcesAndLinks(allWorks);
			allWorks = updatedAllWorks;

			//Добавим работы для закрепления краев папок (используется только здесь, может быть потенциально потерявшиеся элементы)
			Work[] auxiliaryWorks = AddWorkToFixedFolder(allWorks).ToArray();
			// Anchors are added to the list before propagation so their links also spread to the
			// folder's children.
			auxiliaryWorks.ForEach(x => allWorks.Add(x));

			//Распространим связи папок по дочерним элементам
			Work[] newAuxiliaryCreatedWorks = WorkHierarchyPropagationHelper.PropagateFoldersLinksToChildren(allWorks, parameters.MinProfitOfAddWorkInLink, false, statCalc).AddedWorks;
			newAuxiliaryCreatedWorks.ForEach(x => allWorks.Add(x));

			statCalc.AuxiliaryWorkCount = newAuxiliaryCreatedWorks.Length;

			//Удалим все новые вспомогательные связи из работ для папок и родителей и удалим работы до которых невозможно добраться (из-за того как можно например потерять работу полностью, так как у папки есть связь, а у родителя ее нет,
			//и эта работа не имеет связей и ресурса, даже после закрепления ее не добавить потом обратно в Hierarchy так как она даже не папка).
			WorkHierarchyPropagationHelper.PropagateClearFoldersHierarchyLinksToParents(allWorks);

			// After hierarchy links are cleared, a work with no resource usages and no links
			// cannot be reached, so it is removed from its project.
			Work[] removedWorksWithOnlyAuxiliaryLinks = allWorks.Where(x => x.ResourceUsages.Count == 0 && !x.Get().Links().Any()).ToArray();
			removedWorksWithOnlyAuxiliaryLinks.ForEach(x => x.Project.Works.Remove(x));

			statCalc.RemovedWorkCount = removedWorksWithOnlyAuxiliaryLinks.Length;
			statCalc.FolderWithResources = allWorks.Count(x => x.IsFolder && x.ResourceUsages.Count > 0);

			// Refresh rebuilds the work map after removals; works no longer present in it are
			// filtered out of the returned list.
			totalInfo.Refresh();
			allWorks = allWorks.Where(x => totalInfo.GuidToWorkMap.ContainsKey(x.Guid)).ToList();

			return (allWorks, removedNotFixedWorksWithoutResourceUsages, removedWorksWithOnlyAuxiliaryLinks);
		}

		/// <summary>
		/// Yields one zero-duration anchor work per fixed folder edge, so a folder fixed at both
		/// ends gets two; the caller must enumerate the result for the works and links to be
		/// created.
		/// </summary>
		private static IEnumerable<Work> AddWorkToFixedFolder(IList<Work> allWorks)
		{
			foreach (Work work in allWorks.Where(x => x.IsFolder && (x.IsStartFixed || x.IsEndFixed)))
			{
				if (work.IsStartFixed)
				{
					//Работа с датой начала, которая тоже будет фиксирована. Для обработки, соответствующей фиксации работы
					var fixStartWork = new Work(TimeSpan.Zero, $"Fixed prefix {work.Name}", 0, Guid.NewGuid(), null);
					fixStartWork.StartTime = work.StartTime;
					fixStartWork.IsStartFixed = true;

					work.Project?.AddWork(fixStartWork);
					var link = new WorkLink(WorkLinkType.StartToStart, fixStartWork, work, null, Guid.NewGuid(), minDelayCalendar: null);
					link.AddToWorks();

					yield return fixStartWork;
				}

				if (work.IsEndFixed)
				{
					//Работа с датой окончания, которая тоже будет фиксирована. Для обработки, соответствующей фиксации работы
					var fixEndWork = new Work(TimeSpan.Zero, $"Fixed suffix {work.Name}", 0, Guid.NewGuid(), null);
					// The end anchor starts at the folder's end time and is fixed by start; a
					// StartToEnd link from it ties the folder's end to that point.
					fixEndWork.StartTime = work.EndTime;
					fixEndWork.IsStartFixed = true;

					work.Project?.AddWork(fixEndWork);
					var link = new WorkLink(WorkLinkType.StartToEnd, fixEndWork, work, null, Guid.NewGuid(), minDelayCalendar: null);
					link.AddToWorks();

					yield return fixEndWork;
				}
			}
		}

		/// <summary>
		/// Разбираются группы, выделенные для работ - есть уже нерастущие предварительные группы. В данном случае объединяем по иерархии,
		/// если есть связь между родителем и потомком нужно объединить группы, для этого повторяем объединение, пока группы добавляются. 
		/// </summary>
		public static List<HierarchyWorkLinkGroupInfo> GetHierarchyGroups(List<SoftWorkLinkGroupInfo> groups)
		{
			var result = new List<ReadOnlyCollection<SoftWorkLinkGroupInfo>>();
			var currentGroup = new HashSet<SoftWorkLinkGroupInfo>();

			var workToSoftGroupMap = groups.ToChildToParentMap(x => x);
			while (groups.Count > 0)
			{
				SoftWorkLinkGroupInfo group = groups[0];
				// Groups merged into the current one are removed from the input list, so each
				// group ends up in exactly one result; the caller's list is emptied.
				groups.Remove(group);

				currentGroup.Add(group);

				bool isAnyHierarchyAdded = true;
				// Merging repeats until a pass adds no group, because each added group brings new
				// works whose parents and children may link to further groups.
				while (isAnyHierarchyAdded)
				{
					isAnyHierarchyAdded = false;

					var currentWorks = currentGroup.SelectMany(x => x).ToHashSet();

					// Works reached through the parent hierarchy links that are not yet in the
					// current set pull their whole soft groups in; every such work must be a key
					// in the map, or the indexer throws.
					SoftWorkLinkGroupInfo[] parenthGroups = currentWorks
						.FlattenManyUnique(x => x.Get().Parent().Hierarchy().LinkedWorks(), x => x.Guid)
						.Where(y => !currentWorks.Contains(y))
						.Select(x => workToSoftGroupMap[x]).ToArray();
					parenthGroups.ForEach(x => groups.Remove(x));
					currentGroup.AddRange(parenthGroups);
					isAnyHierarchyAdded |= parenthGroups.Length > 0;

					SoftWorkLinkGroupInfo[] childGroups = currentWorks
						.FlattenManyUnique(x => x.Get().Child().Hierarchy().LinkedWorks(), x => x.Guid)
						.Where(y => !currentWorks.Contains(y))
						.Select(x => workToSoftGroupMap[x]).ToArray();
					childGroups.ForEach(x => groups.Remove(x));
					currentGroup.AddRange(childGroups);
					isAnyHierarchyAdded |= childGroups.Length > 0;
				}

				result.Add(currentGroup.Distinct().ToList().AsReadOnly());
				currentGroup.Clear();
			}

			// Each merged group also keeps its folder works as a separate read-only list.
			return result.Select(x => new HierarchyWorkLinkGroupInfo(x, x.SelectMany(y => y).Where(y => y.IsFolder).ToList().AsReadOnly(), Guid.NewGuid())).ToList();
		}
	}
}
