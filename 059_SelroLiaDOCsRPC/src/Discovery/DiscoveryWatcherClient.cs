/*
 * Runs a search that reports through callbacks instead of blocking: cached services are reported
 * at once, then each new response through OnServiceFinded. Search sends the request and starts two
 * timers, one that resends it and one that ends the search after at least one second. When the
 * stop timer fires, or on Dispose, Complete passes a snapshot of the results to the completion
 * callback.
 */
using System;
using System.Timers;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Extensions;

// ReSharper disable LocalizableElement

namespace SelroLia.DOCs.RPC.Discovery
{
	internal sealed class DiscoveryWatcherClient : DiscoveryClient
	{
		#region Поля

		/// <summary>
		/// Counts the resends left after the first request. With the 350 ms timer, resends go out
		/// at about 350 and 700 ms; on the third tick the count reaches -1 and the timer is
		/// disposed, so three requests go out in all.
		/// </summary>
		private int _broadcastAttemps = 2;

		private Action<DiscoveryService> _onServiceFinded;
		private Action<DiscoveryService[]> _onSearchComplete;
		private volatile bool _completed;

		private Timer _stopTimer;
		private Timer _broadcastTimer;

		private ArraySegment<byte> _messageData;

		#endregion

		#region Конструкторы

		internal DiscoveryWatcherClient(string serviceName)
			: base(serviceName)
		{
		}

		#endregion

		#region Методы

		public void Search(Action<DiscoveryService> onServiceFinded, Action<DiscoveryService[]> onSearchComplete,
			TimeSpan searchTime)
		{
			_onServiceFinded = onServiceFinded ?? throw new ArgumentNullException(nameof(onServiceFinded));
			_onSearchComplete = onSearchComplete ?? throw new ArgumentNullException(nameof(onSearchComplete));
			_completed = false;

			var cachedServices = GetCachedServices();

			if (!cachedServices.IsNullOrEmpty())
			{
				foreach (var service in cachedServices)
					_onServiceFinded(service);
			}

			BeginListeningForBroadcasts();

			// A default segment has Count 0, so a positive count means an earlier Search left a
			// pooled buffer, which is returned before a new one is taken.
			if (_messageData.Count > 0)
				ArrayBuffers<byte>.ReturnSegment(_messageData);

			_messageData = MessageSerializer.Serialize(ServiceName);
			SendMessageAsync(_messageData);

			// Search times under one second are raised to one second; for example, 500 ms becomes
			// 1000 ms.
			if (searchTime.TotalSeconds < 1)
				searchTime = new TimeSpan(0, 0, 1);

			_stopTimer = new Timer(searchTime.TotalMilliseconds);
			_stopTimer.Elapsed += StopTimer_Elapsed;
			_stopTimer.Start();

			_broadcastTimer = new Timer(350);
			_broadcastTimer.Elapsed += BroadcastTimer_Elapsed;
			_broadcastTimer.Start();
		}

		private void BroadcastTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_broadcastAttemps--;

			if (_broadcastAttemps < 0)
			{
				DisposeBroadcastTimer();
			}
			else
			{
				SendMessageAsync(_messageData);
			}
		}

		protected override void OnServiceFinded(DiscoveryService service)
		{
			_onServiceFinded(service);
		}

		private void StopTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			DisposeStopTimer();
			DisposeBroadcastTimer();
			StopListeningForBroadcastsAsync();

			Complete();
		}

		private void Complete()
		{
			var onSearchComplete = _onSearchComplete;

			if (onSearchComplete == null)
				return;

			// Once the flag is set, later calls from the stop timer or Dispose return without
			// calling back again.
			if (_completed)
				return;

			_completed = true;

			onSearchComplete(GetServicesSafe());
		}

		private void DisposeStopTimer()
		{
			if (_stopTimer == null)
				return;

			_stopTimer.Elapsed -= StopTimer_Elapsed;
			_stopTimer.Stop();
			_stopTimer.Dispose();
		}

		private void DisposeBroadcastTimer()
		{
			if (_broadcastTimer == null)
				return;

			_broadcastTimer.Elapsed -= BroadcastTimer_Elapsed;
			_broadcastTimer.Stop();
			_broadcastTimer.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Complete();
				DisposeBroadcastTimer();
				DisposeStopTimer();

				ArrayBuffers<byte>.ReturnSegment(_messageData);
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
