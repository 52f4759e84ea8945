using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Класс, который отвечает за временное хранение объектов <see cref="WorkTimeManager"/> в зависимости от id ресурса
	/// </summary>
	internal sealed class WorkTimeManagerCacheSharedState
	{
		/// <summary>
		/// Словарь для хранения: GUID календаря -> GUID объекта <see cref="WorkTimeManager"/>
		/// </summary>
		private readonly Dictionary<string, WorkTimeManager> _managers = new Dictionary<string, WorkTimeManager>();

		/// <summary>
		/// Словарь для хранения: id ресурса -> GUID объекта<see cref="WorkTimeManager"/>
		/// </summary>
		private readonly Dictionary<int, string> _resourceIdToWmKeyMap = new Dictionary<int, string>();

		/// <summary>
		/// Tracks which resource ids each manager has touched, so Clear removes only that manager's
		/// resource-to-key mappings.
		/// </summary>
		private readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();

		/// <summary>
		/// Tracks which calendar keys each manager has used; Clear removes those cached calculators
		/// even if other managers also used the key.
		/// </summary>
		private readonly SharedStateClearHelper<string> _sharedStateKeyClearHelper = new SharedStateClearHelper<string>();

		/// <summary>
		/// Задача объекта блокировки - блокировать потоки при обращении к общему состоянию объекта <see cref="ResourcesDataProvider"/>.
		/// </summary>
		private readonly object _locker = new object();

		/// <summary>
		/// Добавляет соотвествия связанных id для данного <see cref="WorkTimeManagerProvider"/>
		/// </summary>
		/// <param name="ids">Id ресурсов</param>
		/// <param name="resourceManagerId">Id соответствующего <see cref="WorkTimeManagerProvider"/></param>
		internal void AddUsage(IEnumerable<int> ids, int resourceManagerId)
		{
			lock (_locker)
			{
				_sharedStateClearHelper.AddUsage(ids, resourceManagerId);
			}
		}

		/// <summary>
		/// Возвращает объект <see cref="WorkTimeManager"/> из кэша, связанный с ресурсом <paramref name="resourceId"/>. Если кэш не содержит значения, метод вызывает <paramref name="fabric"/>,
		/// сохраняет возвращенный результаты в кэше и добавляет их в качестве возвращаемых значений. 
		/// </summary>
		/// <param name="calendar">Календарь</param>
		/// <param name="calendarChanges">Исключения для календаря</param>
		/// <param name="resourceId">Id ресурса</param>
		/// <param name="fabric">Фабрика, создающая экземпляры <see cref="WorkTimeManager"/>. Не функция потокобезопасна, так как возможно, что по одним ключом из хранилища будут запрашиваться
		/// сразу несколько объектов. Они могут использоваться как параллельно, так и последовательно, т.е. нужно следить, чтобы экземпляры <see cref="WorkTimeManager"/> никуда не утекали. </param>
		/// <param name="resourceManagerId">Id <see cref="WorkTimeManagerProvider"/>, которому проинжектирован объект <see cref="WorkTimeManagerCacheSharedState"/></param>
		/// <returns>Значение из кэша или результат выполнения <paramref name="fabric"/>, соотвествующий объекту <see cref="WorkTimeManager"/>.</returns>
		public WorkTimeManager GetOrAdd(CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges, int resourceId, Func<WorkTimeManager> fabric, int resourceManagerId)
		{
			// Usage is recorded before taking the lock; this relies on the helper tolerating
			// concurrent calls, since the other AddUsage calls here hold _locker.
			_sharedStateClearHelper.AddUsage(resourceId, resourceManagerId);
			// The key is built outside the lock; for a calendar with no exceptions it ends with a
			// bare ";".
			string key = GetKey(calendar, calendarChanges);
			_sharedStateKeyClearHelper.AddUsage(key, resourceManagerId);
			lock (_locker)
			{
				string value;
				// The resource's mapping is trusted only when it points at the current key and
				// that key is still cached; Clear may have dropped the calculator while the
				// mapping survived.
				if (_resourceIdToWmKeyMap.TryGetValue(resourceId, out value) && value == key && _managers.TryGetValue(value, out WorkTimeManager manager))
				{
					return manager;
				}
				// Another resource with the same calendar and exceptions already has a calculator,
				// so it is shared and this resource is remapped to it.
				if (_managers.TryGetValue(key, out manager))
				{
					_resourceIdToWmKeyMap[resourceId] = key;
					return manager;
				}
			}
			// The factory runs outside the lock so slow construction does not block other callers;
			// two threads may both build one for the same key, and only one is kept.
			var workTimeManager = fabric();
			lock (_locker)
			{
				string value;
				// Re-check after building: if another thread stored a calculator for this resource
				// and key meanwhile, that one wins and the new instance is discarded.
				if (_resourceIdToWmKeyMap.TryGetValue(resourceId, out value) && value == key && _managers.TryGetValue(value, out WorkTimeManager manager))
				{
					return manager;
				}
				// Both maps are overwritten here, so a calculator cached under this key by another
				// resource's call is replaced by this instance.
				_resourceIdToWmKeyMap[resourceId] = key;
				_managers[key] = workTimeManager;
				return workTimeManager;
			}
		}

		/// <summary>
		/// Возвращает объект <see cref="WorkTimeManager"/> из кэша, связанный с календарём <paramref name="calendar"/>. Если кэш не содержит значения, метод вызывает <paramref name="fabric"/>,
		/// сохраняет возвращенный результаты в кэше и добавляет их в качестве возвращаемых значений. 
		/// </summary>
		/// <param name="calendar">Календарь</param>
		/// <param name="calendarChanges">Исключения для календаря</param>
		/// <param name="fabric">Фабрика, создающая экземпляры <see cref="WorkTimeManager"/>. Не функция потокобезопасна, так как возможно, что по одним ключом из хранилища будут запрашиваться
		/// сразу несколько объектов. Они могут использоваться как параллельно, так и последовательно, т.е. нужно следить, чтобы экземпляры <see cref="WorkTimeManager"/> никуда не утекали. </param>
		/// <param name="resourceManagerId">Id <see cref="WorkTimeManagerProvider"/>, которому проинжектирован объект <see cref="WorkTimeManagerCacheSharedState"/></param>
		/// <returns>Значение из кэша или результат выполнения <paramref name="fabric"/>, соотвествующий объекту <see cref="WorkTimeManager"/>.</returns>
		public WorkTimeManager GetOrAdd(CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges, Func<WorkTimeManager> fabric, int resourceManagerId)
		{
			// Unlike the per-resource overload, no resource usage is recorded; only the key is
			// tied to the manager for Clear.
			string key = GetKey(calendar, calendarChanges);
			_sharedStateKeyClearHelper.AddUsage(key, resourceManagerId);
			lock (_locker)
			{
				if (_managers.TryGetValue(key, out WorkTimeManager manager))
				{
					return manager;
				}
			}

			// Built outside the lock; a concurrent caller may also build one, and the first stored
			// instance is returned to both.
			var workTimeManager = fabric();
			lock (_locker)
			{
				// Whichever thread stores first wins, so every caller for one key gets the same
				// instance.
				if (_managers.TryGetValue(key, out WorkTimeManager manager))
				{
					return manager;
				}
				_managers[key] = workTimeManager;
				return workTimeManager;
			}
		}

		/// <summary>
		/// Возвращает ключ календаря с учётом его исключений
		/// </summary>
		/// <param name="calendar">Календарь</param>
		/// <param name="calendarChanges">Исключения для календаря</param>
		/// <returns>Ключ для кэша</returns>
		private string GetKey(CalendarReferenceObject calendar, List<WorkTimeReferenceObject> calendarChanges) =>
			$"{calendar.Guid};{calendarChanges.OrderBy(x => x.Guid).Select(x => x.Guid.ToString()).Join(";")}";

		/// <summary>
		/// Очищает кэш для того <see cref="WorkTimeManagerProvider"/>, которому прменяюится операция <see cref="WorkTimeManagerProvider.Clear"/>
		/// </summary>
		/// <param name="resourceManagerId">Id <see cref="WorkTimeManagerProvider"/>, которому проинжектирован объект <see cref="WorkTimeManagerCacheSharedState"/></param>
		internal void Clear(int resourceManagerId)
		{
			lock (_locker)
			{
				// Both clears happen under one lock so no GetOrAdd sees a resource mapping whose
				// key was half-removed.
				_sharedStateClearHelper.ClearRm(resourceManagerId)
					.ForEach(x => _resourceIdToWmKeyMap.Remove(x));
				_sharedStateKeyClearHelper.ClearRm(resourceManagerId)
					.ForEach(x => _managers.Remove(x));
			}
		}
	}
}
