/*
 * Announces local services and answers searches for them. Services are registered with AddService.
 * Start, on the default scheduler, prepares the NotifyMessage serializer, listens for broadcast
 * requests and announces each registered service once. Each incoming SearchMessage is handled off
 * the receiving thread by SendNotificationByFilter, which replies with the serialized
 * notifications that match it.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.RPC.Discovery
{
	public sealed class DiscoveryServer : DiscoveryChannel
	{
		#region Поля

		private readonly List<DiscoveryServiceData> _serviceDataList = new List<DiscoveryServiceData>();

		#endregion

		#region Методы

		public void Start()
		{
			// Returns at once; StartCore does nothing if the server was disposed before it runs.
			new Action(StartCore).StartOnDefaultScheduler();
		}

		private void StartCore()
		{
			if (IsDisposed)
				return;

			DataSerializerManager.Prepare<NotifyMessage>(DataSerializerAlgorithm.SystemBinary);

			BeginListeningForBroadcasts();

			SendNotification();
		}

		public void Stop()
		{
			StopListeningForBroadcastsAsync();
			StopListeningForResponsesAsync();
		}

		/// <summary>
		/// Copying under the lock means an AddService call during an announcement loop cannot break
		/// the list enumeration.
		/// </summary>
		private DiscoveryServiceData[] GetSafeServiceDataList()
		{
			lock (_serviceDataList)
				return _serviceDataList.ToArray();
		}

		/// <summary>
		/// Services added after Start go out only in answer to later matching requests, because the
		/// start-up announcement runs once.
		/// </summary>
		public void AddService(NotifyMessage serviceInfo)
		{
			var service = new DiscoveryServiceData(serviceInfo);

			lock (_serviceDataList)
				_serviceDataList.Add(service);
		}

		private void SendNotification()
		{
			var serviceDataList = GetSafeServiceDataList();

			foreach (var serviceData in serviceDataList)
			{
				if (IsDisposed)
					return;

				SendMessageAsync(serviceData.SerializedNotify);
			}
		}

		/// <summary>
		/// A request naming another machine is ignored. Otherwise each service with the same
		/// service name, compared case-insensitively, is sent; when a server name is given, the
		/// instance name must also match, or the port when no instance name is set. For example, a
		/// request carrying only a service name gets every service with that name.
		/// </summary>
		private void SendNotificationByFilter(SearchMessage message)
		{
			var messageServerName = message.ServerName;
			var needFilterServerName = messageServerName != null;

			if (needFilterServerName && !Environment.MachineName.Equals(messageServerName, StringComparison.OrdinalIgnoreCase))
				return;

			var serviceDataList = GetSafeServiceDataList();

			foreach (var serviceData in serviceDataList)
			{
				if (IsDisposed)
					return;

				var notifyServiceName = serviceData.Notify.ServiceName;

				if (!notifyServiceName.Equals(message.ServiceName, StringComparison.OrdinalIgnoreCase))
					continue;

				if (needFilterServerName)
				{
					var messageInstanceName = message.InstanceName;

					if (messageInstanceName != null)
					{
						if (!messageInstanceName.Equals(serviceData.Notify.InstanceName, StringComparison.OrdinalIgnoreCase))
							continue;
					}
					else
					{
						if (message.Port != serviceData.Notify.Port)
							continue;
					}
				}

				SendMessageAsync(serviceData.SerializedNotify);
			}
		}

		protected override void OnDeserializeMessage(SearchMessage message)
		{
			new Action(() =>
			{
				base.OnDeserializeMessage(message);

			}).StartOnDefaultScheduler();
		}

		protected override void OnRequestReceived(SearchMessage message)
		{
			if (IsDisposed)
				return;

			new Action(() => SendNotificationByFilter(message))
				.StartOnDefaultScheduler();
		}

		#endregion
	}
}
