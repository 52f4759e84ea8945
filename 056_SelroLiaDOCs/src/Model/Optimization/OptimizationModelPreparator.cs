/*
 * Turns a copy of the planning model into the form the optimizer consumes, along with statistics
 * about what changed. PrepareOptimizationModel clones the TotalInfo, rebinds the given works to
 * the clone by Guid, flattens the resource hierarchy, reshapes the work folder hierarchy and then
 * groups works by soft links. The resource step turns each use of a resource into extra uses of
 * the folder resources above it, scaled by proportions from GetResourceProportionMap, and then
 * cuts every parent-child link between resources. One PreparationStatisticCalculator is passed
 * through every step and read once at the end, so its counters cover the whole pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Helpers;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Statistic;

namespace SelroLia.DOCs.Model.Optimization
{
    internal static partial class OptimizationModelPreparator
    {
        public static Tuple<PreparedModel, PreparationStatistic> PrepareOptimizationModel(TotalInfo totalInfo, IList<Work> allWorks, HashSet<Work> fixedWorks, DecisionSearchUserParameters parameters)
        {
            // Клонируем итоинфо, т.к. подготовка будет модификрованть данную модель.
            totalInfo = totalInfo.Clone();

            // Переопределяем работы в соцветии с итоинфо.
            allWorks = allWorks.Select(x => totalInfo.GuidToWorkMap[x.Guid]).ToList();
            // Fixed works are rebound the same way so that the prepared model refers only to
            // objects of the clone.
            fixedWorks = fixedWorks.Select(x => totalInfo.GuidToWorkMap[x.Guid]).ToHashSet();

            var statCalc = new PreparationStatisticCalculator();

            // Модифицируем иерархию ресурсов.
            ProcessResourceHierarhy(totalInfo, statCalc);

            // Объединяем папки и модифицируем иерархию папок.
            allWorks = ProcessFolderHierarhy(totalInfo, allWorks, parameters, statCalc);

            // Достраиваем иерархию мягких связей внешних групп.
            var softLinkGroups = GetSoftLinkGroup(allWorks);
            // Soft link groups are built from the works left after folder processing, so works
            // removed there take no part in grouping.
            var hierarhyGroups = GetHierarhyGroups(softLinkGroups);
            hierarhyGroups.Iter(statCalc.AddGroup);

            var result = new PreparedModel(totalInfo, allWorks, fixedWorks, hierarhyGroups);
            var statistic = statCalc.GetStatistic();

            return Tuple.Create(result, statistic);
        }

        /// <summary>
        /// Returns a new list of works: auxiliary folder works are appended, works with neither
        /// resource usages nor links are removed from their projects, and the result keeps only
        /// works still present in the refreshed map.
        /// </summary>
        private static IList<Work> ProcessFolderHierarhy(TotalInfo totalInfo, IList<Work> allWorks, DecisionSearchUserParameters parameters, PreparationStatisticCalculator statCalc)
        {
            // Распространяем информацию об иерархических ссылках для кластеров.
            var newFolders = PropagateFoldersLinksToChildren(allWorks, parameters, statCalc).ToArray();
            newFolders.Iter(allWorks.Add);
            statCalc.AuxiliaryWorkCount = newFolders.Length;

            // Убираем иерархические ссылки на кластеры.
            PropagateClearFoldersHierarhyLinksToParents(allWorks);

            // Убираем работы без ресурсов и без связей.
            var toRemoveFolders = allWorks.Where(x => x.ResourceUsages.Count == 0 && !x.Get().Links().Any()).ToArray();
            // Removal happens on the project, not on allWorks, so allWorks still holds these works
            // until the filter after Refresh drops them.
            toRemoveFolders.Iter(x => x.Project.Works.Remove(x));
            statCalc.RemovedWorkCount = toRemoveFolders.Length;
            statCalc.FolderWithResources = allWorks.Count(x => x.IsFolder && x.ResourceUsages.Count > 0);

            totalInfo.Refresh();
            // Refresh has to run first, because GuidToWorkMap is what decides which works survive.
            allWorks = allWorks.Where(x => totalInfo.GuidToWorkMap.ContainsKey(x.Guid)).ToList();

            return allWorks;
        }

        /// <summary>
        /// Replaces the resource hierarchy with flat usages: a work that uses resource R also gets
        /// a usage of each used folder above R, equal to its usage of R times the proportion for
        /// that pair.
        /// </summary>
        private static void ProcessResourceHierarhy(TotalInfo totalInfo, PreparationStatisticCalculator statCalc)
        {
            // Добавляем статистику о кол-ве ресурсов.
            totalInfo.Resources.Iter(statCalc.AddResource);
            statCalc.ResourceCountBeforePreparation = totalInfo.Resources.Count;

            // Собираем статистику по кол-ву параллельных потомков, и строим мэп пропорций "ресурс - папка" с учетом кол-во параллельных ветвей.
            var resourceParallelCountMap = new Dictionary<Resource, int>();
            var resourceProportionMap = GetResourceProportionMap(totalInfo, resourceParallelCountMap);

            // Добавляем статистику по количеству ресурс - папка с учетом параллельных вертвей.
            resourceParallelCountMap.Iter(x => statCalc.AddResourceWithParallelParentPaths(x.Value + 1));

            // Выбираем все уникальные ресурсы, т.к. дальнейшая обработка для папок и листов будет различаться.
            var uniqueResources = totalInfo.ResourceUsages.Select(x => x.Resource).Distinct(x => x.Guid).ToHashSet();

            var resourceToExtendedUsageMap = new Dictionary<Resource, Dictionary<Resource, decimal>>();
            uniqueResources.Iter(x => resourceToExtendedUsageMap.Add(x, new Dictionary<Resource, decimal>()));

            // Заполняем мэп использования папок ресурсов.
            foreach (var resourceFolderKey in resourceProportionMap.Keys)
            {
                // Pairs are kept only when both the resource and the folder are used by some work;
                // a folder that no work uses gets no derived usages.
                if (uniqueResources.Contains(resourceFolderKey.Resource) && uniqueResources.Contains(resourceFolderKey.Folder))
                {
                    // Example: folder F has MaxUsage 10 and children R (MaxUsage 2) and S
                    // (MaxUsage 3). The map stores 10 * 2 / 5 = 4 for (R, F), so proportion = 4 /
                    // 2 = 2, and a work using R at 1 also gets F at 2.
                    var proportion = resourceProportionMap[resourceFolderKey] / resourceFolderKey.Resource.MaxUsage;
                    resourceToExtendedUsageMap[resourceFolderKey.Resource].Add(resourceFolderKey.Folder, proportion);
                }
            }

            resourceToExtendedUsageMap.Iter(x => statCalc.AddResourceAdditionalUsagesCount(x.Value.Count));

            // Распространяем использование по папкам ресурсов.
            var newUsages = new List<ResourceUsage>();
            foreach (var usage in totalInfo.ResourceUsages)
            {
                // Every usage's resource is a key here, because the map was seeded with every
                // resource that appears in a usage.
                foreach (var pair in resourceToExtendedUsageMap[usage.Resource])
                {
                    newUsages.Add(new ResourceUsage(usage.Work, pair.Key, usage.Usage * pair.Value, Guid.NewGuid(), usage.IsExclusive));
                }
            }
            // The usages are collected first and attached afterwards, so the loop reads only the
            // usages that existed before extension.
            newUsages.Iter(x => x.Work.ResourceUsages.Add(x));
            statCalc.AuxiliaryResourceUsageCount = newUsages.Count;

            // Разрываем иерархическую связь для папок ресурсов.
            foreach (var resource in totalInfo.Resources)
            {
                // Both collections are copied before removal, so each loop walks a fixed snapshot
                // while links are being cut.
                resource.Childs.ToArray().Iter(x => resource.RemoveChild(x));
                resource.Parents.ToArray().Iter(x => x.RemoveChild(resource));
            }

            totalInfo.Refresh();
            statCalc.ResourceCountAfterPreparation = totalInfo.Resources.Count;
        }

        /// <summary>
        /// Computes, for each (resource, ancestor folder) pair, the share of the folder's MaxUsage
        /// that the resource accounts for. It also counts in resourceParallelCountMap each extra
        /// path by which a resource reaches the same ancestor.
        /// </summary>
        private static Dictionary<ResourceFolderKey, decimal> GetResourceProportionMap(TotalInfo totalInfo, Dictionary<Resource, int> resourceParallelCountMap)
        {
            var unprocessedFolders = totalInfo.Resources.Where(x => x.IsFolder).ToArray();
            var folderToFolderChildsMap = unprocessedFolders.ToDictionary(x => x, x => x.Childs.ToHashSet());
            var result = new Dictionary<ResourceFolderKey, decimal>();

            var processedFolders = new HashSet<Resource>();

            while (unprocessedFolders.Length > 0)
            {
                // Folders are handled bottom-up over repeated passes. A folder is processed only
                // after all of its child folders, so their entries in result and their descendant
                // sets are already complete.
                unprocessedFolders = unprocessedFolders.Except(processedFolders).ToArray();

                foreach (var folder in unprocessedFolders)
                {
                    // Если есть дочерние кластеры, которые не были обработаны - пропускаем.
                    if(folder.Childs.Any(x => x.IsFolder && !processedFolders.Contains(x)))
                        continue;

                    foreach (var child in folder.Childs)
                    {
                        var folderResourceKey = new ResourceFolderKey(child, folder);
                        // The folder's MaxUsage is split among its children in proportion to their
                        // own MaxUsage.
                        var maxUsageSum = folder.Childs.Sum(x => x.MaxUsage);

                        // Распространяемся по дочерним кластерам.
                        if (child.IsFolder)
                        {
                            // folderToFolderChildsMap[child] holds all descendants gathered so
                            // far, so each one gets an entry against this folder as well.
                            foreach (var childResource in folderToFolderChildsMap[child].ToArray())
                            {
                                var childResourceFolderKey = new ResourceFolderKey(childResource, child);

                                var extendedUsingResourceFolderKey = new ResourceFolderKey(childResource, folder);
                                folderToFolderChildsMap[folder].Add(childResource);
                                // This key always exists, because the child folder was processed
                                // earlier and stored entries for all of its descendants.
                                var usage = result[childResourceFolderKey];
                                // Example: folder G has MaxUsage 20 and children F and T with
                                // MaxUsage 10 each. If (R, F) is 4, then (R, G) receives 20 * (4 /
                                // 20) = 4.
                                var extendedUsage = (folder.MaxUsage) * (usage / maxUsageSum);

                                if (result.ContainsKey(extendedUsingResourceFolderKey))
                                {
                                    // An existing key means R reaches this folder through a second
                                    // child branch. The counts are summed, and the caller reports
                                    // the value plus one as the number of paths.
                                    resourceParallelCountMap[childResource] = resourceParallelCountMap.GetValueOrDefault(childResource, 0) + 1;
                                }
                                result[extendedUsingResourceFolderKey] = result.GetOrAdd(extendedUsingResourceFolderKey, () => 0.0m) + extendedUsage;
                            }
                        }

                        var folderUsage = folder.MaxUsage * (child.MaxUsage / maxUsageSum);
                        result[folderResourceKey] = result.GetOrAdd(folderResourceKey, () => 0.0m) + folderUsage;
                    }

                    processedFolders.Add(folder);
                }
            }
            return result;
        }
    }
}
