/*
 * Keeps one static RPC client to the event service and rebuilds it when needed. IsConnecting
 * reuses the current client if it is alive and holds the same token; otherwise CreateServiceClient
 * builds a new one (loopback HTTP on Linux, a named pipe elsewhere) and starts a thread-pool
 * watchdog that re-checks the link about once a minute until that client is cancelled or Stop
 * runs. Outgoing notifications go through Execute, which retries once after rebuilding the client.
 * Callbacks raised by the client write task results and processed events into the database.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Authorization;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.EventService.Contract;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Server.EventServer;

internal static class EventServerConnection
{
	/// <summary>
	/// The interface exposes only IsConnecting, which forwards to the static method.
	/// </summary>
	public static IEventServerConnection Instance { get; } = new EventServerConnectionInstance();

	private static readonly Logger _logger = NLogHelper.Log;
	private static readonly object _rootSync = new();
	/// <summary>
	/// All watchdog loops share this event. Stop sets it so a waiting watchdog wakes before its
	/// minute is up; being auto-reset, one Set releases one waiter.
	/// </summary>
	private static readonly AutoResetEvent _connectEvent = new(false);

	/// <summary>
	/// The current client. It stays null until the first successful CreateServiceClient and is not
	/// set back to null after a close.
	/// </summary>
	private static EventServiceWrapper _service;

	/// <summary>
	/// Set only by Stop and never cleared. It blocks new clients and ends watchdog loops.
	/// </summary>
	private static bool _stopped;

	/// <summary>
	/// The old client is closed before the stop check, so after Stop any old client is still torn
	/// down and false is returned. With instance "A" and token "t", the pipe name is "A_t"; with no
	/// instance name it is just "t".
	/// </summary>
	private static bool CreateServiceClient(string token)
	{
		CloseClient();

		if (_stopped)
			return false;

		ClientSettings settings;

		if (CurrentOperatingSystem.IsLinux())
		{
			settings = new ClientSettings(
				$"{Networks.GetLoopbackIPAddress()}:{token}",
				CommunicationMode.HttpNet,
				DataSerializerAlgorithm.MessagePack,
				CompressionAlgorithm.LZ4,
				DateTimeKind.Unspecified, DateTimeKind.Unspecified,
				null, null, false, null, 10);
		}
		else
		{
			settings = ClientSettings.NamedPipe(
				string.IsNullOrEmpty(ServerConfiguration.InstanceName) ? token : (ServerConfiguration.InstanceName + "_" + token),
				DateTimeKind.Unspecified, DateTimeKind.Unspecified);
		}


		ServerExchangeClient client = ServiceManager.Create<ServerExchangeClient>(settings);
		// Each handler attached here must be detached in CloseClient, or a replaced client keeps
		// writing to the database.
		client.OnTaskExecuted += OnTaskExecuted;
		client.OnServerEventProcessed += OnServerEventProcessed;
		client.UpdateOnsetDateRaisedEvents += UpdateOnsetDateRaisedEvents;
		client.Channel.OperationTimeout = ServiceTimeouts.Default;

		_service = new EventServiceWrapper(client, token);

		// Each new client gets its own watchdog, which exits once CloseClient cancels this
		// wrapper.
		ThreadPool.QueueUserWorkItem(TestConnection, _service);
		return true;
	}

	private static void CloseClient()
	{
		if (_service == null)
			return;

		// Handlers are detached before cancelling so a replaced client can no longer write task
		// results into the database. Its channel is closed, which ends its notification calls
		// (open calls keep the process from exiting).
		_service.Client.OnTaskExecuted -= OnTaskExecuted;
		_service.Client.OnServerEventProcessed -= OnServerEventProcessed;
		_service.Client.UpdateOnsetDateRaisedEvents -= UpdateOnsetDateRaisedEvents;
		_service.Cancel();
		_service.Client.Channel.Close();
	}

	private static void OnTaskExecuted(object sender, TaskExecutedData data)
	{
		// Each callback opens its own database session. Errors are logged and swallowed, so a
		// failed update ends inside the handler.
		using (DatabaseClientMethodSession session = new("OnTaskExecuted", data))
		{
			using (DatabaseSession s = new(session.Database))
			{
				try
				{
					new ServerTasksGateway(s.Database, null).OnExecuted(data.Guid, data.Success, data.ExecuteTime, data.Result);
				}
				catch (Exception e)
				{
					string message = "Произошла ошибка при обновлении счётчика количества выполнения серверной задачи. Обновление счётчика будет проигнорировано";
					_logger.Error(e, message);
				}
			}
		}
	}

	private static void OnServerEventProcessed(object sender, List<int> raisedEventInfoId)
	{
		using (DatabaseClientMethodSession session = new("OnServerEventProcessed", raisedEventInfoId))
		{
			using (DatabaseSession s = new(session.Database))
			{
				try
				{
					new ServerTasksGateway(s.Database, null).DeleteProcessedEvents(raisedEventInfoId);
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			}
		}
	}

	private static void UpdateOnsetDateRaisedEvents(object sender, List<RaisedServerEvent> events)
	{
		using (DatabaseClientMethodSession session = new("UpdateOnsetDateRaisedEvents", events))
		{
			using (DatabaseSession s = new(session.Database))
			{
				try
				{
					new ServerTasksGateway(s.Database, null).UpdateOnsetDateRaisedEvents(events);
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			}
		}
	}

	/// <summary>
	/// Returns true without calling the service while the current client is alive and its token
	/// matches. Otherwise it replaces the client and asks the service. It returns false after Stop,
	/// and any exception becomes a ServiceConnectionError fault.
	/// </summary>
	public static bool IsConnecting(string token)
	{
		lock (_rootSync)
		{
			try
			{
				if (_service != null && _service.IsAlive() && _service.TokenEquals(token))
					return true;

				if (!CreateServiceClient(token))
					return false;

				// This check is limited to 5 seconds.
				ClientCallContext timeout = new();
				timeout.OperationTimeout = TimeSpan.FromSeconds(5);

				return _service.Client.IsConnecting(token, timeout);
			}
			catch (TimeoutException)
			{
				throw Fault.Build(FaultType.ServiceConnectionError);
			}
			catch
			{
				throw Fault.Build(FaultType.ServiceConnectionError);
			}
		}
	}

	/// <summary>
	/// _connectEvent wakes the watchdog at once instead of after its one-minute wait. The client is
	/// closed under the lock the watchdog's check takes, as every other close is, so the check
	/// cannot run during the close.
	/// </summary>
	public static void Stop()
	{
		_stopped = true;
		_connectEvent.Set();
		lock (_rootSync)
			CloseClient();
	}

	/// <summary>
	/// This method does not reconnect. On any failure, including a null _service, it closes the
	/// client and reports false.
	/// </summary>
	public static bool GetUseTransactions()
	{
		lock (_rootSync)
		{
			try
			{
				return _service.Client.GetUseTransactions();
			}
			catch
			{
				CloseClient();
				return false;
			}
		}
	}

	/// <summary>
	/// Needs an existing client, because it dereferences _service to get its token.
	/// </summary>
	internal static bool IsAlive()
	{
		return IsConnecting(_service.Token);
	}

	private static void TestConnection(object state)
	{
		EventServiceWrapper service = state as EventServiceWrapper;

		if (service == null)
			return;

		while (true)
		{
			if (_stopped || service == null)
				return;

			if (service.Cancellation.CanBeCanceled && service.Cancellation.IsCancellationRequested)
				return;

			// Waits up to one minute, or less if _connectEvent is set.
			_connectEvent.WaitOne(TimeSpan.FromMinutes(1));

			if (_stopped || (service.Cancellation.CanBeCanceled && service.Cancellation.IsCancellationRequested))
				return;

			try
			{
				// The result is ignored. If the link is dead, this call builds a new client, which
				// cancels this wrapper and starts another watchdog, so this loop returns at its
				// next cancellation check.
				IsConnecting(service.Token);
			}
			catch (Exception e)
			{
				_logger.Debug(e, $"EventServerConnection.TestConnection {e.Message}");
			}
		}
	}

	internal static void NotifyTaskChanged(ServerTask data) => Execute(s => s.NotifyTaskChanged(data));

	internal static void NotifyTaskDeleted(int[] ids) => Execute(s => s.NotifyTaskDeleted(ids));

	internal static void ProcessNotification(ObjectNotification notification) => Execute(s => s.OnReferenceChanged(notification.ReferenceId));

	internal static void RefreshReferenceCatalog(int referenceId, ChangeType changeType) => Execute(s => s.RefreshReferenceCatalog(referenceId, changeType));

	internal static void OnStageChanged(int id, ChangeType changeType) => Execute(s => s.OnStageChanged(id, changeType));

	internal static void OnSignatureTypeChanged(int id, ChangeType changeType) => Execute(s => s.OnSignatureTypeChanged(id, changeType));

	internal static void OnAccessGroupChanged(int id, ChangeType changeType) => Execute(s => s.OnAccessGroupChanged(id, changeType));

	/// <summary>
	/// Does nothing before the first client exists. If the first attempt fails, it rebuilds the
	/// client with the same token and runs the action again (i = 0 throws, the rebuild succeeds, i
	/// = 1 runs). If the rebuild is refused after Stop, the loop ends silently. A second failure is
	/// logged, and the loop ends when i reaches 2.
	/// </summary>
	private static void Execute(Action<ServerExchangeClient> action)
	{
		if (_service == null)
			return;

		for (int i = 0; i < 2; i++)
		{
			try
			{
				action(_service.Client);
			}
			catch (Exception e)
			{
				if (i == 0)
				{
					if (CreateServiceClient(_service.Token))
						continue;
				}
				else
				{
					_logger.Error(e);
					continue;
				}
			}
			// Reached after a successful action, or when the rebuild at i = 0 returns false.
			break;
		}
	}

	internal static void UpdateEventHandlers() => Execute(s => s.UpdateServerEventHandlers());

	internal static void OnServerEventRaised() => Execute(s => s.OnServerEventRaised());

	internal static void UpdateProjectManagementTaskQueue() => Execute(s => s.UpdateProjectManagementTaskQueue());

	private class EventServerConnectionInstance : IEventServerConnection
	{
		public bool IsConnecting(string password) => EventServerConnection.IsConnecting(password);
	}
}
