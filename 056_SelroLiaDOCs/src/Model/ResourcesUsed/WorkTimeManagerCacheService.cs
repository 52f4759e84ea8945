/*
 * Builds WorkTimeManagers from a calendar plus a list of calendar changes and caches them in a
 * shared state under this service's manager id. When no change is date-based, one manager is built
 * over the changes followed by the calendar's base days. When date-based changes exist, a base
 * manager over only the non-date changes is cached separately without a resource, and the returned
 * manager wraps it together with one-day intervals around each dated change. Building work-time
 * objects for a resource also records its calendar in WorkTimeManagementService, which makes that
 * resource visible there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.WorkTime;
using SelroLia.DOCs.References.CalendarChanges;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    //  Кеширование WorkTimeManager
    internal sealed class WorkTimeManagerCacheService
    {
        #region Поля, свойства и конструкторы

        private readonly WorkTimeManagerCacheSharedState _sharedState;
        private readonly VisibleAreaStorage _resources;

        private readonly int _resourcesManagerId;
        private readonly WorkTimeManagementService _workTimeManagementService;

        public WorkTimeManagerCacheService(
            WorkTimeManagerCacheSharedState sharedState,
            VisibleAreaStorage resources,
            int resourcesManagerId,

            WorkTimeManagementService workTimeManagementService)
        {
            _sharedState = sharedState;
            _resources = resources;

            _resourcesManagerId = resourcesManagerId;
            _workTimeManagementService = workTimeManagementService;
        }
        #endregion

        public void Init()
        {
            _sharedState.AddUsage(_resources, _resourcesManagerId);
        }

        internal void Clear()
        {
            _sharedState.Clear(_resourcesManagerId);
        }

        public WorkTimeManager GetManager(CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges, ProjectResourcesReferenceObject resource)
        {
            // resource must be non-null because its Id is part of the cache call; CreateManager is
            // passed as a factory rather than called here.
            return _sharedState.GetOrAdd(calendar, calendarChanges, resource.Id, () => CreateManager(calendar, calendarChanges, resource), _resourcesManagerId);
        }

        #region Методы

        private WorkTimeManager CreateManager(CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges, ProjectResourcesReferenceObject resource)
        {
            // All returns true for an empty list, so a calendar with no changes also takes this
            // flat path.
            if (calendarChanges.All(x => !x.Class.IsDate))
            {
                List<IWorkTimeObject> days = GetWmWorkTimeObjects(calendar, calendarChanges, resource);
                return new XWorkTimeManager(() => days, null);
            }

            //  1. Собираем общий WmWt
            var baseChanges = calendarChanges.Where(x => !x.Class.IsDate).ToList();
            // baseChanges holds no date-based changes, so the nested CreateManager takes the flat
            // branch and stops; the null resource keeps the shared base manager from registering
            // any resource.
            WorkTimeManager microCalendar = _sharedState.GetOrAdd(calendar, baseChanges, () => CreateManager(calendar, baseChanges, null), _resourcesManagerId);        // <- общий wm создается без занятости РЕСУРСОВ
            //  2. Вычисляем обособленные даты.
            //  Необходимо вычленить пересечения по дням и только начет их работать
            var calendarChangesOneDayIntervals = calendarChanges.Where(x => x.Class.IsDate).OfType<IWorkTimeObject>().Select(x => x.StartDate).Select(x => new Common.DataStructures.Intervals.DateTimeInterval(x.Date, x.Date.AddDays(1), true, true)).Union(false, true).ToArray();
            //  3. Добавляем WmWt **занятости РЕСУРСОВ
            List<IWorkTimeObject> days2 = GetWmWorkTimeObjects(calendar, calendarChanges, resource);
            // Each dated change becomes the interval from midnight of its start day to the next
            // midnight, and changes on the same day collapse into one interval through Union.
            return new XWorkTimeManager(() => days2, null, microCalendar, calendarChangesOneDayIntervals);
        }

        private List<IWorkTimeObject> GetWmWorkTimeObjects(CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges, ProjectResourcesReferenceObject resource)
        {
            var result = new List<IWorkTimeObject>();
            // A null calendar gives no base days.
            IWorkTimeObject[] baseDays = calendar?.WorkingTimes.OfType<IWorkTimeObject>().ToArray() ?? Array.Empty<IWorkTimeObject>();
            // One above the highest base priority, or 0 with no base days; base priorities 1 and 3
            // give 4.
            int maxPriority = baseDays.Any() ? baseDays.Select(x => x.PriorityValue).Max() + 1 : 0;

            if (calendarChanges.Any())
            {
                // Changes are sorted by ascending priority, and each is wrapped together with
                // maxPriority.
                WorkTimeReferenceObjectChange[] changes = calendarChanges.OrderBy(x => x.PriorityValue).Select(x => new WorkTimeReferenceObjectChange(x, maxPriority)).ToArray();
                result.AddRange(changes);
            }

            // Base days come after the changes in the returned list.
            result.AddRange(baseDays);

            // This side effect adds the resource to WorkTimeManagementService's visible area; the
            // null-resource base manager skips it.
            if (resource != null)
                _workTimeManagementService.SetCalendar(resource.SystemFields.Id, calendar, calendarChanges);

            return result;
        }
        #endregion
    }
}
