/*
 * Computes how much of a resource is used over a time interval and moves schedule dates according
 * to resource load. GetValue gathers the resource usages of a resource subtree and a project
 * subtree for one planning category. It sums them through the GetValueForInterval overloads, which
 * prorate each usage by the work hours that CalcWorkTime finds inside the requested interval.
 * Overdraft and downtime come from comparing that sum with the resource's own work time.
 * CalcWorkTime walks the resource hierarchy level by level, narrowing the interval at each
 * parent-child link and multiplying the links' incoming numbers before adding leaf calendar hours.
 * The date methods group fixed-number usages by Index, chain the groups so each starts where the
 * previous one ended, and pass each group to DateByResourceCalculator with the shared
 * _fillStatistic; CorrectResourceUsagesOrder and CorrectResourceUsagesIndexes write dates or
 * renumbered indexes back inside one save set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.PlanningCategories;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.ResourcesUsed.Cache;
using SelroLia.DOCs.Model.ResourcesUsed.Messages;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.UsedResource;
using SelroLia.DOCs.Model.WorkTime;
using SelroLia.DOCs.References.CalendarChanges;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;
using DateByResourceCalculator = SelroLia.DOCs.Model.ResourcesUsed.DateByResourceCalculator;
using TimeFillStatisticStorage = SelroLia.DOCs.Model.Optimization.Common.TimeFillStatisticStorage;
// ReSharper disable CheckNamespace

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Класс, реализующий логику подсчета ресурса по объекту использования ресурса или ресурсу.
    /// </summary>
    internal sealed partial class ResourceUsageCalculator
    {
        #region Fields

        private readonly ProjectsService _projectsService;

        private readonly WorkTimeManagementService _workTimeManagementService;

        /// <summary>
        /// CalcWorkTime returns 0 for any resource this helper reports as locked.
        /// </summary>
        private readonly UsedResourceUpdateHelper _usedResourceUpdateHelper;

        /// <summary>
        /// Supplies the limit interval and the incoming number for a parent-child resource pair;
        /// CalcWorkTime relies on both.
        /// </summary>
        private readonly HierarchyLinkIntervalService _hierarchyLinkIntervalService;

        private readonly GroupsService _groupsService;

        private readonly ResourcesStorage _resourcesStorage;

        /// <summary>
        /// Membership here decides how CalcWorkTimeWithCheckingChanges resolves a usage's resource:
        /// through the relation storage when the usage is contained, through the usage's own link
        /// otherwise.
        /// </summary>
        private readonly UsedResourcesStorage _usedResourcesStorage;

        /// <summary>
        /// Maps a resource usage to its resource or resource id; most interval calculations return
        /// 0 when it yields no resource.
        /// </summary>
        private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;

        /// <summary>
        /// Resource links are loaded from this reference in CalcWorkTimeWithCheckingChanges, and
        /// its connection and storage select the system planning category in the obsolete GetValue.
        /// </summary>
        private readonly Reference _projectResourcesReference;

        /// <summary>
        /// One statistics store per calculator instance, passed to every DateByResourceCalculator
        /// call, so all date calculations made through this object share it.
        /// </summary>
        private readonly TimeFillStatisticStorage _fillStatistic = new TimeFillStatisticStorage();
        #endregion

        #region Struct ResourceInterval

        private partial struct ResourceInterval : IEquatable<ResourceInterval>
        {
            #region Properties

            /// <summary>
            /// One pending node of the breadth-first walk in CalcWorkTime: the resource still to
            /// expand or to measure.
            /// </summary>
            public readonly ProjectResourcesReferenceObject Resource;

            /// <summary>
            /// Interval already narrowed by every hierarchy link on the path from the starting
            /// resource down to Resource.
            /// </summary>
            public readonly TimeInterval Interval;

            /// <summary>
            /// Product of the incoming numbers along that path; the starting resource carries 1, so
            /// a child linked with 2 under a parent carrying 3 gets 6.
            /// </summary>
            public readonly double IncomingNumber;
            #endregion

            #region Constructor

            public ResourceInterval(ProjectResourcesReferenceObject resource, TimeInterval interval, double incomingNumber)
            {
                Resource = resource;
                Interval = interval;
                IncomingNumber = incomingNumber;
            }
            #endregion

            #region Comparators

            /// <summary>
            /// Any object that is not a ResourceInterval is unequal; otherwise the typed Equals
            /// decides.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ResourceInterval)
                {
                    var i = (ResourceInterval)obj;
                    return Equals(i);
                }
                return false;
            }

            /// <summary>
            /// Equal only when the resource (compared with static object.Equals), the interval and
            /// the incoming number all match; the number is compared exactly, with no tolerance.
            /// </summary>
            public bool Equals(ResourceInterval other)
            {
                return Equals(Resource, other.Resource) && Interval.Equals(other.Interval) && IncomingNumber.Equals(other.IncomingNumber);
            }

            /// <summary>
            /// Combines the same three parts that Equals compares, using the multiplier 397 and
            /// XOR; a null resource contributes 0.
            /// </summary>
            public override int GetHashCode()
            {
                return ((Resource?.GetHashCode() ?? 0) * 397 ^ Interval.GetHashCode()) * 397 ^ IncomingNumber.GetHashCode();
            }

            public static bool operator ==(ResourceInterval left, ResourceInterval right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(ResourceInterval left, ResourceInterval right)
            {
                return !left.Equals(right);
            }
            #endregion
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the services and storages; nothing is loaded or computed until a calculation
        /// method is called.
        /// </summary>
        public ResourceUsageCalculator(ProjectsService projectsService, WorkTimeManagementService workTimeManagementService, UsedResourceUpdateHelper usedResourceUpdateHelper, HierarchyLinkIntervalService hierarchyLinkIntervalService, GroupsService groupsService, ResourcesStorage resourcesStorage, UsedResourcesStorage usedResourcesStorage, ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage, Reference projectResourcesReference)
        {
            _projectsService = projectsService;
            _workTimeManagementService = workTimeManagementService;
            _usedResourceUpdateHelper = usedResourceUpdateHelper;
            _hierarchyLinkIntervalService = hierarchyLinkIntervalService;
            _groupsService = groupsService;
            _resourcesStorage = resourcesStorage;
            _usedResourcesStorage = usedResourcesStorage;
            _resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
            _projectResourcesReference = projectResourcesReference;
        }
        #endregion

        /// <summary>
        /// Подсчитывает объем данной категории для ресурса за интервал времени, с учетом ресурсов в иерархии ресурсов и проектных ресурсов в иерархии проектов.
        /// </summary>
        [Obsolete(@"Use GetValue(.., PlanningCategory category, ...)")]
        public double GetValue(ProjectResourcesReferenceObject resource, ReferenceObject project, DateTime start, DateTime end, ChartResourceEntity entity, CancellationToken ct, bool withResourceChildren = true, bool withProjectChildren = true)
        {
            // The entity's IsActual flag selects which system planning category is looked up in
            // the project resources storage; the category overload then does all the work.
            var category = PlanningCategoriesHelper.GetSystemCategory(entity.IsActual(), _projectResourcesReference.Connection, _projectResourcesReference.FindStorageInReference());

            return GetValue(resource, project, start, end, category, ct, withResourceChildren, withProjectChildren);
        }

        /// <summary>
        /// Подсчитывает объем данной категории для ресурса за интервал времени, с учетом ресурсов в иерархии ресурсов и проектных ресурсов в иерархии проектов.
        /// Если категория "рабочее время", не учитывает ресурсы и проекты в распределении, а подсчитывает объем по подразделению. Что является более гибким решением.
        /// </summary>
        /// <remarks>
        /// Параметр withResourceChildren = false используется для подсчета использования по расценкам ресурсов
        /// Параметр withProjectChildren = false используется для подсчета использования по расценкам проектов
        /// </remarks>
        public double GetValue(ProjectResourcesReferenceObject resource, ReferenceObject project, DateTime start, DateTime end, PlanningCategory category, CancellationToken ct, bool withResourceChildren = true, bool withProjectChildren = true)
        {
            //если категория является рабочим временем, то уже не важно, какая загрузка, но как был проинициализирован ресурс.
            if (category.IsWorktimeFund())
            {
                // The work-time fund ignores usages and projects entirely: the result is the
                // resource's calendar hours, summed over its children and weighted by incoming
                // numbers.
                return CalcWorkTime(resource, start, end, ct);
            }

            //Получаем подразделение.
            resource = _resourcesStorage.GetResourceOrDefault(resource);

            // When withResourceChildren is true, the id set holds every descendant loaded
            // recursively; otherwise it starts empty.
            var rIds = withResourceChildren ? new HashSet<int>(((ReferenceObject)resource).Children.RecursiveLoad().Select(r => r.SystemFields.Id)) : new HashSet<int>();

            // The resource itself is always added, so with withResourceChildren false only usages
            // of exactly this resource count; the HashSet makes a duplicate id harmless.
            rIds.Add(((ReferenceObject)resource).SystemFields.Id);

            //Получаем проект.
            project = _projectsService.GetOrDefaultProject(project);

            // The same rule applies to projects: the whole project subtree or, with
            // withProjectChildren false, only the project.
            var pIds = withProjectChildren ? new HashSet<int>(project.Children.RecursiveLoad().Select(p => p.SystemFields.Id)) : new HashSet<int>();

            pIds.Add(project.SystemFields.Id);

            //пренадлежащие проектам.
            var resourcesUsed = _projectsService.GetRuByProjectsId(pIds).Where(ru => rIds.Contains(_resourceUsedResourceRelationStorage.GetResourceIdByRU(ru)) && (ReferenceObject)ru.StoragePlanningCategory == (ReferenceObject)category).ToList();

            // The usages summed here belong to the collected projects, have a resource id (taken
            // from the relation storage) in the resource id set, and have this category as their
            // storage planning category, compared as ReferenceObject.
            var value = GetValueForInterval(resourcesUsed, start, end, ct);

            // Overdraft is the usage above the resource's work time, clipped at zero: 50 hours
            // used against 40 available gives 10, and 30 against 40 gives 0.
            if (category.IsOverdraft())
            {
                var worktime = CalcWorkTime(resource, start, end, ct);
                // A zero work time yields 0 rather than the whole usage, so a resource with no
                // calendar hours in the interval reports no overdraft.
                var overdraft = Math.Abs(worktime) > double.Epsilon ? value - worktime : 0;
                return overdraft > 0 ? overdraft : 0;
            }

            // Downtime is the unused part of the work time, clipped at zero: 40 available and 30
            // used gives 10; if usage exceeds work time the result is 0.
            if (category.IsDowntime())
            {
                var worktime = CalcWorkTime(resource, start, end, ct);
                var downtime = worktime - value;
                return downtime > 0 ? downtime : 0;
            }

            // Any other category counts only when it is manual; a non-manual category that is
            // neither overdraft nor downtime returns 0.
            return category.IsManual ? value : 0;
        }

        #region Обновление

        /// <summary>
        /// Считает рабочее время ресурса с учетом = Ресурс - рабочее время, подразделение - суммарное рабочее время.
        /// </summary>
        internal double CalcWorkTime(ProjectResourcesReferenceObject resource, DateTime start, DateTime end, CancellationToken ct, IWorkTimeChangeCollection changeCollection = null)
        {
            // Without a parent no hierarchy link can narrow the starting interval, so the full
            // start to end range is measured.
            return CalcWorkTime(resource, null, start, end, ct, changeCollection);
        }

        /// <summary>
        /// Считает рабочее время ресурса с учетом = Ресурс - рабочее время, подразделение - суммарное рабочее время.
        /// </summary>
        internal double CalcWorkTime(ProjectResourcesReferenceObject resource, ProjectResourcesReferenceObject parent, DateTime start, DateTime end, CancellationToken ct, IWorkTimeChangeCollection changeCollection = null)
        {
            // Cancellation is reported as zero hours, not as an exception, so callers that sum
            // values just receive a smaller total.
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            // A null or locked resource contributes no work time, and neither do its children.
            if (resource == null || _usedResourceUpdateHelper.IsResourceLocked(resource))
            {
                return 0;
            }

            // Интервал ограничения иерархической связи
            var hierarchyLinkInterval = GetCorrectedIntervalByParentLink(resource, parent, start, end);

            //если конец интервала меньше начала до возвращаем нулевое рабочее время, т.к. он не попадает в интервал на котором рассчитывается рабочее время.
            if (hierarchyLinkInterval.Duration.TotalSeconds <= double.Epsilon)
            {
                // A link limit lying outside the interval comes back as a zero-length interval and
                // ends the calculation here.
                return 0;
            }

            double value = 0;
            // Breadth-first walk: each pass replaces the current level with the children found in
            // it, until a level yields no children with a usable interval.
            List<ResourceInterval> resourceIntervals = new List<ResourceInterval>(1)
            {
                new ResourceInterval(resource, hierarchyLinkInterval, 1)
            };

            // Если дочерние ресурсы есть для ресурса и всех дочерних ресурсов
            while (resourceIntervals.Any())
            {
                // Next level, built fresh on each pass so the list being iterated is never
                // changed.
                var intervals = new List<ResourceInterval>();

                foreach (var resourceInterval in resourceIntervals)
                {
                    var res = resourceInterval.Resource;
                    var interval = resourceInterval.Interval;
                    var incomingNumber = resourceInterval.IncomingNumber;

                    // A group resource adds nothing itself; only leaves, resources without
                    // children, contribute calendar hours.
                    if (res.HasChildren)
                    {
                        // для каждого дочернего ресурса рассчитываем ограничения
                        foreach (var child in res.Children.Cast<ProjectResourcesReferenceObject>())
                        {
                            // Each child's interval is the parent's interval cut further by the
                            // parent-child link, so limits accumulate down the tree: a department
                            // measured over days 1 to 10 whose child is linked for days 3 to 20
                            // measures that child over days 3 to 10.
                            var limitInterval = GetCorrectedIntervalByParentLink(child, res, interval.StartTime, interval.EndTime);

                            // если ограничение помещается в интервал
                            if (limitInterval.Duration.TotalSeconds >= double.Epsilon)
                            {
                                // получаем коэффициент входов, если он есть в таблице иерархии, иначе равен 1
                                var localIncomingNumber = _hierarchyLinkIntervalService.GetIncomingNumber(res, child) ?? 1d;
                                // Incoming numbers multiply along the path; a child missing from
                                // the hierarchy table counts with factor 1.
                                localIncomingNumber *= incomingNumber;

                                // добавляем ограничение во множество для дальнейшего расчета дочерних ресурсов
                                intervals.Add(new ResourceInterval(child, limitInterval, localIncomingNumber));
                            }
                        }
                    }
                    else
                    {
                        // A leaf without a work time manager contributes nothing.
                        var worktimeManager = _workTimeManagementService.GetWmByResource(res);

                        if (worktimeManager != null)
                        {
                            // Calendar changes, when passed, are handed to the leaf's manager with
                            // the leaf's narrowed interval.
                            var duration = worktimeManager.CalcTaskDuration(interval.StartTime, interval.EndTime, changeCollection);
                            // Hours are weighted by the path factor: 8 work hours under a combined
                            // factor of 0.5 add 4.
                            value += duration.TotalHours * incomingNumber;
                        }
                    }
                }

                // The loop stops once no resource on the current level produced a child entry.
                resourceIntervals = intervals;
            }

            return value;
        }

        /// <summary>
        /// Получение интервала ограничения, скорректированного по ограничению иерархии для ресурса.
        /// </summary>
        /// <param name="resource">Ресурс.</param>
        /// <param name="parent">Родительский ресурс, по которому необходимо определить иерархическую связь.
        /// В случае если родительский ресурс пустой или нужная связь отсутствует, то скорректированный интервал будет равен интервалу входных параметров.</param>
        /// <param name="start">Начало интервала использования.</param>
        /// <param name="end">Конец интервала использования.</param>
        /// <returns>Интервал ограничения для ресурса, если ограничения нет, то возвращается интервал входных параметров.</returns>
        private TimeInterval GetCorrectedIntervalByParentLink(ProjectResourcesReferenceObject resource, ProjectResourcesReferenceObject parent, DateTime start, DateTime end)
        {
            // если не указан родитель, то возвращаем начальный интервал
            if (parent == null)
            {
                return new TimeInterval(start, end);
            }

            // получаем интервал ограничения для ресурса, если интервал не задан, возвращаем интервал ресурса
            if (!_hierarchyLinkIntervalService.GetHierarchyLinkInterval(parent, resource, out var limitStart, out var limitEnd))
            {
                // If the parent is given but the hierarchy service returns no link, the result is
                // the input interval, as the doc comment above says.
                return new TimeInterval(start, end);
            }

            // корректируем входной интервал по интервалу ограничения
            if ((limitStart != limitEnd) && !(limitStart == DateTime.MinValue && limitEnd == DateTime.MaxValue))
            {
                // выходим если интервал ограничения выходит за пределы входного интервала
                if (limitEnd < start || limitStart > end)
                {
                    // Limit and input do not overlap, so a zero-length interval at start is
                    // returned, which CalcWorkTime treats as no work time: input days 1 to 10 with
                    // limit days 12 to 15 yields day 1 to day 1.
                    return new TimeInterval(start, start);
                }

                // Reached only for a real limit; the result is the later of the two starts and the
                // earlier of the two ends.
                if (limitStart > start)
                {
                    start = limitStart;
                }

                if (limitEnd < end)
                {
                    end = limitEnd;
                }
            }

            // The input comes back unchanged when the link's limit has equal start and end or
            // spans DateTime.MinValue to DateTime.MaxValue, since both mean no limit; otherwise
            // this is the overlap, so input 1 to 10 with limit 3 to 20 becomes 3 to 10.
            return new TimeInterval(start, end);
        }

        /// <summary>
        /// Вычисление даты окончания по загруженности ресурсов.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <param name="start">Дата начала задачи.</param>
        /// <param name="usageMultiplier">Сечение по загруженности.</param>
        /// <returns>Дата окончания с учетом загруженности задачи.</returns>
        public DateTime CalcEndDateByResourceUsage(ITask task, DateTime start, double usageMultiplier)
        {
            // End date: the load is laid forward from start.
            return CalcDatesByResourceUsage(task, start, true, usageMultiplier);
        }

        /// <summary>
        /// Вычисление даты начала по загруженности ресурсов.
        /// </summary>
        /// <param name="task">>Задача.</param>
        /// <param name="end">Дата окончания задачи.</param>
        /// <param name="usageMultiplier">Сечение по загруженности.</param>
        /// <returns>Дата начала с учетом загруженности задачи.</returns>
        public DateTime CalcStartDateByResourceUsage(ITask task, DateTime end, double usageMultiplier)
        {
            // Start date: the load is laid backward from end.
            return CalcDatesByResourceUsage(task, end, false, usageMultiplier);
        }

        /// <summary>
        /// The given time comes back unchanged when the task has no planned usages. usageMultiplier
        /// is inverted into the wanted utilization: 0.5 gives 2 and halves the hours to place,
        /// while 0 gives infinity and therefore zero hours.
        /// </summary>
        private DateTime CalcDatesByResourceUsage(ITask task, DateTime time, bool calcEnd, double usageMultiplier)
        {
            var resourcesUsed = GetRuToPlanProject(task);

            if (resourcesUsed.Count == 0)
            {
                return time;
            }

            return CalcDatesByOrderedResourceUsage(resourcesUsed, time, 1 / usageMultiplier, calcEnd);
        }

        /// <summary>
        /// Returns the latest computed end over all usages when calcEnd is true, otherwise the
        /// earliest computed start; with no usage taking part the input time comes back.
        /// </summary>
        internal DateTime CalcDatesByOrderedResourceUsage(List<ResourcesUsedReferenceObject> resourcesUsed, DateTime time, double wantedUtilization, bool calcEnd)
        {
            var resourceUsageDates = CalcResourceUsageDates(resourcesUsed, time, wantedUtilization, calcEnd);

            if (resourceUsageDates.Any())
            {
                return calcEnd
                    ? resourceUsageDates.Select(x => x.dateTime2).Max()
                    : resourceUsageDates.Select(x => x.dateTime1).Min();
            }

            return time;
        }

        /// <summary>
        /// Returns one (usage, start, end) tuple per usage taking part, ordered as start then end
        /// in both directions.
        /// </summary>
        private List<(ResourcesUsedReferenceObject resourceUsage, DateTime dateTime1, DateTime dateTime2)> CalcResourceUsageDates(List<ResourcesUsedReferenceObject> resourcesUsed, DateTime time, double wantedUtilization, bool calcEnd)
        {
            // Only fixed-number usages take part, and only those of the group-used class or
            // non-expendable usages whose GroupUsed is empty; non-expendable usages that belong to
            // a usage group are excluded.
            var resourcesUsedToCalc = resourcesUsed.Where(x => x.FixNumber.GetBoolean() && (x.Class.IsGroupUsedResourcesUsedReference || x is NonExpendableResourcesUsedReferenceObject nonExpendable && nonExpendable.GroupUsed.GetGuid() == Guid.Empty)).ToArray();

            if (!resourcesUsedToCalc.Any())
            {
                return new List<(ResourcesUsedReferenceObject resourceUsage, DateTime dateTime1, DateTime dateTime2)>();
            }

            // Usages sharing an Index form one step whose loads run in parallel; steps are ordered
            // by ascending Index, so indexes 1, 1, 2 give a step of two usages followed by a step
            // of one.
            var groupedResourceUsageCollection = resourcesUsedToCalc.GroupBy(x => x.Index.Value).Select(x => (index: x.Key, resourcesUsed: x.ToArray())).OrderBy(x => x.index).ToArray();

            if (!calcEnd)
            {
                // Computing starts runs backward from the end date, so the step with the highest
                // Index is placed first.
                groupedResourceUsageCollection = groupedResourceUsageCollection.OrderByDescending(x => x.index).ToArray();
            }

            // The capacity is the input count, an upper bound, because filtered-out usages get no
            // tuple.
            var resourceUsageDates = new List<(ResourcesUsedReferenceObject resourceUsage, DateTime dateTime1, DateTime dateTime2)>(resourcesUsed.Count);
            // Moving boundary: each step starts (or, backward, ends) at the date where the
            // previous step finished.
            var date = time;

            foreach (var by in groupedResourceUsageCollection)
            {
                // Within a step, non-expendable usages are grouped by their resource, so several
                // usages of one resource are placed as one combined load.
                var nonExpendableForCalc = by.resourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>().Where(x => x.GroupUsed.Value == Guid.Empty).GroupBy(x => _resourceUsedResourceRelationStorage.GetResourceByRU(x)).Select(x => x.OfType<ResourcesUsedReferenceObject>().ToArray()).ToList();
                // Group-used usages are grouped by their usage-group Guid, and each group is also
                // placed as one load.
                var groupedRuForCalc = by.resourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>().GroupBy(x => x.GroupUsed.GetGuid()).Select(x => x.OfType<ResourcesUsedReferenceObject>().ToArray()).ToList();
                if (groupedRuForCalc.Any())
                {
                    nonExpendableForCalc.AddRange(groupedRuForCalc);
                }

                var localCalcDates = new List<DateTime>();

                // Each load is placed independently from the same boundary date, which is what
                // makes the loads of one step parallel.
                foreach (var usedsByResource in nonExpendableForCalc)
                {
                    var calcDate = CalcDatesByResourceUsage(usedsByResource, date, wantedUtilization, calcEnd);
                    localCalcDates.Add(calcDate);
                    // Every usage of a load gets the same interval between the boundary and the
                    // computed date.
                    usedsByResource.ForEach(x =>
                    {
                        if (calcEnd)
                        {
                            resourceUsageDates.Add((x, date, calcDate));
                        }
                        else
                        {
                            resourceUsageDates.Add((x, calcDate, date));
                        }
                    });
                }

                // The step finishes when its slowest load does: with loads ending on day 5 and day
                // 8, the next step starts on day 8; backward, the earliest start wins.
                date = calcEnd ? localCalcDates.Max() : localCalcDates.Min();
            }

            return resourceUsageDates;
        }

        /// <summary>
        /// Recomputes the start and end of the fixed-number, planned usages from the project start
        /// and writes them back. It does nothing if the list holds a null, has no such usage, or
        /// the first such usage has no project.
        /// </summary>
        internal void CorrectResourceUsagesOrder(List<ResourcesUsedReferenceObject> resourceUsages, double wantedUtilization, bool forceCorrectOrder = false)
        {
            if (resourceUsages.Any(x => x == null))
            {
                return;
            }

            var resourceUsagesForCalc = resourceUsages.Where(x => x.FixNumber.GetBoolean() && ((x as NonExpendableResourcesUsedReferenceObject)?.GroupUsed.Value == Guid.Empty || x.Class.IsGroupUsedResourcesUsedReference) && x.IsPlanned).ToList();
            var firstUsage = resourceUsagesForCalc.FirstOrDefault();
            if (firstUsage == null)
            {
                return;
            }

            var firstRuIndex = firstUsage.Index.Value;
            var firstRuStartDate = firstUsage.StartDate.GetDateTime();
            // The usages count as already consistent when every one shares the first usage's Index
            // and start date; forceCorrectOrder skips this shortcut.
            if (resourceUsagesForCalc.All(x => x.Index.Value == firstRuIndex && x.StartDate.GetDateTime() == firstRuStartDate) && !forceCorrectOrder)
            {
                return;
            }

            var project = firstUsage.Project;
            if (project == null)
            {
                return;
            }

            // Placement always begins at the project's start date and runs forward, whatever the
            // usages' current dates are.
            var date = project.StartDate.Value;

            var resourceUsageDates = CalcResourceUsageDates(resourceUsagesForCalc, date, wantedUtilization, true);

            // All resulting dates are saved in one save set.
            ChangeResourceUsageDates(resourceUsageDates);
        }

        /// <summary>
        /// Renumbers the Index of fixed-number usages that are not of the expendable class to
        /// consecutive values from 1, keeping their order: indexes 2, 5, 5, 9 become 1, 2, 2, 3.
        /// </summary>
        internal void CorrectResourceUsagesIndexes(List<ResourcesUsedReferenceObject> resourceUsages)
        {
            if (resourceUsages.Any(x => x == null))
            {
                return;
            }

            var resourceUsagesForCalc = resourceUsages.Where(x => !x.Class.IsExpendableResourcesUsedReference && x.FixNumber.GetBoolean()).ToArray();
            if (!resourceUsagesForCalc.Any())
            {
                return;
            }

            var firstUsage = resourceUsagesForCalc.First();
            var firstRuIndex = firstUsage.Index.Value;
            // A single shared Index is left as it is, whatever its value.
            if (resourceUsagesForCalc.All(x => x.Index.Value == firstRuIndex))
            {
                return;
            }

            if (firstUsage.Project == null)
            {
                return;
            }

            // Groups by the old Index in ascending order, so equal indexes receive the same new
            // number.
            var groupedResourceUsageCollection = resourceUsagesForCalc.GroupBy(x => x.Index.Value).Select(x => (index: x.Key, resourcesUsed: x.ToArray())).OrderBy(x => x.index).ToArray();

            // Captured by the lambdas below and incremented once per group, not once per usage.
            var currentIndex = 1;

            // All modifications go into one save set created by RunWithSaveSet.
            ReferenceObjectSaveSetExtensions.RunWithSaveSet(saveSet =>
            {
                groupedResourceUsageCollection.ForEach(x =>
                {
                    x.resourcesUsed.ForEach(y =>
                    {
                        y.Modify(ru => ru[ResourcesUsedReferenceObject.FieldKeys.Index].Value = currentIndex, saveSet);
                    });

                    currentIndex++;
                });
            });
        }

        /// <summary>
        /// Writes the start and end of each tuple through one save set; a tuple with a null usage
        /// is skipped.
        /// </summary>
        private void ChangeResourceUsageDates(List<(ResourcesUsedReferenceObject resourceUsage, DateTime dateTime1, DateTime dateTime2)> resourceUsageDates)
        {
            ReferenceObjectSaveSetExtensions.RunWithSaveSet(saveSet =>
            {
                resourceUsageDates.ForEach(x =>
                {
                    if (x.resourceUsage == null)
                    {
                        return;
                    }
                    x.resourceUsage.Modify(ru =>
                    {
                        ru.StartDate.Value = x.dateTime1;
                        ru.EndDate.Value = x.dateTime2;

                    }, saveSet);
                });
            });
        }

        /// <summary>
        /// Places the combined load of one set of usages (one resource or one usage group) from
        /// time and returns the resulting end or start. Returns time when there is neither a group
        /// usage nor a non-expendable resource, when the usage group has no included resources, or
        /// when the summed Number is not positive.
        /// </summary>
        internal DateTime CalcDatesByResourceUsage(ResourcesUsedReferenceObject[] resourcesUsed, DateTime time, double wantedUtilization, bool calcEnd)
        {
            var groupResources = resourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>().ToList();
            // Only the first distinct resource of the non-expendable usages is used.
            var resource = GetResourceFromResourceUsages(resourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>().ToArray());
            if (!groupResources.Any() && resource == null)
            {
                return time;
            }

            List<NonExpendableResourcesReferenceObject> includedResources = null;
            var resourceHierarchyLinksInfo = new List<DateByResourceCalculator.ResourceHierarchyLinksInfo>();
            var groupUsedGuid = Guid.Empty;

            // For a usage group, the first group usage's Guid selects the group's included
            // resources in the project; each becomes a link of the group with no date limit and
            // incoming number 1.
            if (groupResources.Any())
            {
                var firstGroupedRu = groupResources.First();
                groupUsedGuid = firstGroupedRu.GroupUsed.GetGuid();
                includedResources = firstGroupedRu.Project.GetGroupUsedIncludedNonExpendableResources(groupUsedGuid);
                if (includedResources.Count == 0)
                {
                    return time;
                }

                var hierarchyLinkParameters = includedResources.Select(x => new DateByResourceCalculator.HierarchyLinkParameters(x.SystemFields.Guid, DateTime.MinValue, DateTime.MaxValue, 1)).ToList();

                resourceHierarchyLinksInfo.Add(new DateByResourceCalculator.ResourceHierarchyLinksInfo(groupUsedGuid, hierarchyLinkParameters));

                // After the group's links are built, the list is widened through FlattenMany over
                // Children, so nested resources get their own entries later.
                includedResources = includedResources.FlattenMany(x => x.Children).ToList();
            }

            // A resource that is itself a group replaces the list with the resource plus all its
            // descendants, deduplicated by Guid, so it overwrites a list built from a usage group.
            if (resource != null && resource.IsGroup)
            {
                includedResources =
                    resource.AsEnumerable().Concat(resource.Children.RecursiveLoad()).OfType<NonExpendableResourcesReferenceObject>()
                        .Distinct(x => x.Guid).ToList();

                // Every included resource is given the group resource's ResourceManager.
                includedResources.ForEach(x => x.ResourceManager = resource.ResourceManager);
            }

            // The load is the sum of Number over all usages of the set.
            var value = resourcesUsed.Sum(x => x.Number.GetDouble());

            if (value <= 0)
            {
                return time;
            }

            // Hours to place are the load divided by the wanted utilization: 16 with utilization 2
            // become 8 hours.
            var timeUsage = TimeSpan.FromHours(value / wantedUtilization);

            // Any included resources switch to the hierarchical calculation; otherwise the single
            // resource's calendar is used.
            if (includedResources != null && includedResources.Count > 0)
            {
                return CalcGroupResourceDateTime(resourceHierarchyLinksInfo, resource, groupUsedGuid,
                    includedResources, time, timeUsage, calcEnd);
            }

            // Single resource: its calendar is converted for the optimization model and the hours
            // are placed on it forward or backward.
            return DateByResourceCalculator.CalcResourceDateTime(time, OptimizationModelConverter.ConvertCalendar(resource), timeUsage, calcEnd, _fillStatistic);
        }

        private DateTime CalcGroupResourceDateTime(
            List<DateByResourceCalculator.ResourceHierarchyLinksInfo> resourceHierarchyLinksInfo,
            NonExpendableResourcesReferenceObject resource, Guid groupUsedGuid,
            List<NonExpendableResourcesReferenceObject> includedResources, DateTime time, TimeSpan timeUsage,
            bool calcEnd)
        {
            // The calculation's root is the usage group when a group entry was added, otherwise
            // the resource, whose own entry comes from the included list because that list starts
            // with the resource.
            var uniqueResourceGuid = resourceHierarchyLinksInfo.Count == 0
                ? resource.SystemFields.Guid
                : groupUsedGuid;
            // Appends one entry per included resource after the optional group entry.
            resourceHierarchyLinksInfo.AddRange(GetIncludedResourceHierarchyLinksInfo(includedResources));

            return DateByResourceCalculator.CalcGroupResourceDateTime(resourceHierarchyLinksInfo,
                uniqueResourceGuid, time, timeUsage,
                calcEnd, _fillStatistic);
        }

        /// <summary>
        /// Describes each resource for DateByResourceCalculator: a group by its links to its
        /// children, a plain resource by its work time manager.
        /// </summary>
        private DateByResourceCalculator.ResourceHierarchyLinksInfo[] GetIncludedResourceHierarchyLinksInfo(List<NonExpendableResourcesReferenceObject> includedResources)
        {
            return includedResources.Select(x =>
            {
                if (x.IsGroup)
                {
                    // Each child link keeps its own date limit and incoming number.
                    var hierarchyLinkParameters = x.Children
                        .GetHierarchyLinks().OfType<ProjectResourcesHierarchyLink>().Select(y =>
                        {
                            // Если даты не заданы или совпадают, время учитывается на протяжении всего существования ресурса
                            var localValue1 = y.StartDate.IsEmpty ? DateTime.MinValue : y.StartDate.Value;
                            // An empty start or end opens that side of the limit.
                            var localValue2 = y.EndDate.IsEmpty ? DateTime.MaxValue : y.EndDate.Value;
                            // Equal dates also mean no limit, so a link dated 5 to 5 is treated as
                            // unlimited.
                            if (localValue1 == localValue2)
                            {
                                localValue1 = DateTime.MinValue;
                                localValue2 = DateTime.MaxValue;
                            }

                            // A null or empty incoming number counts as 1.
                            return new DateByResourceCalculator.HierarchyLinkParameters(
                                y.ChildObject.SystemFields.Guid,
                                localValue1,
                                localValue2,
                                y.IncomingNumber.IsNull || y.IncomingNumber.IsEmpty
                                    ? 1
                                    : y.IncomingNumber.Value);
                        }).ToList();

                    return new DateByResourceCalculator.ResourceHierarchyLinksInfo(x.SystemFields.Guid, hierarchyLinkParameters);
                }

                return new DateByResourceCalculator.ResourceHierarchyLinksInfo(x.SystemFields.Guid, x.WorkTimeManager);
            }).ToArray();
        }

        private NonExpendableResourcesReferenceObject GetResourceFromResourceUsages(NonExpendableResourcesUsedReferenceObject[] resourcesUsed)
        {
            // A newly added usage takes its resource from its own link, others from the relation
            // storage; duplicates by Guid are dropped and the first remaining resource is
            // returned, or null.
            return resourcesUsed.Select(x => x.IsAdded ? x.Resource : _resourceUsedResourceRelationStorage.GetResourceByRU(x))
                .OfType<NonExpendableResourcesReferenceObject>().Distinct(x => x.SystemFields.Guid)
                .ToArray().FirstOrDefault();
        }

        /// <summary>
        /// The task's Guid is used as the project id. The usages kept are planned and are either
        /// fixed-number non-expendable usages without a usage group or usages of the group-used
        /// class.
        /// </summary>
        private List<ResourcesUsedReferenceObject> GetRuToPlanProject(ITask task)
        {
            var project = _projectsService.GetProjectById(task.Guid);
            return _projectsService.GetRUbyProject(project)
                .Where(x => ((x as NonExpendableResourcesUsedReferenceObject)?.FixNumber.GetBoolean() == true
                             && ((NonExpendableResourcesUsedReferenceObject)x).GroupUsed.Value == Guid.Empty ||
                             x.Class.IsGroupUsedResourcesUsedReference) && x.IsPlanned).ToList();
        }
        #endregion


        #region Вычисление объема

        /// <summary>
        /// Подсчитывает объем использования ресурса за интервал времени. При подсчете учитывается информация о типе ресурса.
        /// </summary>
        public double CalcWorkTimeWithCheckingChanges(NonExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct)
        {
            // Usages unknown to the used-resources storage are resolved from their own links;
            // known ones go through the relation and groups services.
            if (!_usedResourcesStorage.Contains(resourceUsed))
            {
                // Loads the linked resource from the project resources reference; with no linked
                // resource the work time is 0.
                var resource = resourceUsed.Links.ToOne[ResourcesUsedReferenceObject.RelationKeys.ResourcesLink].GetObjectFromReference(_projectResourcesReference, default(StaticReferenceLoadSettings), false);

                if (resource == null)
                {
                    return 0;
                }

                // Prefers the storage's instance for that id and falls back to the loaded object
                // itself if it is a project resource.
                var projectResource = _resourcesStorage.GetResourceById(resource.SystemFields.Id) ?? resource as ProjectResourcesReferenceObject;

                if (projectResource == null)
                {
                    return 0;
                }

                var project = resourceUsed.ProjectElementResLinks as ProjectElement;
                // Calendar changes apply only to actual usages, and only when the usage's project
                // element is a ProjectElement.
                var changeCollection = project != null && resourceUsed.IsActual ? (CalendarChangesReference)project.CalendarChanges.Reference : null;
                // The resource group link acts as the parent, so its hierarchy link limit narrows
                // the interval.
                var resourceGroup = resourceUsed.ResourceGroupLink as ProjectResourcesReferenceObject;

                return CalcWorkTime(projectResource, resourceGroup, start, end, ct, changeCollection);
            }
            else
            {
                var resource = _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed);

                if (resource == null)
                {
                    return 0;
                }
                
                // The same rule holds in this path: calendar changes only for actual usages.
                var changeCollection = resourceUsed.IsActual ? _workTimeManagementService.GetProjectCalendarChanges(resourceUsed) : null;
                var group = _groupsService.GetGroupByRU(resourceUsed);

                return CalcWorkTime(resource, group, start, end, ct, changeCollection);
            }
        }

        /// <summary>
        /// Подсчитывает объем использования ресурсов за интервал времени.
        /// </summary>
        public double GetValueForInterval(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed, DateTime start, DateTime end, CancellationToken ct, Guid? innerResourceGuid = null)
        {
            // A cancelled call returns 0 before the usages are enumerated.
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            // Materialized once, so the source is enumerated a single time.
            var resourcesUsedArray = resourcesUsed.ToArray();

            if (!resourcesUsedArray.Any())
            {
                return 0;
            }

            // Each usage is calculated on its own and the results are added; innerResourceGuid
            // only matters for group-used usages.
            return resourcesUsedArray.Select(ru => GetValueForInterval(ru, start, end, ct, innerResourceGuid)).Sum();
        }

        /// <summary>
        /// Подсчитывает объем использования ресурса за интервал времени.
        /// Предполагается, что все ресурсы отфильтрованы по принадлежности одному и тому же проекту (объекту использования проекта), поэтому расчеты могут быть не на 100% верными.
        /// ПРИМЕЧАНИЕ. Желательно использовать метод GetValueForInterval(IEnumerable<ResourcesUsedReference> resourcesUsed, Reference resourceReference, ...) для более точного расчета
        /// </summary>
        internal double GetValueForInterval(ResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct, Guid? innerResurceGuid = null)
        {
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            var result = 0.0;

            // A usage of any other type contributes 0.
            switch (resourceUsed)
            {
                case NonExpendableResourcesUsedReferenceObject nru:
                    result = GetValueForInterval(nru, start, end, ct);
                    break;
                case ExpendableResourcesUsedReferenceObject eru:
                    result = GetValueForInterval(eru, start, end, ct);
                    break;
                case GroupUsedResourcesUsedReferenceObject gru:
                    result = GetValueForInterval(gru, start, end, ct, innerResurceGuid);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Подсчитывает объем использования ресурса за интервал времени.
        /// Предполагается, что все ресурсы отфильтрованы по принадлежности одному и тому же проекту (объекту использования проекта), поэтому расчеты могут быть не на 100% верными.
        /// ПРИМЕЧАНИЕ. Желательно использовать метод GetValueForInterval(IEnumerable<ResourcesUsedReference> resourcesUsed, Reference resourceReference, ...) для более точного расчета
        /// </summary>
        internal double GetValueForInterval(NonExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            if (resourceUsed == null)
            {
                return 0;
            }

            var startResourceUsed = resourceUsed.StartDate.Value;
            var endResourceUsed = resourceUsed.EndDate.Value;

            // Clips the requested interval to the usage's dates: a request for days 1 to 10 and a
            // usage for days 4 to 20 give days 4 to 10.
            var start1 = start < startResourceUsed ? startResourceUsed : start;
            var end1 = end > endResourceUsed ? endResourceUsed : end;

            // No overlap, or a usage whose end precedes its start, gives 0.
            if (start1 > end1 || start1 > endResourceUsed || end1 < startResourceUsed)
            {
                return 0;
            }

            var resource = _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed);

            if (resource == null)
            {
                return 0;
            }

            var changeCollection = resourceUsed.IsActual ? _workTimeManagementService.GetProjectCalendarChanges(resourceUsed) : null;
            var group = _groupsService.GetGroupByRU(resourceUsed);
            // Work hours of the resource inside the clipped part, with the usage's group as
            // parent.
            var value = CalcWorkTime(resource, group, start1, end1, ct, changeCollection);

            // Without a fixed number, the volume is those hours times UtilisationInPercent as
            // stored.
            if (!resourceUsed.FixNumber.GetBoolean())
            {
                return value * resourceUsed.UtilisationInPercent.Value;
            }


            // With a fixed number, Number is spread over the usage's whole work time: Number 40
            // over 80 work hours, of which 20 fall in the request, gives 10.
            var value2 = CalcWorkTime(resource, group, startResourceUsed, endResourceUsed, ct, changeCollection);

            // The whole Number is returned when the request covers all work hours or the usage has
            // none, which also avoids dividing by zero.
            if (value >= value2 || Math.Abs(value2) < double.Epsilon)
            {
                return resourceUsed.Number.Value;
            }

            return resourceUsed.Number.Value * value / value2;

        }

        /// <summary>
        /// Подсчитывает объем использования группы ресурсов за интервал времени.
        /// Предполагается, что все ресурсы отфильтрованы по принадлежности одному и тому же проекту (объекту использования проекта), поэтому расчеты могут быть не на 100% верными.
        /// ПРИМЕЧАНИЕ: Желательно использовать метод GetValueForInterval(IEnumerable<ResourcesUsedReference> resourcesUsed, Reference resourceReference, ...) для более точного расчета
        /// </summary>
        internal double GetValueForInterval(GroupUsedResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct, Guid? innerResourceGuid = null)
        {
            // Volume of a usage group over an interval: Number prorated by the work hours that the
            // group's resources have inside the clipped interval.
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            if (resourceUsed == null)
            {
                return 0;
            }

            var startResourceUsed = resourceUsed.StartDate.Value;
            var endResourceUsed = resourceUsed.EndDate.Value;

            var start1 = start < startResourceUsed ? startResourceUsed : start;
            var end1 = end > endResourceUsed ? endResourceUsed : end;

            if (start1 > end1 || start1 > endResourceUsed || end1 < startResourceUsed)
            {
                return 0;
            }

            // As elsewhere, calendar changes apply only to an actual usage.
            var changeCollection = resourceUsed.IsActual ? _workTimeManagementService.GetProjectCalendarChanges(resourceUsed) : null;

            var groupGuid = resourceUsed.GroupUsed.GetGuid();
            //Получаем все группы ресурсов в группе использования.
            var illResourceGroups = resourceUsed.Project.GetGroupUsedResourceUsages(groupGuid).OfType<NonExpendableResourcesUsedReferenceObject>().SkipNulls().ToArray().Select(x => x.Resource).OfType<NonExpendableResourcesReferenceObject>().Distinct();

            // Resources of the group's non-expendable usages in the project, without nulls and
            // without duplicates.
            var resourceWithChildren = illResourceGroups.ToArray();

            var parentResourcesGuid = resourceWithChildren.Where(x => x.Parent == null || x.HasChildren).Select(x => x.SystemFields.Guid).ToArray();

            // A resource whose parent is also in the set, and that parent is a root or has
            // children, is dropped because CalcWorkTime on the parent already includes it: with
            // department D and its members A and B, only D is measured.
            var resourceWithParents = resourceWithChildren.Where(x => x.Parent != null && x.Parent.SystemFields.Guid.OneOf(parentResourcesGuid)).ToArray();
            var illResources = resourceWithChildren.Except(resourceWithParents).ToArray();
            var value = resourceUsed.Number.Value;
            var value1 = 0.0;
            var value2 = 0.0;
            var isInnerResourceFound = false;
            var matchingResourcesCount = 0;

            if (illResources.Any())
            {
                foreach (var res in illResources)
                {
                    // Passes the resource's id and WorkTimeManager to the work time service before
                    // its hours are calculated.
                    _workTimeManagementService.Set(res.SystemFields.Id, res.WorkTimeManager);

                    // Measured without a parent, so no hierarchy link narrows the top level.
                    var localValue1 = CalcWorkTime(res, start1, end1, ct, changeCollection);

                    // Only resources with hours inside the clipped interval count as matching, and
                    // only such a resource can be the inner one.
                    if (localValue1 > 0)
                    {
                        matchingResourcesCount++;

                        if (res.SystemFields.Guid == innerResourceGuid)
                        {
                            isInnerResourceFound = true;
                        }
                    }

                    value1 += localValue1;
                    // Hours over the usage's full dates, used as the proration denominator.
                    value2 += CalcWorkTime(res, startResourceUsed, endResourceUsed, ct, changeCollection);
                }
            }
            else if (resourceUsed.Project.WorkTimeManager is { } wm)
            {
                // With no resources, the project's calendar is used for both the clipped and the
                // full interval.
                value1 = wm.CalcTaskDuration(start1, end1, changeCollection).TotalHours;
                value2 = wm.CalcTaskDuration(startResourceUsed, endResourceUsed, changeCollection).TotalHours;
            }

            // When an inner resource is requested but has no hours here or is not in the group,
            // the result is 0.
            if (innerResourceGuid != null && !isInnerResourceFound)
                return 0;
            // Same proration as for single resources: Number 30 with 10 of 20 hours in range gives
            // 15; full coverage or zero total hours gives 30.
            var result =  value2 <= value1 || (Math.Abs(value2) < double.Epsilon) ? value : value * value1 / value2;

            // The inner resource receives an equal share among the matching resources: 15 shared
            // by three matching resources gives 5.
            if (isInnerResourceFound && matchingResourcesCount > 0)
                result/=matchingResourcesCount;

            return result;
        }

        /// <summary>
        /// Expendable usage: its quantity in base units, spread over the usage's work time.
        /// </summary>
        private double GetValueForInterval(ExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            if (resourceUsed == null)
            {
                return 0;
            }

            var startResourceUsed = resourceUsed.StartDate.Value;
            var endResourceUsed = resourceUsed.EndDate.Value;

            // An instantaneous usage counts in full when its moment lies within the request, both
            // ends included.
            if (startResourceUsed == endResourceUsed)
            {
                if (end < startResourceUsed || start > startResourceUsed)
                {
                    return 0;
                }

                return GetValueInBaseUnit(resourceUsed);
            }

            // An inverted usage, or an empty or inverted request, yields 0.
            if (startResourceUsed > endResourceUsed || start >= end)
            {
                return 0;
            }

            // The calendar comes from the usage itself, not from its resource hierarchy, so no
            // incoming numbers apply here.
            var workTimeManager = _workTimeManagementService.GetWmbyRu(resourceUsed);

            // Without a work time manager, both the duration and the intersection are 0, so the
            // result is 0.
            var duration = workTimeManager?.CalcTaskDuration(startResourceUsed, endResourceUsed).TotalHours ?? 0;

            var value = GetIntersection(workTimeManager, startResourceUsed, endResourceUsed, start, end);

            // The share of work hours inside the request times the base quantity: 10 of 40 hours
            // gives a quarter; the share is capped at 1.
            return (value > duration ? 1 : (Math.Abs(duration) > double.Epsilon ? value / duration : 0)) * GetValueInBaseUnit(resourceUsed);
        }

        internal double GetValueInBaseUnit(ExpendableResourcesUsedReferenceObject expRU)
        {
            return GetValueInBaseUnit(expRU, expRU.Number.Value);
        }

        internal double GetValueInBaseUnit(ExpendableResourcesUsedReferenceObject expRU, double value)
        {
            // Without an expendable resource behind the usage, the value is returned unconverted.
            var expendableResource = _resourceUsedResourceRelationStorage.GetResourceByRU(expRU) as ExpendableResourcesReferenceObject;
            if (expendableResource == null)
            {
                return value;
            }

            // The conversion uses the usage's unit link.
            return expendableResource.GetValueInBaseUnit(value, expRU.UnitLink);
        }

        /// <summary>
        /// Same as the non-fixed branch of the non-expendable calculation: clipped work hours times
        /// UtilisationInPercent, whatever FixNumber says.
        /// </summary>
        internal double GetValueForIntervalFromUtilisation(NonExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            if (resourceUsed == null)
            {
                return 0;
            }

            var startResourceUsed = resourceUsed.StartDate.Value;
            var endResourceUsed = resourceUsed.EndDate.Value;

            var start1 = start < startResourceUsed ? startResourceUsed : start;
            var end1 = end > endResourceUsed ? endResourceUsed : end;

            if (start1 > end1 || start1 > endResourceUsed || end1 < startResourceUsed)
            {
                return 0;
            }

            var resource = _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed);

            if (resource == null)
            {
                return 0;
            }

            var changeCollection = resourceUsed.IsActual ? _workTimeManagementService.GetProjectCalendarChanges(resourceUsed) : null;

            var group = _groupsService.GetGroupByRU(resourceUsed);

            return CalcWorkTime(resource, group, start1, end1, ct, changeCollection) *
                resourceUsed.UtilisationInPercent.Value;
        }
        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Определяет длину пересечения интервалов.
        /// </summary>
        /// <returns>Длина пересечения в часах, т.к. время указывается в датах.</returns>
        private static double GetIntersection(WorkTimeManager worktimeManager, DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            // Uses a half-open overlap test, so intervals that only touch give 0.
            if (!IsTimeIntersects(start1, end1, start2, end2))
            {
                return 0;
            }

            // The overlap runs from the later start to the earlier end.
            var start = start1 > start2 ? start1 : start2;
            var end = end1 < end2 ? end1 : end2;

            if (worktimeManager == null)
            {
                return 0;
            }

            // Returns work hours of the calendar inside the overlap, not elapsed time.
            return worktimeManager.CalcTaskDuration(start, end).TotalHours;
        }

        /// <summary>
        /// Проверяет, пересекаются ли на временный разрыв.
        /// </summary>
        private static bool IsTimeIntersects(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            // Intervals that only touch do not intersect: 1 to 5 and 5 to 9 give false.
            return !(end1 <= start2 || start1 >= end2);
        }
        #endregion

    }
}
