using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Profiler
{
	/// <summary>
	/// Централизованное хранилище данных для профилировщика обращений к базе данных.
	/// </summary>
	public static class DatabaseProfiler
	{
		/// <summary>
		/// Recursion is allowed so a service's Push may register further services without
		/// deadlocking on the same thread.
		/// </summary>
		private static readonly ReaderWriterLockSlim _servicesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private static readonly BlockingCollection<RequestInfo> _requests = new BlockingCollection<RequestInfo>();
		private static readonly List<IDatabaseProfilerService> _services = new List<IDatabaseProfilerService>();

		private static readonly ManualResetEventSlim _stopServiceEvent = new ManualResetEventSlim(false);

		/// <summary>
		/// Добавляет новый сервис в список сервисов профилировщика.
		/// </summary>
		public static void AddService(IDatabaseProfilerService service)
		{
			if (service == null)
				return;
			_servicesLock.WriteAction(() => { _services.Add(service); });
		}

		/// <summary>
		/// Добавляет запрос к базе данных в очередь обработки.
		/// </summary>
		public static void Enqueue(RequestInfo request)
		{
			// The count is read without the lock; requests are dropped while no service is
			// registered, so services must be added before queries are to be recorded.
			if (request == null || _services.Count == 0)
				return;

			_requests.Add(request);
		}

		/// <summary>
		/// Запускает обработчик очереди.
		/// </summary>
		public static void StartService()
		{
			// Once StopService sets the event, the worker is never restarted, because Reset is
			// reached only when the event is clear.
			if (_stopServiceEvent.IsSet)  // Если сервис был остановлен, то не запускаем.
				return;
			_stopServiceEvent.Reset();
			// Each call starts another worker loop; repeated calls share the queue, so one request
			// still goes to exactly one worker.
			Task.Run(ProcessCompletedRequests);
		}

		/// <summary>
		/// Регистрирует и запускает сервис обработки очереди.
		/// </summary>
		/// <param name="registerServicesBeforeStart">Типы сервисов, которые необходимо зарегистрировать.</param>
		public static void RegisterAndStart(params Type[] registerServicesBeforeStart)
		{
			if (registerServicesBeforeStart.Length > 0)
			{
				for (int i = 0; i < registerServicesBeforeStart.Length; i++)
				{
					Type serviceType = registerServicesBeforeStart[i];
					// Types that do not implement the interface are skipped silently; each valid
					// type needs a public parameterless constructor.
					if (typeof(IDatabaseProfilerService).IsAssignableFrom(serviceType))
						AddService(Activator.CreateInstance(serviceType) as IDatabaseProfilerService);
				}
			}
			StartService();
		}

		/// <summary>
		/// Останавливает сервис обработки очереди.
		/// </summary>
		public static void StopService()
		{
			_stopServiceEvent.Set();
		}

		private static void PushToServices(RequestInfo request)
		{
			if (request == null)
				return;

			_servicesLock.ReadAction(() =>
			{
				// Every service receives the same request instance under the read lock, so a slow
				// service delays all others.
				_services.ForEach(service =>
				{
					try
					{
						service.Push(request);
					}
					catch (Exception)
					{
						// Ошибка одного сервиса не прерывает обработку очереди.
					}
				});
			});
		}

		private static void ProcessCompletedRequests()
		{
			while (!_stopServiceEvent.IsSet)
			{
				// The one-second timeout lets the loop notice StopService even when the queue
				// stays empty; items still queued at stop are not pushed.
				if (_requests.TryTake(out RequestInfo request, 1000))
					PushToServices(request);
			}
		}
	}
}
