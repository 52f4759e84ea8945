using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Processes.Dispatching;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Представляет очередь запросов для изменения объектов.
	/// </summary>
	internal sealed class ExecuteRequestQueue
	{
		/// <summary>
		/// Pause in milliseconds between drain passes of the background task, giving late additions
		/// a chance to join the same run.
		/// </summary>
		private const int _delay = 5;
		/// <summary>
		/// Number of drain passes one background run makes before it ends and clears _runnedTask,
		/// so a run lasts at least about 10 × 5 = 50 ms.
		/// </summary>
		private const int _maxAttemps = 10;

		private Task _runnedTask;
		private readonly Queue<Bag> _requestQueue = new Queue<Bag>();

		private readonly object _requestQueueSync = new object();
		private readonly object _syncLock = new object();

		/// <summary>
		/// One queue per catalog id, so items for one catalog are processed in order while
		/// different catalogs run independently.
		/// </summary>
		private static readonly ConcurrentDictionary<int, ExecuteRequestQueue> _queues = new ConcurrentDictionary<int, ExecuteRequestQueue>();

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ExecuteRequestQueue"/>.
		/// </summary>
		/// <param name="id">Идентификатор очереди.</param>
		public ExecuteRequestQueue(int id)
		{
			Id = id;
		}

		/// <summary>
		/// Получает идентификатор очереди.
		/// </summary>
		public int Id { get; }

		#region Static

		/// <summary>
		/// Добавляет в очередь запрос на сохранение внесенных в объект изменений.
		/// </summary>
		/// <param name="referenceObject">Объект, сохранения внесенных изменений для которого необходимо отправить в очередь.</param>
		public static void EndChanges(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			// An object that is not in an editing state has nothing to save, so nothing is queued.
			if (!referenceObject.Changing)
			{
				return;
			}
			
			Add(referenceObject.Reference.Id, new ObjectBag(referenceObject));
		}

		/// <summary>
		/// Добавляет в очередь пользовательское действие для объекта.
		/// </summary>
		/// <param name="connection">Соединение с сервером.</param>
		/// <param name="referenceGuid">Глобальный идентификатор справочника.</param>
		/// <param name="action">Действие, которое необходимо поместить в очередь.</param>
		public static void ExecuteReferenceAction(ServerConnection connection, Guid referenceGuid, Action action)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}
			
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			// An unknown catalog guid is rejected here, before anything is queued.
			var reference = connection.ReferenceCatalog.Find(referenceGuid) ?? throw new ArgumentException(nameof(referenceGuid));
			Add(reference.Id, new ActionBag(action));
		}

		/// <summary>
		/// Вызывает остановку текущего потока до обработки всех объектов в очередях.
		/// </summary>
		public static void WaitAll()
		{
			// Tasks that are canceled or faulted are left out so that Task.WaitAll does not
			// rethrow their exceptions.
			Task[] runnedTasks = (from q in _queues select q.Value.GetRunnedTask()).Where(q => q != null && !q.IsCanceled && !q.IsFaulted).ToArray();

			if (runnedTasks.Length != 0)
			{
				Task.WaitAll(runnedTasks);
			}
		}

		/// <summary>
		/// Вызывает остановку текущего потока до момента обработки объектов.
		/// </summary>
		public static void WaitToNow()
		{
			// The count is read without taking _requestQueueSync, so a queue that gets an item
			// after this point may be skipped.
			var queues = _queues.Select(q => q.Value).Where(q => q._requestQueue.Count > 0).ToArray();
			if (queues.Length == 0)
			{
				return;
			}

			foreach (var queue in queues)
			{
				queue.ForceInvoke();
			}
		}
		
		/// <summary>
		/// Вызывает остановку текущего потока до момента обработки изменений для объектов, относящихся к специальному справочнику.
		/// </summary>
		/// <param name="reference">Справочник, для объектов которого требуется обработка изменений.</param>
		public static void WaitToNow(Reference reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			if (_queues.TryGetValue(reference.Id, out var queue))
			{
				queue.ForceInvoke();
			}
		}

		/// <summary>
		/// Добавляет сообщение об изменении в очередь.
		/// </summary>
		/// <param name="queueId">Идентификатор очереди для обработки.</param>
		/// <param name="bag">Изменение, которое необходимо обработать.</param>
		private static void Add(int queueId, Bag bag)
		{
			_queues.GetOrAdd(queueId, id => new ExecuteRequestQueue(id))
				.Add(bag);
		}

		#endregion
		
		#region Queue
		
		/// <summary>
		/// Добавляет изменение в очередь.
		/// </summary>
		/// <param name="bag">Изменение, которое необходимо обработать.</param>
		private void Add(Bag bag)
		{
			// The enqueue and the task check use separate locks; a running task picks up the new
			// item on one of its remaining passes.
			lock (_requestQueueSync)
			{
				_requestQueue.Enqueue(bag);
			}

			StartRun();
		}

		private void StartRun()
		{
			lock (_syncLock)
			{
				// Only one background run per queue; a new run starts only after the previous one
				// has cleared _runnedTask in its finally block.
				if (_runnedTask == null)
				{
					_runnedTask = Task.Factory.StartNew(Run).Unwrap();
				}
			}
		}

		/// <summary>
		/// Получает задачу, обрабатывающую данную очередь.
		/// Задача может быть <see langword="null"/>, если данная очередь в данный момент не обрабатывается.
		/// </summary>
		/// <returns>Задача, обрабатывающую данную очередь.</returns>
		private Task GetRunnedTask()
		{
			lock (_syncLock)
			{
				return _runnedTask;
			}
		}

		/// <summary>
		/// Немедленно обрабатывает все сообщения, находящиеся в очереди, в текущем потоке.
		/// </summary>
		private void ForceInvoke()
		{
			// The capacity is only a hint; the count is taken before the lock is held.
			var bags = new List<Bag>(_requestQueue.Count);
			lock (_requestQueueSync)
			{
				while (_requestQueue.Count > 0)
				{
					bags.Add(_requestQueue.Dequeue());
				}

				// Items run while the queue lock is held, so Add and the background Invoke block
				// until the whole batch is done.
				foreach (var bag in bags)
				{
					try
					{
						bag.Execute();
					}
					catch (Exception executeException)
					{
						WorkflowDispatcherLog.Write(executeException, "ReferenceObjectSaveQueue ForceInvoke", true);
					}
				}
			}
		}
		
		/// <summary>
		/// Запускает обработку сообщений в очереди.
		/// Этот метод доступен только из основной задачи, обрабатывающей очередь.
		/// </summary>
		private async Task Run()
		{
			try
			{
				for (int attemps = _maxAttemps; attemps > 0; attemps--)
				{
					Invoke();
					await Task.Delay(_delay).ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception executeException)
			{
				WorkflowDispatcherLog.Write(executeException, nameof(ExecuteRequestQueue), true);
			}
			finally
			{
				// Clearing the task under _syncLock lets the next Add start a fresh run.
				lock (_syncLock)
				{
					_runnedTask = null;
				}

				bool pending;
				lock (_requestQueueSync)
				{
					pending = _requestQueue.Count > 0;
				}

				if (pending)
				{
					StartRun();
				}
			}
		}
		
		/// <summary>
		/// Вызывает обработку всех сообщений в очереди.
		/// </summary>
		private void Invoke()
		{
			while (true)
			{
				lock (_requestQueueSync)
				{
					if (_requestQueue.Count == 0)
					{
						break;
					}

					// The item runs inside the lock, so queue order is kept even between the
					// background task and ForceInvoke.
					var bag = _requestQueue.Dequeue();
					try
					{
						bag.Execute();
					}
					catch (Exception executeException)
					{
						// One failing item is logged and the drain goes on with the next.
						WorkflowDispatcherLog.Write(executeException, nameof(ExecuteRequestQueue), true);
					}
				}
			}
		}
		
		#endregion
		
		#region Bag
		
		private abstract class Bag
		{
			public abstract void Execute();
		}

		private class ObjectBag : Bag
		{
			public ObjectBag(ReferenceObject @object)
			{
				Object = @object;
			}
			
			public ReferenceObject Object { get; private set; }
			
			public override void Execute()
			{
				// The object may already have been saved since it was queued; in that case this
				// step does nothing.
				if (!Object.Changing)
				{
					return;
				}
				
				Object.TryEndChanges();
			}
		}
		
		private class ActionBag : Bag
		{
			public ActionBag(Action action)
			{
				Action = action;
			}
			
			public Action Action { get; }
			
			public override void Execute()
			{
				Action.Invoke();
			}
		}
		
		#endregion
    }
}
