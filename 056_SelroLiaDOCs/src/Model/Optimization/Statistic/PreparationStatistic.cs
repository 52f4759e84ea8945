/*
 * Collects summary statistics about the preparation stage and freezes them into a read-only
 * report. PreparationStatisticCalculator is the mutable side: callers assign plain integer
 * counters directly and feed per-item samples through its Add methods. Each Add method appends to
 * one or two SequenceStatisticCalculator instances, and AddGroup walks a hierarchy group down
 * through its soft, hard and start-to-start subgroups and its folders. GetStatistic turns every
 * sampler into a SequenceStatistic and hands them, with the counters, to the PreparationStatistic
 * constructor, which only stores them. Samples are never removed, so each GetStatistic call
 * reports everything added so far.
 */
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Statistic
{
    /// <summary>
    /// Immutable report: every property is get-only and assigned once in the constructor, and the
    /// SequenceStatistic values it holds have only readonly fields. A report therefore stays as it
    /// was even if the calculator keeps collecting afterwards.
    /// </summary>
    public class PreparationStatistic
    {
        /// <summary>
        /// Arguments are matched by position only, and many share a type, so swapping two int or
        /// two SequenceStatistic arguments still compiles. The parameter order also differs from
        /// the property order: auxiliaryWorksLinkCountProfit comes before ignoredLinkCountProfit,
        /// and auxiliaryResourceUsageCount and removedResourceCount come before the before and
        /// after resource counts. Any change to this list must be mirrored in
        /// PreparationStatisticCalculator.GetStatistic.
        /// </summary>
        public PreparationStatistic(
            int auxiliaryWorkCount,
            int removedWorkCount,
            int totalFolderToFolderLinksCount,
            SequenceStatistic auxiliaryWorksLinkCountProfit,
            SequenceStatistic ignoredLinkCountProfit,
            int folderWithResources,
            SequenceStatistic hGroupWorkCount,
            SequenceStatistic hGroupSoftGroupCount,
            SequenceStatistic hGroupFolderCount,
            SequenceStatistic hGroupFolderSize,
            SequenceStatistic softGroupWorkCount,
            SequenceStatistic softGroupTotalHardGroupCount,
            SequenceStatistic softGroupHardGroupCount,
            SequenceStatistic softGroupRootCount,
            SequenceStatistic softGroupSingleWorkCount,
            SequenceStatistic hardGroupWorkCount,
            SequenceStatistic hardGroupSsGroupCount,
            SequenceStatistic hardGroupEsLinkCount,
            SequenceStatistic ssHardGroupWorkCount,
            SequenceStatistic ssHardGroupSharedResourcesCount,
            SequenceStatistic resourceHierarchyChildsCount,
            SequenceStatistic resourceHierarchyParentsCount,
            SequenceStatistic resourceWithParallelParentsParentsCount,
            SequenceStatistic resourceAdditionalUsagesCount,
            int auxiliaryResourceUsageCount,
            int removedResourceCount,
            int resourceCountBeforePreparation,
            int resourceCountAfterPreparation,
            SequenceStatistic workAddedForRangeLinks,
            SequenceStatistic linksAddedForRangeLinks,
            SequenceStatistic linksAddedForSoftEsLinks,
            SequenceStatistic worksAddedForSoftEsLinks,
            int startToEndLinkReplacedCount,
            int endToEndLinkReplacedCount)
        {
            AuxiliaryWorkCount = auxiliaryWorkCount;
            RemovedWorkCount = removedWorkCount;
            TotalFolderToFolderLinksCount = totalFolderToFolderLinksCount;
            AuxiliaryWorksLinkCountProfit = auxiliaryWorksLinkCountProfit;
            IgnoredLinkCountProfit = ignoredLinkCountProfit;
            FolderWithResources = folderWithResources;
            HGroupWorkCount = hGroupWorkCount;
            HGroupSoftGroupCount = hGroupSoftGroupCount;
            HGroupFolderCount = hGroupFolderCount;
            HGroupFolderSize = hGroupFolderSize;
            SoftGroupWorkCount = softGroupWorkCount;
            SoftGroupTotalHardGroupCount = softGroupTotalHardGroupCount;
            SoftGroupHardGroupCount = softGroupHardGroupCount;
            SoftGroupRootCount = softGroupRootCount;
            SoftGroupSingleWorkCount = softGroupSingleWorkCount;
            HardGroupWorkCount = hardGroupWorkCount;
            HardGroupSsGroupCount = hardGroupSsGroupCount;
            HardGroupEsLinkCount = hardGroupEsLinkCount;
            SsHardGroupWorkCount = ssHardGroupWorkCount;
            SsHardGroupSharedResourcesCount = ssHardGroupSharedResourcesCount;

            ResourceHierarchyChildsCount = resourceHierarchyChildsCount;
            ResourceHierarchyParentsCount = resourceHierarchyParentsCount;
            ResourceWithParallelParentsParentsCount = resourceWithParallelParentsParentsCount;
            ResourceAdditionalUsagesCount = resourceAdditionalUsagesCount;
            AuxiliaryResourceUsageCount = auxiliaryResourceUsageCount;
            RemovedResourceCount = removedResourceCount;
            ResourceCountBeforePreparation = resourceCountBeforePreparation;
            ResourceCountAfterPreparation = resourceCountAfterPreparation;

            WorkAddedForRangeLinks = workAddedForRangeLinks;
            LinksAddedForRangeLinks = linksAddedForRangeLinks;
            LinksAddedForSoftEsLinks = linksAddedForSoftEsLinks;
            WorksAddedForSoftEsLinks = worksAddedForSoftEsLinks;
            StartToEndLinkReplacedCount = startToEndLinkReplacedCount;
            EndToEndLinkReplacedCount = endToEndLinkReplacedCount;
        }

        /// <summary>
        /// Количество добавленных работ-заглушек
        /// </summary>
        public int AuxiliaryWorkCount { get; }

        /// <summary>
        /// Количество удаленных "неправильных" работ
        /// </summary>
        public int RemovedWorkCount { get; }

        /// <summary>
        /// Количество пар работ "папка-папка"
        /// </summary>
        public int TotalFolderToFolderLinksCount { get; }

        /// <summary>
        /// Количество папок с ресурсами
        /// </summary>
        public int FolderWithResources { get; }

        /// <summary>
        /// Статистика прибыли по работам на "стыках" групп (плюс - лишние связи, минус - добавленные связи)
        /// </summary>
        public SequenceStatistic AuxiliaryWorksLinkCountProfit { get; }

        /// <summary>
        /// Статистика прибыли на связях, отмеченных стрелкой "вниз" (минус - связи, добавленные вдоль этй связи)
        /// </summary>
		public SequenceStatistic IgnoredLinkCountProfit { get; }

        /// <summary>
        /// Статистика размера HGroup.
        /// </summary>
        public SequenceStatistic HGroupWorkCount { get; }

        /// <summary>
        /// Статистика количества SoftGroup в HGroup
        /// </summary>
        public SequenceStatistic HGroupSoftGroupCount { get; }

        /// <summary>
        /// Статистика количества папок в HGroup
        /// </summary>
        public SequenceStatistic HGroupFolderCount { get; }

        /// <summary>
        /// Статистика размера папок
        /// </summary>
        public SequenceStatistic HGroupFolderSize { get; }

        /// <summary>
        /// Статистика размера SoftGroup.
        /// </summary>
        public SequenceStatistic SoftGroupWorkCount { get; }

        /// <summary>
        /// Статистика количества "потенциальных" HardGroup в SoftGroup
        /// </summary>
        public SequenceStatistic SoftGroupTotalHardGroupCount { get; }

        /// <summary>
        /// Статистика количества HardGroup в SoftGroup
        /// </summary>
        public SequenceStatistic SoftGroupHardGroupCount { get; }

        /// <summary>
        /// Статистика количества корней в SoftGroup.
        /// </summary>
        public SequenceStatistic SoftGroupRootCount { get; }

        /// <summary>
        /// Статистика количества одиночных работ в SoftGroup
        /// </summary>
        public SequenceStatistic SoftGroupSingleWorkCount { get; }

        /// <summary>
        /// Статистика размера HardGroup.
        /// </summary>
        public SequenceStatistic HardGroupWorkCount { get; }

        /// <summary>
        /// Статистика количества SsGroup в HardGroup.
        /// </summary>
        public SequenceStatistic HardGroupSsGroupCount { get; }

        /// <summary>
        /// Статистика количества жестких ES-связей в HardGroup.
        /// </summary>
        public SequenceStatistic HardGroupEsLinkCount { get; }

        /// <summary>
        /// Статистика количество работ в SsGroup.
        /// </summary>
        public SequenceStatistic SsHardGroupWorkCount { get; }

        /// <summary>
        /// Статистика количества общих ресурсов в SsGroup.
        /// </summary>
        public SequenceStatistic SsHardGroupSharedResourcesCount { get; }

        /// <summary>
        /// Статистика количества детей в иерархии ресурсов
        /// </summary>
        public SequenceStatistic ResourceHierarchyChildsCount { get; }

        /// <summary>
        /// Статистика количества родителей в иерархии ресурсов
        /// </summary>
        public SequenceStatistic ResourceHierarchyParentsCount { get; }

        /// <summary>
        /// Статистика количества путей до родителей ресурсов, имеющих паралелльные пути до дедушек
        /// </summary>
        public SequenceStatistic ResourceWithParallelParentsParentsCount { get; }

        /// <summary>
        /// Статистика количества дополнительных использований ресурса
        /// </summary>
        public SequenceStatistic ResourceAdditionalUsagesCount { get; }

        /// <summary>
        /// Статистика количества работ добавленных для обработки конфликтов с RangeLinks
        /// </summary>
        public SequenceStatistic WorkAddedForRangeLinks { get; }

        /// <summary>
        /// Статистика количества добавленных ограничений для обработки конфликтов с RangeLinks
        /// </summary>
        public SequenceStatistic LinksAddedForRangeLinks { get; }

        /// <summary>
        /// Статистика количества добавленных ограничений для обработки конфликтов с EsSoftLinks
        /// </summary>
        public SequenceStatistic LinksAddedForSoftEsLinks { get; }

        /// <summary>
        /// Статистика количества работ добавленных для обработки конфликтов с EsSoftLinks
        /// </summary>
        public SequenceStatistic WorksAddedForSoftEsLinks { get; }

        /// <summary>
        /// Количество ресурсов до обработки
        /// </summary>
        public int ResourceCountBeforePreparation { get; }

        /// <summary>
        /// Количество ресурсов после обработки
        /// </summary>
        public int ResourceCountAfterPreparation { get; }

        /// <summary>
        /// Количество дополнительных (вспомогательных) использований ресурсов добавленных в иерархии ресурсов
        /// </summary>
        public int AuxiliaryResourceUsageCount { get; }

        /// <summary>
        /// Количество удаленных ресурсов
        /// </summary>
        public int RemovedResourceCount { get; }

        /// <summary>
        /// Количество связей типа SF, которые были заменены на SS + FF
        /// </summary>
        public int StartToEndLinkReplacedCount { get; }

        /// <summary>
        /// Количество связей типа FF, которые были заменены на SS или FF + SS + FF
        /// </summary>
        public int EndToEndLinkReplacedCount { get; }
    }

    /// <summary>
    /// Mutable accumulator behind PreparationStatistic. It keeps no reference to the model, only
    /// the numbers handed to it, and it has no locking around its lists, so it expects calls from
    /// one thread at a time.
    /// </summary>
    internal class PreparationStatisticCalculator
    {
        /// <summary>
        /// The integer counters are settable properties that callers assign or increment directly;
        /// GetStatistic copies whatever values they hold at that moment. All of them start at zero,
        /// including AuxiliaryResourceUsageCount, which has no initializer but defaults to zero as
        /// an int.
        /// </summary>
        public int AuxiliaryWorkCount { get; set; } = 0;

        public int RemovedWorkCount { get; set; } = 0;

        public int TotalFolderToFolderLinksCount { get; set; } = 0;

        public int FolderWithResources { get; set; } = 0;

        public int AuxiliaryResourceUsageCount { get; set; }

        /// <summary>
        /// The before and after resource counts are reported as they are and also subtracted in
        /// GetStatistic to give the removed-resource count. Both should therefore be set before the
        /// report is taken.
        /// </summary>
        public int ResourceCountBeforePreparation { get; set; } = 0;

        public int ResourceCountAfterPreparation { get; set; } = 0;

        public int StartToEndLinkReplacedCount { get; set; } = 0;

        public int EndToEndLinkReplacedCount { get; set; } = 0;

        /// <summary>
        /// There is one sampler per reported distribution, and each keeps every value passed to it.
        /// Only the flags chosen in GetStatistic decide whether a sampler's count and sum appear in
        /// the text output.
        /// </summary>
        private readonly SequenceStatisticCalculator _ignoredProfitCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _auxiliaryWorkProfitCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _hGroupWorkCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _hGroupSoftGroupCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _hGroupFolderCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _hGroupFolderSizeCalculator = new SequenceStatisticCalculator();

        private readonly SequenceStatisticCalculator _softGroupWorkCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _softGroupTotalHardGroupCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _softGroupHardGroupCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _softGroupRootCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _softGroupSingleWorkCountCalculator = new SequenceStatisticCalculator();

        private readonly SequenceStatisticCalculator _hardGroupWorkCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _hardGroupSsGroupCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _hardGroupEsLinkCountCalculator = new SequenceStatisticCalculator();

        private readonly SequenceStatisticCalculator _ssHardGroupWorkCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _ssHardGroupSharedResourcesCountCalculator = new SequenceStatisticCalculator();

        private readonly SequenceStatisticCalculator _resourceHierarchyChildsCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _resourceHierarchyParentsCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _resourceWithParallelParentsParentsCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _resourceAdditionalUsagesCountCalculator = new SequenceStatisticCalculator();

        private readonly SequenceStatisticCalculator _workAddedForRangeLinksCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _linksAddedForRangeLinksCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _linksAddedForSoftEsLinksCountCalculator = new SequenceStatisticCalculator();
        private readonly SequenceStatisticCalculator _worksAddedForSoftEsLinksCountCalculator = new SequenceStatisticCalculator();

        /// <summary>
        /// One call per soft ES link replacement adds one sample to the link distribution and one
        /// to the work distribution. The two distributions therefore always hold the same number of
        /// values.
        /// </summary>
        public void AddSoftEsLinkReplacement(int workCount, int linkCount)
        {
            _linksAddedForSoftEsLinksCountCalculator.Add(linkCount);
            _worksAddedForSoftEsLinksCountCalculator.Add(workCount);
        }

        /// <summary>
        /// Same pairing as AddSoftEsLinkReplacement but for range-link conflicts: each call adds
        /// one work sample and one link sample.
        /// </summary>
        public void AddRangeReplacement(int workCount, int linkCount)
        {
            _workAddedForRangeLinksCountCalculator.Add(workCount);
            _linksAddedForRangeLinksCountCalculator.Add(linkCount);
        }

        /// <summary>
        /// Samples the sizes of the resource's Childs and Parents collections at call time; later
        /// changes to the resource are not reflected.
        /// </summary>
        public void AddResource(Resource resource)
        {
            _resourceHierarchyChildsCountCalculator.Add(resource.Childs.Count);
            _resourceHierarchyParentsCountCalculator.Add(resource.Parents.Count);
        }

        /// <summary>
        /// The count is stored as one sample exactly as given, including zero.
        /// </summary>
        public void AddResourceAdditionalUsagesCount(int count)
        {
            _resourceAdditionalUsagesCountCalculator.Add(count);
        }

        /// <summary>
        /// Each call adds one sample, so the distribution's count equals the number of calls.
        /// </summary>
        public void AddResourceWithParallelParentPaths(int parallelPathCount)
        {
            _resourceWithParallelParentsParentsCountCalculator.Add(parallelPathCount);
        }

        /// <summary>
        /// Profit samples may be negative. GetStatistic reports this distribution and the
        /// auxiliary-work one with their sums, so profits of 3, -1 and 2 show a net total of 4 next
        /// to the minimum, average and maximum.
        /// </summary>
        public void AddIgnoredLinkCountProfit(int profit)
        {
            _ignoredProfitCalculator.Add(profit);
        }

        /// <summary>
        /// Same as AddIgnoredLinkCountProfit but for the auxiliary-work distribution; one sample
        /// per call, sign kept.
        /// </summary>
        public void AddLinkCountProfitForAuxiliaryWork(int profit)
        {
            _auxiliaryWorkProfitCalculator.Add(profit);
        }

        /// <summary>
        /// Public entry point of the group walk. It samples the hierarchy group's work count, its
        /// number of soft groups and its number of folders, then descends into every folder and
        /// soft group. Each call adds samples, so passing the same group twice counts it twice.
        /// </summary>
        public void AddGroup(HierarchyWorkLinkGroupInfo group)
        {
            _hGroupWorkCountCalculator.Add(group.Count());
            _hGroupSoftGroupCountCalculator.Add(group.Groups.Count);
            _hGroupFolderCountCalculator.Add(group.Folders.Count);
            // Each folder contributes one sample to the folder-size distribution through
            // AddFolder.
            group.Folders.ForEach(AddFolder);
            // The method group resolves to the private SoftWorkLinkGroupInfo overload by element
            // type, and that overload descends further into hard and start-to-start groups.
            group.Groups.ForEach(AddGroup);
        }

        /// <summary>
        /// Soft-group level of the walk. It records five distributions for the group, then descends
        /// into some of its hard groups.
        /// </summary>
        private void AddGroup(SoftWorkLinkGroupInfo group)
        {
            _softGroupWorkCountCalculator.Add(group.Count());
            _softGroupTotalHardGroupCountCalculator.Add(group.HardWorkGroups.Count);
            // The total uses the full HardWorkGroups count, while this sampler subtracts the
            // single-work count from it. For example, 5 hard groups with 2 single works record 5
            // in the total distribution and 3 here.
            _softGroupHardGroupCountCalculator.Add(group.HardWorkGroups.Count - group.SingleWorks.Count);
            _softGroupRootCountCalculator.Add(group.Roots.Count);
            _softGroupSingleWorkCountCalculator.Add(group.SingleWorks.Count);
            // Descends only into the hard groups that group.GetGroup does not return for any
            // single work. The groups GetGroup returns for single works therefore add nothing to
            // the hard-group and start-to-start distributions.
            group.HardWorkGroups.Except(group.SingleWorks.Select(group.GetGroup)).ForEach(AddGroup);
        }

        /// <summary>
        /// Hard-group level: samples the work count, the number of start-to-start subgroups and the
        /// number of hard ES links, then visits each start-to-start group.
        /// </summary>
        private void AddGroup(HardWorkLinkGroupInfo group)
        {
            _hardGroupWorkCountCalculator.Add(group.Count());
            _hardGroupSsGroupCountCalculator.Add(group.StartToStartWorkGroups.Count);
            _hardGroupEsLinkCountCalculator.Add(group.EsHardLinks.Count);
            group.StartToStartWorkGroups.ForEach(AddGroup);
        }

        /// <summary>
        /// Leaf of the walk: records only the work count and the shared-resource count, with no
        /// further descent.
        /// </summary>
        private void AddGroup(HardStartToStartWorkLinkGroupInfo group)
        {
            _ssHardGroupWorkCountCalculator.Add(group.Works.Count);
            _ssHardGroupSharedResourcesCountCalculator.Add(group.SharedResources.Count);
        }

        /// <summary>
        /// A folder's size is the number of works collected by FlattenManyUnique from the folder
        /// through Get().Child().Hierarchy().LinkedWorks(), kept unique by Guid, with the folder
        /// itself passed to Except.
        /// </summary>
        private void AddFolder(Work folder)
        {
            var linkedWorks = folder.FlattenManyUnique(y => y.Get().Child().Hierarchy().LinkedWorks(), y => y.Guid).Except(folder);
            _hGroupFolderSizeCalculator.Add(linkedWorks.Count());
        }

        /// <summary>
        /// Builds a new snapshot each time it is called, so it can be called repeatedly; every call
        /// covers all samples collected so far.
        /// </summary>
        public PreparationStatistic GetStatistic()
        {
            // Profit distributions are reported with sums but without counts, range and soft ES
            // distributions with both count and sum, and all others with neither. Removed
            // resources are computed as before minus after, so 120 and 100 give 20. Nothing clamps
            // this difference, so an after-count larger than the before-count yields a negative
            // number.
            return new PreparationStatistic(
                AuxiliaryWorkCount,
                RemovedWorkCount, 
                TotalFolderToFolderLinksCount,
                _auxiliaryWorkProfitCalculator.GetStatistic(useCount: false, useSum: true),
                _ignoredProfitCalculator.GetStatistic(useCount: false, useSum: true),
                FolderWithResources,
                _hGroupWorkCountCalculator.GetStatistic(useCount: false, useSum: false),
                _hGroupSoftGroupCountCalculator.GetStatistic(useCount: false, useSum: false),
                _hGroupFolderCountCalculator.GetStatistic(useCount: false, useSum: false),
                _hGroupFolderSizeCalculator.GetStatistic(useCount: false, useSum: false),
                _softGroupWorkCountCalculator.GetStatistic(useCount: false, useSum: false),
                _softGroupTotalHardGroupCountCalculator.GetStatistic(useCount: false, useSum: false),
                _softGroupHardGroupCountCalculator.GetStatistic(useCount: false, useSum: false),
                _softGroupRootCountCalculator.GetStatistic(useCount: false, useSum: false),
                _softGroupSingleWorkCountCalculator.GetStatistic(useCount: false, useSum: false),
                _hardGroupWorkCountCalculator.GetStatistic(useCount: false, useSum: false),
                _hardGroupSsGroupCountCalculator.GetStatistic(useCount: false, useSum: false),
                _hardGroupEsLinkCountCalculator.GetStatistic(useCount: false, useSum: false),
                _ssHardGroupWorkCountCalculator.GetStatistic(useCount: false, useSum: false),
                _ssHardGroupSharedResourcesCountCalculator.GetStatistic(useCount: false, useSum: false),
                _resourceHierarchyChildsCountCalculator.GetStatistic(useCount: false, useSum: false),
                _resourceHierarchyParentsCountCalculator.GetStatistic(useCount: false, useSum: false),
                _resourceWithParallelParentsParentsCountCalculator.GetStatistic(useCount: false, useSum: false),
                _resourceAdditionalUsagesCountCalculator.GetStatistic(useCount: false, useSum: false),
                AuxiliaryResourceUsageCount,
                ResourceCountBeforePreparation - ResourceCountAfterPreparation,
                ResourceCountBeforePreparation,
                ResourceCountAfterPreparation,
                _workAddedForRangeLinksCountCalculator.GetStatistic(useCount: true, useSum: true),
                _linksAddedForRangeLinksCountCalculator.GetStatistic(useCount: true, useSum: true),
                _linksAddedForSoftEsLinksCountCalculator.GetStatistic(useCount: true, useSum: true),
                _worksAddedForSoftEsLinksCountCalculator.GetStatistic(useCount: true, useSum: true),
                StartToEndLinkReplacedCount,
                EndToEndLinkReplacedCount);
        }
    }
}
