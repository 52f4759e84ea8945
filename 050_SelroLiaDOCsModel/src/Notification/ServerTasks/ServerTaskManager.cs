using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;

using ServerEventHandler = SelroLia.DOCs.Model.Notification.ServerEventHandlers.ServerEventHandler;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	/// <summary>
	/// Client-side entry point for server jobs and server event handlers; event handlers are cached
	/// per manager after the first load.
	/// </summary>
	public class ServerTaskManager
	{
		public ServerTaskManager(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ServerConnection Connection { get; }

		protected ServerTask CreateInstanceOfServerTask(Data.ServerTask data)
		{
			return data is null ? null : new ServerTask(Connection, data);
		}

		protected static void Update(ServerTask task, ServerTask actualTask)
		{
			task.Update(actualTask);
		}

		protected static void SetIsDeleted(ServerTask task)
		{
			task.SetIsDeleted();
		}

		#region GetTask

		public ServerTask GetTask(int id)
		{
			// Ids of zero or below are never sent to the server; null is returned instead.
			if (id <= 0)
				return null;

			var data = Connection.Server.GetServerTask(new GuidKey(id), new ModelCallContext());
			return CreateInstanceOfServerTask(data);
		}

		public async Task<ServerTask> GetTaskAsync(int id, CancellationToken token = default)
		{
			if (id <= 0)
				return null;

			var data = await Connection.Server.GetServerTaskAsync(new GuidKey(id), new ModelCallContext(token)).ConfigureAwait(false);
			return CreateInstanceOfServerTask(data);
		}

		public ServerTask GetTask(Guid guid)
		{
			// An empty Guid returns null without a server call.
			if (guid == Guid.Empty)
				return null;

			var data = Connection.Server.GetServerTask(new GuidKey(guid), new ModelCallContext());
			return CreateInstanceOfServerTask(data);
		}

		public async Task<ServerTask> GetTaskAsync(Guid guid, CancellationToken token = default)
		{
			if (guid == Guid.Empty)
				return null;

			var data = await Connection.Server.GetServerTaskAsync(new GuidKey(guid), new ModelCallContext(token)).ConfigureAwait(false);
			return CreateInstanceOfServerTask(data);
		}

		public List<ServerTask> GetTasks()
		{
			return GetTasks(null);
		}

		public Task<List<ServerTask>> GetTasksAsync(CancellationToken token = default)
		{
			return GetTasksAsync(null, token);
		}

		protected List<ServerTask> GetTasks(ServerTaskLoadSettings settings)
		{
			using var converter = new ServerTaskConverter(Connection);
			// The converter is disposed when this method returns, so DataTableLoader.Load must
			// finish all use of it before then.
			return DataTableLoader.Load(converter, (s, c) => s.GetServerTasks(settings, c), true);
		}

		protected async Task<List<ServerTask>> GetTasksAsync(ServerTaskLoadSettings settings, CancellationToken token)
		{
			using var converter = new ServerTaskConverter(Connection, token);
			return await DataTableLoader.LoadAsync(converter, (s, c) => s.GetServerTasksAsync(settings, c), true, token).ConfigureAwait(false);
		}

		#endregion

		public ServerTask CreateTask()
		{
			return new ServerTask(Connection);
		}

		#region DeleteTasks

		public static bool DeleteTasks(ICollection<ServerTask> tasks)
		{
			if (tasks is null) throw new ArgumentNullException(nameof(tasks));
			// An empty collection counts as success, and nothing is contacted.
			if (tasks.Count == 0) return true;

			// All tasks are deleted through the first task's connection, so every task in the
			// collection is expected to share one connection.
			var connection = tasks.First().Connection;
			// Tasks without a positive id exist only on the client; they are marked deleted
			// without a server call.
			var ids = tasks.Select(t => t.Id).Where(id => id > 0).ToArray();
			// When no task has a server id, the result is true and only the local flags change.
			bool deleted = ids.Length == 0 || connection.Server.DeleteServerTasks(ids, new ModelCallContext());
			// Local tasks are flagged only after the server confirms, so a failed call leaves
			// every task unchanged.
			if (deleted)
			{
				foreach (var task in tasks)
					task.SetIsDeleted();
			}
			return deleted;
		}

		public static async ValueTask<bool> DeleteTasksAsync(ICollection<ServerTask> tasks, CancellationToken token = default)
		{
			if (tasks is null) throw new ArgumentNullException(nameof(tasks));
			// Same rules as DeleteTasks: empty input succeeds and the first task's connection is
			// used for all.
			if (tasks.Count == 0) return true;

			var connection = tasks.First().Connection;
			var ids = tasks.Select(t => t.Id).Where(id => id > 0).ToArray();
			bool deleted = ids.Length == 0 || await connection.Server.DeleteServerTasksAsync(ids, new ModelCallContext(token)).ConfigureAwait(false);
			if (deleted)
			{
				foreach (var task in tasks)
					task.SetIsDeleted();
			}
			return deleted;
		}

		#endregion

		#region EventHandlers

		/// <summary>
		/// A null dictionary means nothing has been loaded yet; an empty dictionary means the
		/// server has no handlers.
		/// </summary>
		private bool Loaded => !(_eventHandlers is null);

		private void LoadEventHandlers()
		{
			var handlers = Connection.Server.GetServerEventHandlers(null);
			// An empty or null server answer still gives an empty dictionary, so Loaded becomes
			// true and later calls do not reload. ToDictionary throws if two handlers share a
			// Guid.
			_eventHandlers = handlers.IsNullOrEmpty()
				? new() : handlers.Select(handler => new ServerEventHandler(Connection, handler)).ToDictionary(e => e.Guid);
		}

		private async ValueTask LoadEventHandlersAsync(CancellationToken token)
		{
			var handlers = await Connection.Server.GetServerEventHandlersAsync(token).ConfigureAwait(false);
			_eventHandlers = handlers.IsNullOrEmpty()
				? new() : handlers.Select(handler => new ServerEventHandler(Connection, handler)).ToDictionary(e => e.Guid);
		}

		/// <summary>
		/// Offline.
		/// Получает сервердный обработчик события по его идентификатору.
		/// </summary>
		/// <param name="handlerId">Идентификатор обработчика события.</param>
		/// <returns>Возвращает сервердный обработчик события.</returns>
		public ServerEventHandler GetEventHandler(Guid handlerId)
		{
			if (!Loaded)
				LoadEventHandlers();

			// An unknown id gives null rather than an exception.
			_eventHandlers.TryGetValue(handlerId, out var eventHandler);

			return eventHandler;
		}

		/// <summary>
		/// Offline.
		/// Асинхронно получает сервердный обработчик события по его идентификатору.
		/// </summary>
		/// <param name="handlerId">Идентификатор обработчика события.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Возвращает сервердный обработчик события.</returns>
		public async Task<ServerEventHandler> GetEventHandlerAsync(Guid handlerId, CancellationToken token = default)
		{
			if (!Loaded)
				await LoadEventHandlersAsync(token).ConfigureAwait(false);

			_eventHandlers.TryGetValue(handlerId, out var eventHandler);

			return eventHandler;
		}

		/// <summary>
		/// Получает список всех сервердных обработчиков событий.
		/// </summary>
		/// <param name="reload">True если нужно сначала перезагрузить список с сервера.</param>
		/// <returns>Список с информацией по всем сервердным обработчикам событий.</returns>
		public List<ServerEventHandler> GetEventHandlers(bool reload = false)
		{
			if (!Loaded || reload)
				LoadEventHandlers();

			// A copy is returned, so callers cannot change the cache through the list.
			return new(_eventHandlers.Values);
		}

		/// <summary>
		/// Асинхронно получает список всех сервердных обработчиков событий.
		/// </summary>
		/// <param name="reload">True если нужно сначала перезагрузить список с сервера.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Список с информацией по всем сервердным обработчикам событий.</returns>
		public async Task<List<ServerEventHandler>> GetEventHandlersAsync(bool reload = false, CancellationToken token = default)
		{
			if (!Loaded || reload)
				await LoadEventHandlersAsync(token).ConfigureAwait(false);

			return new(_eventHandlers.Values);
		}

		/// <summary>
		/// Offline.
		/// Создает новый сервердный обработчик событий.
		/// </summary>
		/// <returns>Вернет созданный объект сервердного обработчика событий.</returns>
		public ServerEventHandler CreateEventHandler()
		{
			return new ServerEventHandler(Connection);
		}

		/// <summary>
		/// Offline.
		/// Сохраняет сервердный обработчик события.
		/// </summary>
		/// <param name="eventHandler">Сохраняемый обработчик событий.</param>
		/// <returns>Вернет true в случае успешного выполнения данной операции, иначе false.</returns>
		public bool SaveEventHandler(ServerEventHandler eventHandler)
		{
			if (eventHandler is null)
				throw new ArgumentNullException(nameof(eventHandler));

			// The cache is loaded before saving so that the saved handler can be stored in it.
			if (!Loaded)
				LoadEventHandlers();

			bool result = eventHandler.SaveCore();
			// The cache changes only when the save succeeds; a failed save leaves it as it was.
			if (result)
			{
				if (_eventHandlers.ContainsKey(eventHandler.Guid))
				{
					// Replacing the entry makes the cache hold the instance that was just saved.
					_eventHandlers[eventHandler.Guid] = eventHandler;
				}
				else
				{
					_eventHandlers.Add(eventHandler.Guid, eventHandler);
				}
			}

			return result;
		}

		/// <summary>
		/// Offline.
		/// Асинхронно сохраняет сервердный обработчик события.
		/// </summary>
		/// <param name="eventHandler">Сохраняемый обработчик событий.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Вернет true в случае успешного выполнения данной операции, иначе false.</returns>
		public async ValueTask<bool> SaveEventHandlerAsync(ServerEventHandler eventHandler, CancellationToken token = default)
		{
			if (eventHandler is null)
				throw new ArgumentNullException(nameof(eventHandler));

			if (!Loaded)
				await LoadEventHandlersAsync(token).ConfigureAwait(false);

			bool result = await eventHandler.SaveCoreAsync(token).ConfigureAwait(false);
			if (result)
			{
				if (_eventHandlers.ContainsKey(eventHandler.Guid))
				{
					_eventHandlers[eventHandler.Guid] = eventHandler;
				}
				else
				{
					_eventHandlers.Add(eventHandler.Guid, eventHandler);
				}
			}

			return result;
		}

		/// <summary>
		/// Offline.
		/// Удаляет сервердный обработчик события на сервере.
		/// </summary>
		/// <param name="eventHandler">Обработчик события для удаления.</param>
		/// <returns>Вернет true в случае успешного выполнения данной операции, иначе false.</returns>
		public bool DeleteEventHandler(ServerEventHandler eventHandler)
		{
			if (!Loaded)
				LoadEventHandlers();

			if (eventHandler is not null)
			{
				// The handler leaves the cache before the server call and stays out of it even
				// when DeleteCore returns false.
				_eventHandlers.Remove(eventHandler.Guid);

				return eventHandler.DeleteCore();
			}
			else
				return false;
		}

		/// <summary>
		/// Offline.
		/// Асинхронно удаляет сервердный обработчик события на сервере.
		/// </summary>
		/// <param name="eventHandler">Обработчик события для удаления.</param>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Вернет true в случае успешного выполнения данной операции, иначе false.</returns>
		public async ValueTask<bool> DeleteEventHandlerAsync(ServerEventHandler eventHandler, CancellationToken token = default)
		{
			if (!Loaded)
				await LoadEventHandlersAsync(token).ConfigureAwait(false);

			if (eventHandler is not null)
			{
				// As in DeleteEventHandler, the cache entry is removed whatever the server result.
				_eventHandlers.Remove(eventHandler.Guid);

				return await eventHandler.DeleteCoreAsync(token).ConfigureAwait(false);
			}
			else
				return false;
		}

		/// <summary>
		/// Offline.
		/// Импортирует в модель сервердные обработчики событий из потока. При этом, обработчики, которые есть в модели, но отсутствуют в потоке, будут удалены.
		/// </summary>
		/// <param name="stream">Поток, содержащий информацию о сервердных обработчиках событий.</param>
		public void ImportEventHandlers(System.IO.Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			// An empty stream returns without a server call. Reading Length requires a seekable
			// stream.
			if (stream.Length == 0)
				return;

			// The cache is not refreshed here; call GetEventHandlers with reload set to pick up
			// imported handlers.
			Connection.Server.ImportServerEventHandlers(stream, null);
		}

		/// <summary>
		/// Offline.
		/// Асинхронно импортирует в модель сервердные обработчики событий из потока. При этом, обработчики, которые есть в модели, но отсутствуют в потоке, будут удалены.
		/// </summary>
		/// <param name="stream">Поток, содержащий информацию о сервердных обработчиках событий.</param>
		/// <param name="token">Токен отмены.</param>
		public async ValueTask ImportEventHandlersAsync(System.IO.Stream stream, CancellationToken token = default)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			if (stream.Length == 0)
				return;

			await Connection.Server.ImportServerEventHandlersAsync(stream, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Offline.
		/// Экспортирует в поток указанные сервердные обработчики событий.
		/// </summary>
		/// <param name="stream">Поток для экспорта.</param>
		/// <param name="handlers">Список экспортируемых обработчиков событий.</param>
		public void ExportEventHandlers(System.IO.Stream stream, IEnumerable<ServerEventHandler> handlers)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			// Throws if handlers is null. An empty selection writes nothing to the stream.
			var guidCollection = handlers.Select(h => h.Guid).ToList();
			if (guidCollection.Count == 0)
				return;

			// Data is copied in 256 KB blocks (262144 bytes); the returned server stream is
			// disposed after copying.
			using (var dataStream = Connection.Server.ExportServerEventHandlers(guidCollection, null))
				StreamHelper.Copy(dataStream, stream, 262144, true, true);
		}

		/// <summary>
		/// Offline.
		/// Асинхронно экспортирует в поток указанные сервердные обработчики событий.
		/// </summary>
		/// <param name="stream">Поток для экспорта.</param>
		/// <param name="handlers">Список экспортируемых обработчиков событий.</param>
		/// <param name="token">Токен отмены.</param>
		public async ValueTask ExportEventHandlersAsync(System.IO.Stream stream, IEnumerable<ServerEventHandler> handlers, CancellationToken token = default)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			var guidCollection = handlers.Select(h => h.Guid).ToList();
			if (guidCollection.Count == 0)
				return;

			using (var dataStream = await Connection.Server.ExportServerEventHandlersAsync(guidCollection, token).ConfigureAwait(false))
				StreamHelper.Copy(dataStream, stream, 262144, true, true);
		}

		#endregion

		public List<RaisedServerEvent> GetRaisedServerEvents(DateTime dateTime)
		{
			// Raised events can only be read over a system connection; any other connection
			// throws.
			if (!Connection.IsSystem)
				throw new InvalidOperationException();

			return Connection.Server.GetRaisedServerEvents(dateTime, null);
		}

		public async ValueTask<List<RaisedServerEvent>> GetRaisedServerEventsAsync(DateTime dateTime, CancellationToken token = default)
		{
			if (!Connection.IsSystem)
				throw new InvalidOperationException();

			return await Connection.Server.GetRaisedServerEventsAsync(dateTime, token).ConfigureAwait(false);
		}

		public List<RaisedServerEvent> GetNewOnsetDateRaisedEvents()
		{
			if (!Connection.IsSystem)
				throw new InvalidOperationException();

			return Connection.Server.GetNewOnsetDateRaisedEvents(null);
		}

		public async ValueTask<List<RaisedServerEvent>> GetNewOnsetDateRaisedEventsAsync(CancellationToken token = default)
		{
			if (!Connection.IsSystem)
				throw new InvalidOperationException();

			return await Connection.Server.GetNewOnsetDateRaisedEventsAsync(token).ConfigureAwait(false);
		}

		private Dictionary<Guid, ServerEventHandler> _eventHandlers;
	}
}
