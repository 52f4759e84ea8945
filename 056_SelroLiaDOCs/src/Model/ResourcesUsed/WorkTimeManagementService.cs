/*
 * Looks up work-time managers, calendars and calendar changes for project resources,
 * resource-usage records and projects. The data itself lives in a shared state that is keyed by
 * this instance's manager id. A visible-area storage tracks which resource ids this instance has
 * registered: Set and SetCalendar store data and add the id, Init links the tracked set with the
 * shared state, and Clear removes this instance's entries. Resource lookups give null for ids
 * never registered here. Expendable usage falls back to its project's manager, or to a default
 * built from the global calendar, and group usage unites the managers of its included resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.WorkTime;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.CalendarChanges;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    //  Кэширование WorkTimeManager для ресурсов и проектов
    internal sealed class WorkTimeManagementService
    {
        #region Fields and properties and Constructor

        /// <summary>
        /// Holds the default manager; it stays null until DefaultWorkTimeManager is first read.
        /// </summary>
        private WorkTimeManager _defaultWm;

        private readonly ProjectsService _projectsService;
        private readonly ServerConnection _serverConnection;

        private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;
        private readonly WorkTimeManagerSharedState _sharedState;

        private readonly VisibleAreaStorage _resources;

        /// <summary>
        /// Tells this instance's entries apart inside the shared state; it is passed to every call
        /// that registers, writes or clears.
        /// </summary>
        private readonly int _resourcesManagerId;

        public WorkTimeManagementService(
            ProjectsService projectsService,
            ServerConnection serverConnection,
            ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage,
            WorkTimeManagerSharedState sharedState,

            VisibleAreaStorage resourcesVisibleArea,
            int resourcesManagerId)
        {
            _projectsService = projectsService;
            _serverConnection = serverConnection;

            _resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
            _sharedState = sharedState;

            _resources = resourcesVisibleArea;

            _resourcesManagerId = resourcesManagerId;
        }

        /// <summary>
        /// Built on first access; every later read returns the same cached instance.
        /// </summary>
        public WorkTimeManager DefaultWorkTimeManager => _defaultWm ?? (_defaultWm = GetDefaultWm());
        #endregion

        public void Init()
        {
            // Links the tracked resource-id set with this instance's id in the shared state.
            _sharedState.AddUsage(_resources, _resourcesManagerId);
        }

        #region Методы

        #region Private

        private WorkTimeManager GetDefaultWm()
        {
            if (_defaultWm == null)
            {
                CalendarReferenceObject calendar = _serverConnection.References.GlobalParameters.GlobalCalendar;
                // The working times are read once here, and the lambda returns that captured value
                // on each call instead of reading the global calendar again.
                var days = calendar.WorkingTimes;
                _defaultWm = new XWorkTimeManager(() => days);
            }

            return _defaultWm;
        }

        internal void Set(int resourceId, WorkTimeManager manager)
        {
            _sharedState.Set(resourceId, manager, _resourcesManagerId);
            // Adding the id is what makes the resource visible to GetWmByResource and the calendar
            // getters; without it they return null.
            _resources.Add(resourceId);
        }

        internal void SetCalendar(int resourceId, CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges)
        {
            _sharedState.SetCalendar(resourceId, calendar, calendarChanges, _resourcesManagerId);
            _resources.Add(resourceId);
        }

        internal void Clear()
        {
            _sharedState.Clear(_resourcesManagerId);
        }
        #endregion

        #region Internal

        public WorkTimeManager GetWmByResource(ProjectResourcesReferenceObject resource)
        {
            // An unregistered or null resource gives null rather than the default manager, so
            // callers must handle null.
            if (resource is null || !_resources.Contains(resource.SystemFields.Id))
                return null;

            return _sharedState.GetWmByResource(resource);
        }

        internal WorkTimeManager GetWmbyRu(ResourcesUsedReferenceObject resourceUsed)
        {
            // Dispatches on the runtime type; any other subtype goes through the as cast, so a
            // non-expendable type of another kind reaches the expendable overload as null.
            return resourceUsed switch
            {
                NonExpendableResourcesUsedReferenceObject nonExpUsed => GetWmbyRu(nonExpUsed),
                GroupUsedResourcesUsedReferenceObject groupUsed => GetWmbyRu(groupUsed),
                _ => GetWmbyRu(resourceUsed as ExpendableResourcesUsedReferenceObject),
            };
        }

        internal WorkTimeManager GetWmbyRu(ExpendableResourcesUsedReferenceObject resourceUsed)
        {
            // The project comes from the service first; if that result is not a ProjectElement,
            // the usage's own Project link is used, and only when both are missing is the default
            // manager returned.
            var project = _projectsService.GetProjectByRu(resourceUsed) as ProjectElement ?? resourceUsed?.Project;
            if (project is null)
                return DefaultWorkTimeManager;

            return _sharedState.GetWmByProject(project);
        }

        public WorkTimeManager GetWmbyRu(NonExpendableResourcesUsedReferenceObject resourceUsed)
        {
            // The relation storage is tried before the usage's Resource link; the result still
            // passes the registration check in GetWmByResource.
            ProjectResourcesReferenceObject resource = _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed) ?? resourceUsed?.Resource;
            return GetWmByResource(resource);
        }

        public WorkTimeManager GetWmbyRu(GroupUsedResourcesUsedReferenceObject resourceUsed)
        {
            // Собрать календари
            if (resourceUsed is null || resourceUsed.Project is null)
                return null;

            List<NonExpendableResourcesReferenceObject> resources = resourceUsed.Project.GetGroupUsedIncludedNonExpendableResources(resourceUsed.GroupUsed.GetGuid());
            // A group with no included resources takes its project's manager instead.
            if (!resources.Any())
                return GetWmByProject(resourceUsed.Project);

            // Resources without a registered manager are dropped before the union, so only
            // registered resources shape the result.
            IEnumerable<WorkTimeManager> wms = resources.Select(GetWmByResource).SkipNulls();
            return WorkTimeManager.Union(wms.ToArray());
        }

        internal WorkTimeManager GetWmByProject(ReferenceObject project)
        {
            // A null or non-ProjectElement project gives null here, unlike the expendable path,
            // which falls back to the default.
            if (project is not ProjectElement projectElement)
                return null;

            return _sharedState.GetWmByProject(projectElement);
        }

        internal IWorkTimeChangeCollection GetProjectCalendarChanges(ResourcesUsedReferenceObject resourceUsed)
        {
            if (_projectsService.GetProjectByRu(resourceUsed) is not ProjectElement project)
                return null;

            OneToManyRelation relation = project.Links.ToMany[ProjectManagementReferenceObject.RelationKeys.CalendarChanges];
            // The relation's link reference is returned only when the project has linked
            // calendar-change objects; otherwise the result is null.
            return relation.IsEmptyLinkedObjects ? null : (CalendarChangesReference)relation.LinkReference;
        }

        internal CalendarReferenceObject GetCalendarForResource(ProjectResourcesReferenceObject resource)
        {
            // Follows the same registration rule as GetWmByResource: unknown ids give null.
            if (resource == null || !_resources.Contains(resource.SystemFields.Id))
                return null;

            return _sharedState.GetCalendarForResource(resource);
        }

        internal List<WorkTimeReferenceObject> GetCalendarChangesForResource(ProjectResourcesReferenceObject resource)
        {
            if (resource == null || !_resources.Contains(resource.SystemFields.Id))
                return null;

            return _sharedState.GetCalendarChangesForResource(resource);
        }
        #endregion
        #endregion
    }
}
