using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Класс, который отвечает за временное хранение объектов <see cref="WorkTimeManager"/> в зависимости от id ресурса и id проекта
	/// </summary>
	internal sealed class WorkTimeManagerSharedState
	{
		/// <summary>
		/// Calendars and exceptions are passed through this storage before caching, so the stored
		/// instances are the ones it returns.
		/// </summary>
		private readonly ReferencesStorage _referenceCache;

		/// <summary>
		/// Словарь, который связывает id ресурса и <see cref="WorkTimeManager"/>
		/// </summary>
		private readonly Dictionary<int, WorkTimeManager> _workTimeManagers = new Dictionary<int, WorkTimeManager>();

		/// <summary>
		/// Словарь, который связывает id проекта и <see cref="WorkTimeManager"/>
		/// </summary>
		private readonly ConcurrentDictionary<int, WorkTimeManager> _projectWm = new ConcurrentDictionary<int, WorkTimeManager>();

		/// <summary>
		/// Словарь, который связывает id ресурса и <see cref="CalendarReferenceObject"/>
		/// </summary>
		private readonly Dictionary<int, CalendarReferenceObject> _resourcesCalendars = new Dictionary<int, CalendarReferenceObject>();

		/// <summary>
		/// Словарь, который связывает id ресурса и список <see cref="WorkTimeReferenceObject"/>, который является изменёнными исключениями для календаря.
		/// </summary>
		private readonly Dictionary<int, List<WorkTimeReferenceObject>> _resourcesCalendarChanges = new Dictionary<int, List<WorkTimeReferenceObject>>();

		/// <summary>
		/// Records which resource ids each manager set, so Clear removes only those resources'
		/// entries.
		/// </summary>
		private readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();

		/// <summary>
		/// Задача объекта блокировки - блокировать потоки при обращении к общему состоянию объекта <see cref="ResourcesDataProvider"/>.
		/// </summary>
		private readonly object _locker = new object();

		public WorkTimeManagerSharedState(ReferencesStorage referenceCache)
		{
			_referenceCache = referenceCache;
		}

		/// <summary>
		/// Добавляет соотвествия связанных id для данного <see cref="WorkTimeManagerProvider"/>
		/// </summary>
		/// <param name="ids">Id ресурсов <see cref="WorkTimeReferenceObject"/></param>
		/// <param name="resourceManagerId">Id соответствующего <see cref="WorkTimeManagerProvider"/></param>
		internal void AddUsage(IEnumerable<int> ids, int resourceManagerId)
		{
			lock (_locker)
			{
				_sharedStateClearHelper.AddUsage(ids, resourceManagerId);
			}
		}
		
		/// <summary>
		/// Устанавливает значения для ресурса, а также говорит о том, что этот ресурс используется данным <see cref="WorkTimeManagerProvider"/>
		/// </summary>
		/// <param name="resourceId">Id ресурса</param>
		/// <param name="manager">Менеджер </param>
		/// <param name="resourceManagerId">Id соответствующего <see cref="WorkTimeManagerProvider"/></param>
		internal void Set(int resourceId, WorkTimeManager manager, int resourceManagerId)
		{
			lock (_locker)
			{
				_sharedStateClearHelper.AddUsage(resourceId, resourceManagerId);
				_workTimeManagers[resourceId] = manager;
			}
		}

		/// <summary>
		/// Устанавливает календарь и изменения для календаря, а также говорит о том, что этот ресурс используется данным <see cref="WorkTimeManagerProvider"/>
		/// </summary>
		/// <param name="resourceId">Id ресурса</param>
		/// <param name="calendar"><see cref="CalendarReferenceObject"/></param>
		/// <param name="calendarChanges">Список ссылок на <see cref="CalendarReferenceObject.Changes"/>,
		/// в которые внесены изменения и помечены как удалённые в кэш-версии календаря <paramref name="calendar"/>, но которые нужно учесть.</param>
		/// <param name="resourceManagerId">Id соответствующего <see cref="WorkTimeManagerProvider"/></param>
		internal void SetCalendar(int resourceId, CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges, int resourceManagerId)
		{
			// Appending runs outside the lock because it may be slow; only the dictionary writes
			// need to be atomic.
			calendar = _referenceCache.Append(calendar, true, false);
			// Each exception is appended separately and a new list is stored, so later changes to
			// the caller's list do not reach the cache.
			calendarChanges = calendarChanges.Select(ro => _referenceCache.Append(ro, true, false)).ToList();

			lock (_locker)
			{
				// Usage is recorded together with the writes so a concurrent Clear for this
				// manager cannot miss the new entries.
				_sharedStateClearHelper.AddUsage(resourceId, resourceManagerId);
				_resourcesCalendars[resourceId] = calendar;
				_resourcesCalendarChanges[resourceId] = calendarChanges;
			}
		}

		/// <summary>
		/// Очищает кэш для того <see cref="WorkTimeManagerProvider"/>, которому прменяюится операция <see cref="WorkTimeManagerProvider.Clear"/>
		/// </summary>
		/// <param name="resourceManagerId">Id <see cref="WorkTimeManagerProvider"/>, которому проинжектирован объект <see cref="ResourcesDataProvider"/></param>
		internal void Clear(int resourceManagerId)
		{
			lock (_locker)
			{
				var resourceIds = _sharedStateClearHelper.ClearRm(resourceManagerId);
				// Project calculators are not tracked per manager, so a Clear by any manager drops
				// all of them.
				_projectWm.Clear();
				// Resources used by several managers are removed here as well, and other managers
				// will then miss them until they are set again.
				foreach (var resourceId in resourceIds)
				{
					_workTimeManagers.Remove(resourceId);
					_resourcesCalendars.Remove(resourceId);
					_resourcesCalendarChanges.Remove(resourceId);
				}
			}
		}

		/// <summary>
		///  Возвращает экземпляр <see cref="WorkTimeManager"/> для заданного <paramref name="resource"/>.
		/// </summary>
		/// <param name="resource">
		/// Объект <see cref="ProjectResourcesReferenceObject"/> - ресурс для которого требуется вычислить интерваль выполнения.
		/// </param>
		/// <returns>
		/// Экземпляр <see cref="WorkTimeManager"/> для заданного <paramref name="resource"/>.
		/// </returns>
		public WorkTimeManager GetWmByResource(ProjectResourcesReferenceObject resource)
		{
			lock (_locker)
			{
				// Returns the default (null) when the resource was never set or was cleared;
				// callers must handle it.
				return _workTimeManagers.GetDictValueOrDefault(resource.SystemFields.Id);
			}
		}

		/// <summary>
		/// Возвращает экземпляр <see cref="WorkTimeManager"/> для любого ресурса с проекта.
		/// </summary>
		/// <param name="projectElement">Корневой элемент проекта.</param>
		/// <returns>
		/// Экземпляр <see cref="WorkTimeManager"/> для любого ресурса с проекта.</returns>
		public WorkTimeManager GetWmByProject(ProjectElement projectElement)
		{
			lock (_locker)
			{
				// The lock keeps project lookups serialized with Clear; the factory reads the
				// project's own calculator once, and later calls return the cached one even if the
				// project's calculator changes.
				return _projectWm.GetOrAdd(projectElement.SystemFields.Id, id => projectElement.WorkTimeManager);
			}
		}

		/// <summary>
		/// Возвращает календарь ресурса
		/// </summary>
		/// <param name="resource">Ссылка на <see cref="ProjectResourcesReferenceObject"/></param>
		/// <returns>Календарь ресурса</returns>
		internal CalendarReferenceObject GetCalendarForResource(ProjectResourcesReferenceObject resource)
		{
			lock (_locker)
			{
				// Null when SetCalendar was not called for this resource or Clear removed it.
				return _resourcesCalendars.GetDictValueOrDefault(resource.SystemFields.Id);
			}
		}

		/// <summary>
		/// Возвращает список изменений календаря для ресурса <paramref name="resource"/>
		/// </summary>
		/// <param name="resource">Ссылка на <see cref="ProjectResourcesReferenceObject"/></param>
		/// <returns>Список исключений календаря для ресурса <paramref name="resource"/>.</returns>
		internal List<WorkTimeReferenceObject> GetCalendarChangesForResource(ProjectResourcesReferenceObject resource)
		{
			lock (_locker)
			{
				// Returns the stored list itself, not a copy; null when none was set.
				return _resourcesCalendarChanges.GetDictValueOrDefault(resource.SystemFields.Id);
			}
		}
	}
}
