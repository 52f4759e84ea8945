/*
 * Finds services of a given name on the network by sending a serialized request and turning
 * responses into DiscoveryService objects. Each static Search and SearchAsync overload creates a
 * short-lived client, runs SearchCore or SearchCoreAsync, and disposes it; the callback overload
 * instead returns a DiscoveryWatcherClient. Responses arrive through OnResponseReceived, which
 * records them in a static cache shared by all clients and in the per-instance result set, then
 * signals a wait event. Targeted searches check the cache first and then poll the result set until
 * a match appears or time runs out, while untargeted searches wait out the full search time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.RPC.Discovery
{
	public class DiscoveryClient : DiscoveryChannel
	{
		#region Поля

		private const string _serviceDiscoveryKey = "Service discovery";

		/// <summary>
		/// Shared by all clients and guarded by locking the set itself; entries older than ten
		/// minutes are pruned whenever GetCachedServices reads it.
		/// </summary>
		private static readonly HashSet<DiscoveryService> _cacheResults = new HashSet<DiscoveryService>();
		/// <summary>
		/// Holds only this instance's responses; guarded by locking the set, because
		/// OnResponseReceived writes it while searches read it.
		/// </summary>
		private readonly HashSet<DiscoveryService> _searchResults = new HashSet<DiscoveryService>();

		/// <summary>
		/// Set on each response so that the synchronous targeted search can wake before its
		/// iteration interval ends.
		/// </summary>
		private readonly AutoResetEvent _serviceFoundEvent = new AutoResetEvent(false);

		#endregion

		#region Конструкторы

		/// <summary>
		/// Both null and empty names are rejected with ArgumentNullException.
		/// </summary>
		protected DiscoveryClient(string serviceName)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentNullException(nameof(serviceName));

			ServiceName = serviceName;
		}

		#endregion

		#region Свойства

		public string ServiceName { get; }

		#endregion

		#region Методы

		/// <summary>
		/// Starts a callback-driven search and returns the watcher; disposing it stops its timers
		/// and reports completion with the results so far, unless completion was already reported.
		/// </summary>
		public static IDisposable Search(string serviceName, Action<DiscoveryService> onServiceFinded, Action<DiscoveryService[]> onSearchComplete, TimeSpan searchTime = default(TimeSpan))
		{
			var client = new DiscoveryWatcherClient(serviceName);
			client.Search(onServiceFinded, onSearchComplete, searchTime);
			return client;
		}

		/// <summary>
		/// Untargeted search: it waits the whole search time and then returns everything collected.
		/// </summary>
		public static IReadOnlyCollection<DiscoveryService> Search(string serviceName, TimeSpan searchTime = default(TimeSpan))
		{
			using (var deviceLocator = new DiscoveryClient(serviceName))
			{
				return deviceLocator.SearchCore(null, null, 0, searchTime);
			}
		}

		/// <summary>
		/// A null instance name becomes empty, so matching compares instance names and never ports.
		/// </summary>
		public static DiscoveryService Search(string serviceName, string serverName, string instanceName, TimeSpan searchTime = default(TimeSpan))
		{
			if (string.IsNullOrEmpty(serverName))
				throw new ArgumentNullException(nameof(serverName));

			instanceName ??= string.Empty;

			using (var deviceLocator = new DiscoveryClient(serviceName))
			{
				return deviceLocator.SearchCore(serverName, instanceName, 0, searchTime).FirstOrDefault();
			}
		}

		/// <summary>
		/// Passes a null instance name, which makes matching compare ports instead of instance
		/// names.
		/// </summary>
		public static DiscoveryService Search(string serviceName, string serverName, int port, TimeSpan searchTime = default(TimeSpan))
		{
			if (port <= 0)
				throw new ArgumentException(nameof(port));

			using (var deviceLocator = new DiscoveryClient(serviceName))
			{
				return deviceLocator.SearchCore(serverName, null, port, searchTime).FirstOrDefault();
			}
		}

		public static async Task<IReadOnlyCollection<DiscoveryService>> SearchAsync(string serviceName,
			TimeSpan searchTime = default(TimeSpan), CancellationToken cancellationToken = default(CancellationToken))
		{
			using (var deviceLocator = new DiscoveryClient(serviceName))
				return await deviceLocator.SearchCoreAsync(null, null, 0, searchTime, cancellationToken)
					.ConfigureAwait(false);
		}

		public static async Task<DiscoveryService> SearchAsync(string serviceName, string serverName, string instanceName,
			TimeSpan searchTime = default(TimeSpan), CancellationToken cancellationToken = default(CancellationToken))
		{
			instanceName ??= string.Empty;

			using (var deviceLocator = new DiscoveryClient(serviceName))
			{
				return (await deviceLocator.SearchCoreAsync(serverName, instanceName, 0, searchTime, cancellationToken)
					.ConfigureAwait(false)).FirstOrDefault();
			}
		}

		public static async Task<DiscoveryService> SearchAsync(string serviceName, string serverName, int port,
			TimeSpan searchTime = default(TimeSpan), CancellationToken cancellationToken = default(CancellationToken))
		{
			using (var deviceLocator = new DiscoveryClient(serviceName))
			{
				return (await deviceLocator.SearchCoreAsync(serverName, null, port, searchTime, cancellationToken)
					.ConfigureAwait(false)).FirstOrDefault();
			}
		}

		/// <summary>
		/// Only an IP string equal to the address from Networks.GetLoopbackIPAddress is replaced,
		/// by the machine name; null, non-IP names and other addresses are left unchanged.
		/// </summary>
		private static void ResolveServerName(ref string serverName)
		{
			if (serverName == null || !IPAddress.TryParse(serverName, out var ipAddress))
				return;

			var loopbackInterface = Networks.GetLoopbackIPAddress();

			if (ipAddress.Equals(loopbackInterface))
				serverName = Environment.MachineName;
		}

		/// <summary>
		/// Backs every synchronous overload; it returns an empty array on timeout or on any
		/// exception, and the finally block always stops response listening and returns the pooled
		/// request buffer.
		/// </summary>
		private IReadOnlyCollection<DiscoveryService> SearchCore(string serverName, string instanceName, int port, TimeSpan searchTime)
		{
			// A zero or negative time, including the default TimeSpan, falls back to
			// DiscoveryConstants.DefaultSearchTime.
			if (searchTime.TotalSeconds <= 0)
				searchTime = DiscoveryConstants.DefaultSearchTime;

			ResolveServerName(ref serverName);

			var messageData = MessageSerializer.Serialize(ServiceName, serverName, instanceName, port);

			try
			{
				if (serverName == null)
				{
					SendMessageAsync(messageData);

					// Blocks the calling thread for the full search time without checking results
					// early, and returns the live set itself rather than a copy.
					Thread.Sleep(searchTime);

					return _searchResults;
				}

				// A cached entry younger than ten minutes answers the search with no network
				// traffic.
				if (TryFindInCache(serverName, instanceName, port, out var findedService))
					return new[] { findedService };

				StartListen();

				// Counts completed waits; the request is sent only on the 3rd, 10th and 14th, so
				// on this path nothing is sent until three waits have passed.
				var tiks = 0;
				var expiredTime = DateTime.Now.Add(searchTime);

				while (true)
				{
					// Returns early when a response sets the event and otherwise after the
					// iteration interval; either way the result set is checked next.
					_serviceFoundEvent.WaitOne(DiscoveryConstants.IterationMilliseconds);

					if (TryFind(serverName, instanceName, port, out findedService))
						return new[] { findedService };

					if (DateTime.Now > expiredTime)
						return Array.Empty<DiscoveryService>();

					tiks++;

					if (tiks == 3 || tiks == 10 || tiks == 14)
						SendMessageAsync(messageData);
				}
			}
			catch
			{
				// Any failure, including one thrown from TryFind, is reported as nothing found.
				return Array.Empty<DiscoveryService>();
			}
			finally
			{
				StopListeningForResponsesAsync();
				ArrayBuffers<byte>.ReturnSegment(messageData);
			}
		}

		/// <summary>
		/// Async counterpart of SearchCore; it polls with Task.Delay instead of the event, so it
		/// only notices a response at the next interval, and it resends on the 3rd, 14th and 32nd
		/// iteration.
		/// </summary>
		private async Task<IReadOnlyCollection<DiscoveryService>> SearchCoreAsync(string serverName, string instanceName, int port,
			TimeSpan searchTime, CancellationToken cancellationToken)
		{
			if (searchTime.TotalSeconds <= 0)
				searchTime = DiscoveryConstants.DefaultSearchTime;

			ResolveServerName(ref serverName);

			var messageData = MessageSerializer.Serialize(ServiceName, serverName, instanceName, port);

			try
			{
				if (serverName == null)
				{
					SendMessageAsync(messageData);

					try
					{
						// Cancellation ends the delay early; the exception is swallowed so the
						// results gathered so far are still returned.
						await Task.Delay(searchTime, cancellationToken)
							.ConfigureAwait(false);
					}
					catch
					{
					}

					return _searchResults;
				}

				if (TryFindInCache(serverName, instanceName, port, out var findedService))
					return new[] { findedService };

				StartListen();

				var tiks = 0;
				var expiredTime = DateTime.Now.Add(searchTime);

				while (true)
				{
					try
					{
						// A cancelled delay is swallowed here as well; the check below then
						// returns an empty result.
						await Task.Delay(DiscoveryConstants.IterationMilliseconds, cancellationToken)
							.ConfigureAwait(false);
					}
					catch
					{
					}

					if (TryFind(serverName, instanceName, port, out findedService))
						return new[] { findedService };

					if (cancellationToken.IsCancellationRequested || DateTime.Now > expiredTime)
						return Array.Empty<DiscoveryService>();

					tiks++;

					if (tiks == 3 || tiks == 14 || tiks == 32)
						SendMessageAsync(messageData);
				}
			}
			catch
			{
				return Array.Empty<DiscoveryService>();
			}
			finally
			{
				StopListeningForResponsesAsync();
				ArrayBuffers<byte>.ReturnSegment(messageData);
			}
		}

		/// <summary>
		/// Returns null, not an empty list, when the cache is empty; otherwise returns a copy from
		/// which stale entries have been removed from both the copy and the cache.
		/// </summary>
		protected static List<DiscoveryService> GetCachedServices()
		{
			lock (_cacheResults)
			{
				if (_cacheResults.Count == 0)
					return null;

				var result = _cacheResults.ToList();

				// Walks backwards so that removals don't shift entries still to be visited.
				// Example: an entry created 11 minutes ago gives TotalMinutes 11 > 10 and is
				// dropped.
				for (var i = result.Count - 1; i >= 0; i--)
				{
					var service = result[i];

					// Выкидываем устаревшие
					if (DateTime.Now.Subtract(service.CreationDate).TotalMinutes > 10)
					{
						_cacheResults.Remove(service);
						result.Remove(service);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Matches the server name ignoring case, then the instance name when one is given,
		/// otherwise the port; the first match wins. Callers only reach this with a non-null server
		/// name.
		/// </summary>
		private static bool TryFindInCache(string serverName, string instanceName, int port, out DiscoveryService findedService)
		{
			findedService = null;

			var cachedServices = GetCachedServices();

			if (cachedServices.IsNullOrEmpty())
				return false;

			foreach (var service in cachedServices)
			{
				if (!serverName.Equals(service.ServerName, StringComparison.OrdinalIgnoreCase))
					continue;

				if (instanceName != null)
				{
					if (!instanceName.Equals(service.InstanceName, StringComparison.OrdinalIgnoreCase))
						continue;
				}
				else
				{
					if (port != service.Port)
						continue;
				}

				findedService = service;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Applies the same matching as TryFindInCache to a snapshot of this search's results, and
		/// also removes each non-matching entry it passes from the live set, so later polls scan
		/// fewer entries.
		/// </summary>
		private bool TryFind(string serverName, string instanceName, int port, out DiscoveryService findedService)
		{
			findedService = null;

			DiscoveryService[] services;

			lock (_searchResults)
			{
				if (_searchResults.Count == 0)
					return false;

				services = _searchResults.ToArray();
			}

			foreach (var service in services)
			{
				if (!serverName.Equals(service.ServerName, StringComparison.OrdinalIgnoreCase))
				{
					lock (_searchResults)
						_searchResults.Remove(service);

					continue;
				}

				if (instanceName != null)
				{
					if (!instanceName.Equals(service.InstanceName, StringComparison.OrdinalIgnoreCase))
					{
						lock (_searchResults)
							_searchResults.Remove(service);

						continue;
					}
				}
				else
				{
					if (port != service.Port)
					{
						lock (_searchResults)
							_searchResults.Remove(service);

						continue;
					}
				}

				findedService = service;

				return true;
			}

			return false;
		}

		protected DiscoveryService[] GetServicesSafe()
		{
			lock (_searchResults)
				return _searchResults.ToArray();
		}

		/// <summary>
		/// A response that DiscoveryServiceCreator cannot turn into a service is ignored.
		/// </summary>
		protected override void OnResponseReceived(NotifyMessage message)
		{
			var service = DiscoveryServiceCreator.FromMessage(message);

			if (service == null)
				return;

			lock (_cacheResults)
			{
				// HashSet.Add keeps an existing equal element, so removing first lets the newer
				// object, with its newer creation date, replace it in the cache.
				_cacheResults.Remove(service);
				_cacheResults.Add(service);
			}

			lock (_searchResults)
				_searchResults.Add(service);

			// Signalled only after both sets are updated, so a woken search sees the new entry;
			// the subclass hook runs last.
			_serviceFoundEvent.Set();

			OnServiceFinded(service);
		}

		protected virtual void OnServiceFinded(DiscoveryService service)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopListeningForBroadcastsAsync();
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
