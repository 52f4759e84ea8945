/*
 * Ties one server exchange client to a string token and a cancellation source, and registers a
 * static-reference change watcher with NotificationManager for the wrapper's lifetime. IsAlive
 * probes the client's channel, Cancel signals the token handed out by Cancellation, and Dispose
 * removes the subscription and closes the channel.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.EventService.Contract;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Server.EventServer
{
	internal class EventServiceWrapper : IDisposable
	{
		private bool _disposedValue;

		private CancellationToken? _cancellationToken;

		private readonly CancellationTokenSource _cancellationTokenSource;

		public string Token { get; set; }
		public ServerExchangeClient Client { get; set; }
		/// <summary>
		/// The token is read from the source once and then cached in the nullable field.
		/// </summary>
		public CancellationToken Cancellation => _cancellationToken ?? (_cancellationToken = _cancellationTokenSource.Token).Value;

		/// <summary>
		/// Kept as one pair so Dispose unsubscribes exactly the pair the constructor subscribed.
		/// </summary>
		private readonly KeyValuePair<WatchKey, WatcherItem> _subscription;

		public EventServiceWrapper(ServerExchangeClient client, string token)
		{
			Token = token;
			Client = client;

			_cancellationTokenSource = new CancellationTokenSource();
			_subscription = new KeyValuePair<WatchKey, WatcherItem>(
				new ObjectWatchKey(NotificationType.StaticReference, default, default),
				new StaticReferenceChangeWatcher());

			NotificationManager.Subscribe(_subscription.Key, _subscription.Value);
		}

		public bool IsAlive()
		{
			// A null client, or any channel state other than Run, Opening or Opened, reports false
			// without probing the channel.
			if (Client is not null and { Channel.State: ServiceState.Run or ServiceState.Opening or ServiceState.Opened })
			{
				try
				{
					return Client.Channel.IsAlive();
				}
				catch (ServiceNotFoundException)
				{
					// A missing service or a disposed channel counts as not alive, while any other
					// exception propagates to the caller.
					return false;
				}
				catch (ObjectDisposedException)
				{
					return false;
				}
				catch (Exception)
				{
					throw;
				}
			}

			return false;
		}

		public bool TokenEquals(string token) => Token == token;

		public void Cancel()
		{
			// Returns silently after Dispose, because the source has already been disposed.
			if (_disposedValue)
			{
				return;
			}

			_cancellationTokenSource.Cancel();
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_cancellationTokenSource.Dispose();
					NotificationManager.Unsubscribe(new[] { _subscription });
					Client.Channel.Close();
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
