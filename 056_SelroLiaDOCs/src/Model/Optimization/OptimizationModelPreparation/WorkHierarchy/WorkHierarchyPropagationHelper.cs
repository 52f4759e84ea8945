using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Statistic;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy
{
    /// <summary>
    /// Вспомогательный класс для создания <see cref="WorkLink">связей</see>, завязанных на папки и ведущих к её дочерним <see cref="Work">работам</see>, для образования плоского графа зависимостей между работами.
    /// </summary>
    internal static class WorkHierarchyPropagationHelper
    {
        #region Private Methods

        private static FolderLinkDirection GetLinkDirection(Work folder, WorkLink link)
        {
            if (link.MasterWork == folder)
            {
                return FolderLinkDirection.FromFolder;
            }
            else if (link.SlaveWork == folder)
            {
                return FolderLinkDirection.ToFolder;
            }
            else
            {
                throw new Exception();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Удаляет работы, не имеющие ресурсов или связей (кроме связей в папки), если работа лежит в папке, то только если все её дочерние работы удален.
        /// </summary>
        /// <param name="allWorks">Коллекция всех работ</param>
        /// <returns>Кортеж из двух элементов, первым возвращается коллекция с оставшимися работами, а вторым возвращается информация о том, какие работы были удалены.</returns>
        public static (List<Work> AllWorks, Work[] WorksToDelete) DeleteLeafWorksWithoutResorcesAndLinks(List<Work> allWorks)
        {
            // The sort orders children before their parents, so a folder is checked only after all
            // its children have been marked.
            List<Work> workForDeleteCandidates = GraphAlgorithms.TopologicalSort(
                allWorks,
                allWorks
                    .Select(x => (Work: x, Parent: x.Get().Parent().Hierarchy().LinkedWorks().FirstOrDefault()))
                    .Where(x => x.Parent != null));
            var worksToDelete = new HashSet<Work>();
            // Уже отсортированные от детей к родительским папкам
            foreach (Work work in workForDeleteCandidates)
            {
                // A work is deleted only when it has no resources, no flat links and neither date
                // fixed; a folder also needs every child already marked.
                if (work.ResourceUsages.Count == 0 && // Если нет ресурсов
                    !work.Get().Flat().Links().Any() && // Если нет "плоских" связей
                    !work.IsStartFixed &&
                    !work.IsEndFixed &&
                    (
                        // Если это работа
                        !work.IsFolder
                        || // Если все дочерние работы помечены для удаления
                        work.Get().Child().Hierarchy().LinkedWorks().ToArray().All(x => worksToDelete.Contains(x))
                    ))
                {
                    worksToDelete.Add(work);
                }
            }
            // Works are removed from their project first and then from the returned list; links to
            // them are detached from the works that remain.
            worksToDelete.ForEach(x => x.Project.Works.Remove(x));
            allWorks = allWorks.Except(worksToDelete).ToList();

            // Для каждой работы удалям все отношения с работами, которые были удалены
            foreach (var work in allWorks)
            {
                ((Work.ILinkRequestFilter)work.Get()).Where(x => worksToDelete.Contains(x)).Links().ToArray().ForEach(x => x.RemoveFromWorks());
            }
            return (allWorks, worksToDelete.ToArray());
        }

        /// <summary>
        /// Переносит дочерние работы папок без ресурсов в родительские папки
        /// и удаляет связи этих папок с родительскими папками.
        /// </summary>
        /// <param name="allWorks">Все работы</param>
        public static void PropagateClearFoldersHierarchyLinksToParents(IList<Work> allWorks)
        {
            // Only folders without resources are flattened, so folders with resources keep their
            // children.
            Work[] folders = allWorks.Where(x =>
                x.IsFolder &&
                x.ResourceUsages.Count == 0
            ).ToArray();

            Work[] foldersWitnChildren;
            // Moving children up can give a folder new children from a nested folder, so the pass
            // repeats until no selected folder has any children.
            do
            {
                foldersWitnChildren = folders
                    .Where(x => x.Get().Child().Hierarchy().LinkedWorks().Any())
                    .ToArray();

                foldersWitnChildren.ForEach(PropagateClearFolderHierarchyLinksToParents);
            } while (foldersWitnChildren.Length > 0);

            // The links from these folders to their own parents are removed last, after all
            // children were moved out.
            var foldersParentsLinks = folders.SelectMany(x => x.Get().Parent().Hierarchy().Links())
                .ToArray();
            foldersParentsLinks.ForEach(x => x.RemoveFromWorks());
        }

        /// <summary>
        /// Помещает очистку непрофитабельных связей, старая связь раскладывается на новые связи и работу посредника
        /// У папки ищутся входящие "плоские" работы и папка с выходящими "плоскими" работами, входящие плоские работы соединяет с папкой, а выходящие папку соединяет с выходящими
        /// Данное действие повторяется при создании новых связей
        /// </summary>
        /// <param name="allWorks">Все работы</param>
        /// <param name="minProfitOfAddWorkInLink">Минимальная профит для которой добавляется работа посредник</param>
        /// <param name="canPropagateHardLinks">Разрешено ли распространять связи с минимальной задержкой</param>
        /// <param name="statCalc">Калькулятор статистики</param>
        public static (Work[] AddedWorks, Dictionary<WorkLink, WorkLink> NewLinkToOldMap) PropagateFoldersLinksToChildren(IList<Work> allWorks, int minProfitOfAddWorkInLink, bool canPropagateHardLinks, PreparationStatisticCalculator statCalc)
        {
            (Work Work, WorkLink OldLink, WorkLink NewInLink, WorkLink NewOutLink)[] processedLinks = AddWorksForFolderToFolderLinks(allWorks, minProfitOfAddWorkInLink, canPropagateHardLinks, statCalc).ToArray();
            Dictionary<WorkLink, WorkLink> newLinkToOldMap = new Dictionary<WorkLink, WorkLink>();
            Work[] addedWorks = new Work[processedLinks.Length];
            for (int processedLinkI = 0; processedLinkI < processedLinks.Length; processedLinkI++)
            {
                (Work Work, WorkLink OldLink, WorkLink NewInLink, WorkLink NewOutLink) processedLink = processedLinks[processedLinkI];
                addedWorks[processedLinkI] = processedLink.Work;
                newLinkToOldMap.Add(processedLink.NewInLink, processedLink.OldLink);
                newLinkToOldMap.Add(processedLink.NewOutLink, processedLink.OldLink);
            }


            List<Work> folders = HierarchyHelper
                .GetRoots(
                    allWorks
                        .Where(x => x.IsFolder)
                        .ToArray(),
                    x => x.Guid,
                    x => x.Get().Child().Hierarchy().LinkedWorks()
                );

            // Folders are processed from the roots downwards, so a link pushed from a parent onto
            // a child folder is pushed again to that folder's own children on the next level.
            while (folders.Count > 0)
            {
                // Every propagated link is recorded against the link it replaces, which can itself
                // be a propagated or buffer link, so the map forms chains.
                folders.ForEach(x => PropagateFolderLinksToChildren(x, newLinkToOldMap));
                folders = folders
                    .SelectMany(x => x.Get().Child().Hierarchy().LinkedWorks())
                    .Where(x => x.IsFolder)
                    .ToList();
            }

            // Chains such as grandchild link to child link to original are collapsed so each
            // remaining key maps straight to an original link.
            CompressLinkReplacementMap(newLinkToOldMap);
            var allCurrentWorks = allWorks.Concat(addedWorks).ToArray();

            // Duplicates are only removed once all propagation is finished, because propagation
            // from several folders can give the same pair of works more than one link.
            RemoveDuplicateLinks(allCurrentWorks, newLinkToOldMap);
            RedunandLinkRemover.RemoveRedunantLinks(allCurrentWorks, newLinkToOldMap);

            // Buffers whose links were all removed as duplicates or redundant are no longer
            // reported as added works.
            addedWorks = addedWorks.Where(x => x.Get().Flat().Links().Any()).ToArray();

            return (addedWorks, newLinkToOldMap);
        }

        /// <summary>
        /// Находит связи, оба конца которых указывают на папки,
        /// к этим папкам внутрь необходимо добавить буферную работу.
        /// </summary>
        /// <param name="allWorks">Все текущие работы</param>
        /// <param name="minProfitOfAddWorkInLink">Минимальная профит для которой добавляется работа посредник</param>
        /// <param name="canPropagateHardLinks">Разрешено ли распространять связи с минимальной задержкой</param>
        /// <param name="statCalc">Калькулятор статистики</param>
        /// <returns>Возвращает созданные работы посредники, исходные связи, и связи, которые заменят исходные.</returns>
        private static IEnumerable<(Work Work, WorkLink OldLink, WorkLink NewInLink, WorkLink NewOutLink)> AddWorksForFolderToFolderLinks(IList<Work> allWorks, int minProfitOfAddWorkInLink, bool canPropagateHardLinks, PreparationStatisticCalculator statCalc)
        {
            WorkLink[] folderLinks = allWorks.SelectMany(x => ((Work.ILinkRequestFilter)x.Get().Flat()).Where(y => (y.MasterWork.IsFolder && y.SlaveWork.IsFolder)).Links()).Distinct().ToArray();
            if (statCalc != null)
            {
                statCalc.TotalFolderToFolderLinksCount = folderLinks.Length;
            }

            foreach (WorkLink folderLink in folderLinks)
            {
                // A folder link with a minimum delay is only accepted here when hard-link
                // propagation is allowed; otherwise the whole preparation stops with an exception.
                if (folderLink.MinDelay != null && !canPropagateHardLinks)
                {
                    throw new Exception();
                }
                int masterChildrenNBack = FlatLinkPropagation.GetWorksCountForFlatLinkPropagation(folderLink.MasterWork, folderLink.LinkType, FolderLinkDirection.FromFolder);
                int slaveChildrenNBack = FlatLinkPropagation.GetWorksCountForFlatLinkPropagation(folderLink.SlaveWork, folderLink.LinkType, FolderLinkDirection.ToFolder);
                // Without a buffer every propagated master child would link to every propagated
                // slave child, so the link count is the product of both sides.
                int mulManyToMany = masterChildrenNBack * slaveChildrenNBack;
                // With a buffer each side links only to the buffer, so the count becomes the sum
                // of both sides.
                int sumManyToOne = masterChildrenNBack + slaveChildrenNBack;
                // The buffer swaps the many-to-many links for many-to-one links on each side; with
                // 4 master and 5 slave children that is 20 links against 9, so the profit is 11.
                int profitLinkCountForAuxiliaryWork = mulManyToMany - sumManyToOne;

                // The comparison is strict, so a profit equal to the minimum still leaves the link
                // as it is and is only counted as ignored.
                if (profitLinkCountForAuxiliaryWork > minProfitOfAddWorkInLink)
                {
                    Work buffer = new Work(
                        TimeSpan.Zero,
                        string.Format(Texts.BufferWorkName, folderLink),
                        0,
                        Guid.NewGuid()
                    )
                    {
                        IsStartFixed = false,
                        StartTime = folderLink.MasterWork.EndTime
                    };
                    folderLink.MasterWork.Project?.AddWork(buffer);


                    WorkLink linkMasterToBufferDependencyWork = new WorkLink(folderLink.LinkType, folderLink.MasterWork, buffer, folderLink.MinDelay, Guid.NewGuid());

                    // Only the incoming link keeps the minimum delay, so the delay is counted once
                    // on the path through the buffer and not twice.
                    WorkLink linkBufferDependencyWorkToSlave = new WorkLink(folderLink.LinkType, buffer, folderLink.SlaveWork, null, Guid.NewGuid());


                    // The old link is detached before the replacements are attached, so the two
                    // folders are never joined both directly and through the buffer.
                    folderLink.RemoveFromWorks();
                    linkMasterToBufferDependencyWork.AddToWorks();
                    linkBufferDependencyWorkToSlave.AddToWorks();

                    // Because this is an iterator, each buffer is created only as the caller
                    // enumerates; the caller materializes the sequence at once so every
                    // replacement exists before folder links are pushed down.
                    yield return (buffer, folderLink, linkMasterToBufferDependencyWork, linkBufferDependencyWorkToSlave);
                    // This runs only after the caller asks for the next item, so an enumeration
                    // stopped early would skip the statistic for the last buffer.
                    statCalc?.AddLinkCountProfitForAuxiliaryWork(profitLinkCountForAuxiliaryWork);
                }
                else
                {
                    statCalc?.AddIgnoredLinkCountProfit(profitLinkCountForAuxiliaryWork);
                }
            }
        }

        #region private methods

        /// <summary>
        /// "Схлопывает" цепочки связей в словаре в которых изменена связь
        /// </summary>
        /// <param name="map">Карта связей</param>
        private static void CompressLinkReplacementMap(Dictionary<WorkLink, WorkLink> map)
        {
            bool isCompressed = true;
            // Локальное хранилище для удалённых ключей
            HashSet<WorkLink> linksForRemoceFromMap = new HashSet<WorkLink>();
            while (isCompressed)
            {
                isCompressed = false;
                foreach (KeyValuePair<WorkLink, WorkLink> keyValuePair in map.ToArray())
                {
                    WorkLink oldLink = keyValuePair.Value;
                    WorkLink newLink = keyValuePair.Key;
                    // When the value is itself a key, the chain is shortened by one step; the loop
                    // repeats until no value is also a key.
                    if (map.TryGetValue(oldLink, out WorkLink oldOldLink))
                    {
                        linksForRemoceFromMap.Add(oldLink);
                        isCompressed = true;
                        map[newLink] = oldOldLink;
                    }
                }
            }

            // Intermediate keys are removed only after the loop so that other chains can still be
            // followed through them while compressing.
            linksForRemoceFromMap.ForEach(x => map.Remove(x));
        }

        /// <summary>
        /// Удаляет дубликаты, сохраняя только одну необходимую связь
        /// </summary>
        /// <param name="allWorks">Все работы</param>
        /// <param name="newLinkToOldMap">Соответствие между новыми и старыми связями</param>
        private static void RemoveDuplicateLinks(Work[] allWorks, Dictionary<WorkLink, WorkLink> newLinkToOldMap)
        {
            // Для каждой связи проверяем, не существует ли ещё одной, у которой master и slave лежат в тех же работах
            var duplicateLinks = allWorks
                .SelectMany(x => x.Get().Links())
                .Concat(newLinkToOldMap.Keys)
                .Concat(newLinkToOldMap.Values)
                .Distinct(x => x.Guid)
                .Where(x => x.LinkType != WorkLinkType.ParentToChild)
                .Where(x => x.IsAddedToWorks())
                .GroupBy(GetLinkGroupKey)
                // Связи меду двумя работами дублируются
                .Select(x => (x.Key, Items: x.ToArray()))
                .Where(x => x.Items.Length > 1)
                .ToArray();
            // Each allowed pair of types is sorted so it can be compared directly with the sorted
            // types of a group.
            WorkLinkType[][] nornmalQuantityLinkType =
                new[] { new[] { WorkLinkType.StartToEnd, WorkLinkType.EndToEnd }, new[] { WorkLinkType.EndToStart, WorkLinkType.StartToStart } }.
                    Select(x => x.OrderBy(y => y).ToArray()).
                    ToArray();

            foreach (var pair in duplicateLinks)
            {
                WorkLink[] pairLinks = pair.Items;

                // Связи должны быть направлены одинаково
                if (pairLinks.GroupBy(x => (x.MasterWork.Guid, x.SlaveWork.Guid)).ToArray().Length != 1)
                {
                    continue;
                }

                // Связи с задержкой должны быть одного типа
                if (pairLinks.Where(x => x.MinDelay != null).GroupBy(x => x.LinkType).ToArray().Length > 1)
                {
                    continue;
                }

                TimeSpan[] minDelays = pairLinks.Select(x => x.MinDelay).Where(x => x != null).Select(x => x.Value).Distinct().ToArray();
                // Several different delays cannot be merged into one link, so such groups are left
                // unchanged.
                if (minDelays.Length > 1)
                {
                    continue;
                }

                if (minDelays.Length != 0)
                {
                    // Отрицательную задержку нельзя заменить связью без задержки
                    if (minDelays[0] < TimeSpan.Zero && pairLinks.Any(x => x.MinDelay == null))
                    {
                        continue;
                    }

                    // Оставляем только связи с задержкой
                    pairLinks = pairLinks.Where(x => x.MinDelay != null).ToArray();
                }

                WorkLinkType[] types = pairLinks.Select(x => x.LinkType).Distinct().OrderBy(x => x).ToArray();
                if (types.Length > 2)
                {
                    continue;
                }

                // Если осталось два типа, то проверяем, какие типы у нас есть
                if (types.Length > 1)
                {
                    if (!nornmalQuantityLinkType.Any(
                            x => types[0] == x[0] && types[1] == x[1]
                        ))
                    {
                        continue;
                    }

                    // After a type check passes, only links of a kept type stay as candidates; all
                    // others in the group are removed below.
                    pairLinks = pairLinks
                        .Where(x => x.LinkType is Model.Total.WorkLinkType.EndToStart or Model.Total.WorkLinkType.StartToEnd)
                        .ToArray();
                }

                // Удаление всех связей, кроме одной
                WorkLink root = pairLinks.First();

                // When a group has several candidates, a link that was not created by propagation
                // is kept so the original link survives.
                if (pairLinks.Length > 1)
                {
                    // Предпочитаем связь, существовавшую ранее, а не добавленную
                    WorkLink[] potentialRoot = pairLinks.Where(x => !newLinkToOldMap.ContainsKey(x)).ToArray();
                    if (potentialRoot.Length != 0)
                    {
                        root = potentialRoot.First();
                    }
                }

                // The full group is used here, not the filtered candidates, so every link other
                // than the chosen one is removed.
                pair.Items.Where(x => x != root).ForEach(x => x.RemoveFromWorks());
            }

            // Удаляем из карты связи, которые больше не добавлены в работы
            newLinkToOldMap
                .Keys
                .Where(x => !x.IsAddedToWorks())
                .ToArray()
                .ForEach(x => newLinkToOldMap.Remove(x));

            (Guid, Guid) GetLinkGroupKey(WorkLink link)
            {
                // The two works are sorted by Guid so that links in opposite directions between
                // the same works fall into one group.
                var nodes = link.Select(x => x.Guid).OrderBy(x => x).ToArray();
                return (nodes[0], nodes[1]);
            }
        }

        /// <summary>
        /// Переносит дочерние работы папки в родительскую папку,
        /// удаляя связи папки с её дочерними работами.
        /// </summary>
        /// <param name="folder">Папка, дочерние работы которой переносятся в родительскую папку</param>
        private static void PropagateClearFolderHierarchyLinksToParents(Work folder)
        {
            // A folder with no parent loses its child links without replacement, so its children
            // become roots.
            Work parent = folder.Get().Parent().Hierarchy().LinkedWorks().SingleOrDefault();
            var childrenLinks = folder.Get().Child().Hierarchy().Links().ToArray();
            if (parent != null)
            {
                childrenLinks
                    .Select(x => new WorkLink(WorkLinkType.ParentToChild, parent, x.SlaveWork, null, Guid.NewGuid()))
                    .ForEach(x => x.AddToWorks());
            }

            childrenLinks.ForEach(x => x.RemoveFromWorks());
        }

        private static void PropagateFolderLinksToChildren(Work parent, Dictionary<WorkLink, WorkLink> newLinksToOldMap)
        {
            parent.Get().Flat().Links().ToArray().ForEach(x => PropagateFolderLinkToChildren(parent, x, newLinksToOldMap));
        }

        private static void PropagateFolderLinkToChildren(Work parent, WorkLink link, Dictionary<WorkLink, WorkLink> newLinksToOldMap)
        {
            Work[] parentsChildren = parent.Get().Child().Hierarchy().LinkedWorks().ToArray();
            // An exception is thrown when the link does not touch this folder at either end.
            FolderLinkDirection linkDirection = GetLinkDirection(parent, link);
            FlatLinkPropagation.GetWorksForFlatLinkPropagation(parentsChildren, link.LinkType, linkDirection)
                .ForEach(x => PropagateFolderLinkToChild(x, link, linkDirection, newLinksToOldMap));
            // The folder link is removed after the child links are made, so only the children
            // carry the dependency afterwards.
            link.RemoveFromWorks();
        }

        private static void PropagateFolderLinkToChild(Work child, WorkLink link, FolderLinkDirection direction, Dictionary<WorkLink, WorkLink> newLinksToOldMap)
        {
            WorkLink propagatedLink = direction switch
            {
                FolderLinkDirection.ToFolder => new WorkLink(link.LinkType, link.MasterWork, child, link.MinDelay, Guid.NewGuid()),
                FolderLinkDirection.FromFolder => new WorkLink(link.LinkType, child, link.SlaveWork, link.MinDelay, Guid.NewGuid()),
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null),
            };
            propagatedLink.AddToWorks();
            // Add throws when the same propagated link is recorded twice, but every propagated
            // link gets a new Guid.
            newLinksToOldMap.Add(propagatedLink, link);
        }

        #endregion
        #endregion
    }
}
