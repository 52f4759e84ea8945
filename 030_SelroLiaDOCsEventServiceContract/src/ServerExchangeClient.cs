using System;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Client;
using DC = SelroLia.DOCs.Common;
using T = System.Threading.Tasks;
using SelroLia.DOCs.Data;
using System.Collections.Generic;

namespace SelroLia.DOCs.EventService.Contract
{
	/// <summary>Клиент к контракту SelroLia.DOCs.EventService.Contract.ServerExchangeServer</summary>
	public abstract class ServerExchangeClient : ServiceClient
	{
		/// <summary>
		/// The settings go to ServiceClient unchanged; this class adds no state of its own, only
		/// the operation surface of the contract.
		/// </summary>
		protected ServerExchangeClient(ClientSettings settings) : base(settings)
		{
		}
		
		/// <summary>
		/// The assembly name, contract name, per-session instancing and buffered transfer must
		/// equal those in ServerExchangeServer.Info, or the two sides will not describe the same
		/// contract.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo(@"SelroLia.DOCs.EventService.Contract", @"ServerExchange", InstanceMode.PerSession, TransferMode.Buffered);
		
		/// <summary>Проверка подключения к основному серверу</summary>
		/// <param name="token">Токен</param>
		/// <param name="context">Контекст</param>
		[AttachedToAttribute("IsConnecting")]
		public abstract T.ValueTask<bool> IsConnectingAsync(String token, ClientCallContext context = default);
		
		/// <summary>Проверка подключения к основному серверу (синхронный вызов)</summary>
		/// <param name="token">Токен</param>
		/// <param name="context">Контекст</param>
		[AttachedToAttribute("IsConnecting")]
		public virtual bool IsConnecting(String token, ClientCallContext context = default) => DC.Extensions.TaskSyncCall.Execute<String, ClientCallContext, bool>(IsConnectingAsync, token, context);
		
		/// <summary>Используются ли на данный момент транзакции</summary>
		/// <param name="context">Контекст</param>
		[AttachedToAttribute("GetUseTransactions")]
		public abstract T.ValueTask<bool> GetUseTransactionsAsync(ClientCallContext context = default);
		
		/// <summary>Используются ли на данный момент транзакции (синхронный вызов)</summary>
		/// <param name="context">Контекст</param>
		[AttachedToAttribute("GetUseTransactions")]
		public virtual bool GetUseTransactions(ClientCallContext context = default) => DC.Extensions.TaskSyncCall.Execute<ClientCallContext, bool>(GetUseTransactionsAsync, context);
		
		/// <summary>Уведомление об изменении задачи</summary>
		/// <param name="data">Изменённая задача</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("NotifyTaskChanged")]
		public abstract void NotifyTaskChanged(ServerTask data, ClientCallContext context = default);
		
		/// <summary>Уведомление об удалении задач</summary>
		/// <param name="ids">Массив идентификаторов удалённых задач</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("NotifyTaskDeleted")]
		public abstract void NotifyTaskDeleted(int[] ids, ClientCallContext context = default);
		
		/// <summary>Серверное событие - оповещение о создании, изменении или удалении стадии</summary>
		/// <param name="id">Идентификатор стадии</param>
		/// <param name="changeType">Произведённая операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnStageChanged")]
		public abstract void OnStageChanged(Int32 id, ChangeType changeType, ClientCallContext context = default);
		
		/// <summary>Серверное событие - оповещение о создании, изменении или удалении типа подписи</summary>
		/// <param name="id">Идентификатор подписи</param>
		/// <param name="changeType">Произведённая операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnSignatureTypeChanged")]
		public abstract void OnSignatureTypeChanged(Int32 id, ChangeType changeType, ClientCallContext context = default);
		
		/// <summary>Серверное событие - оповещение об изменении группы доступа</summary>
		/// <param name="id">Идентификатор группы доступа</param>
		/// <param name="changeType">Произведённая операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnAccessGroupChanged")]
		public abstract void OnAccessGroupChanged(Int32 id, ChangeType changeType, ClientCallContext context = default);
		
		/// <summary>Серверное событие - оповещение об изменении данных справочника</summary>
		/// <param name="referenceId">Идентификатор измененного справочника</param>
		/// <param name="changeType">Произведенная операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("RefreshReferenceCatalog")]
		public abstract void RefreshReferenceCatalog(Int32 referenceId, ChangeType changeType, ClientCallContext context = default);
		
		/// <summary>Серверное событие - оповещение об изменении в справочнике</summary>
		/// <param name="referenceId">ID измененного справочника</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnReferenceChanged")]
		public abstract void OnReferenceChanged(Int32 referenceId, ClientCallContext context = default);
		
		/// <summary>Отправляет серверу запрос на обновление обработчиков серверных событий</summary>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("UpdateServerEventHandlers")]
		public abstract void UpdateServerEventHandlers(ClientCallContext context = default);
		
		/// <summary>Оповещает сервер о наличии необработанных данных для серверных событий</summary>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnServerEventRaised")]
		public abstract void OnServerEventRaised(ClientCallContext context = default);
		
		/// <summary>Cервисное сообщение, инициирующее обновление очереди задач управления проектами</summary>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("UpdateProjectManagementTaskQueue")]
		public abstract void UpdateProjectManagementTaskQueue(ClientCallContext context = default);
		
		/// <summary>
		/// The handler is read once through the null-conditional operator, so a raise with no
		/// subscribers does nothing, and a handler removed during the call does not cause a null
		/// reference.
		/// </summary>
		protected void RaiseOnTaskExecuted(TaskExecutedData data) => OnTaskExecuted?.Invoke(this, data);
		/// <summary>
		/// Raised from the server-to-client stream that the server writes through OnTaskExecuted; a
		/// subscriber receives each TaskExecutedData item in the order it is raised.
		/// </summary>
		public event EventHandler<TaskExecutedData> OnTaskExecuted;
		/// <summary>
		/// The list goes to every subscriber as the same reference, so a handler that changes it
		/// changes what later handlers see.
		/// </summary>
		protected void RaiseOnServerEventProcessed(List<int> data) => OnServerEventProcessed?.Invoke(this, data);
		/// <summary>
		/// Carries the integer lists that the server writes through OnServerEventProcessed.
		/// </summary>
		public event EventHandler<List<int>> OnServerEventProcessed;
		/// <summary>
		/// As with the other raises, the list reference is handed over as it stands, and an event
		/// with no subscribers drops it silently.
		/// </summary>
		protected void RaiseUpdateOnsetDateRaisedEvents(List<RaisedServerEvent> data) => UpdateOnsetDateRaisedEvents?.Invoke(this, data);
		/// <summary>
		/// Carries the RaisedServerEvent lists that the server writes through
		/// UpdateOnsetDateRaisedEvents.
		/// </summary>
		public event EventHandler<List<RaisedServerEvent>> UpdateOnsetDateRaisedEvents;
	}
}
