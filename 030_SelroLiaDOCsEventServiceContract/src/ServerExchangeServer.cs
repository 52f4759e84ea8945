using System;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Server;
using T = System.Threading.Tasks;
using SelroLia.DOCs.Data;
using System.Collections.Generic;

namespace SelroLia.DOCs.EventService.Contract
{
	/// <summary>Сервер контракта SelroLia.DOCs.EventService.Contract.ServerExchangeServer</summary>
	public abstract class ServerExchangeServer : ServiceServer
	{
		/// <summary>
		/// Takes no settings; a derived class implements every abstract operation, and the hosting
		/// code attaches the notification writers through the Setup methods.
		/// </summary>
		protected ServerExchangeServer()
		{
		}
		
		/// <summary>
		/// Must stay identical to ServerExchangeClient.Info in assembly name, contract name,
		/// instancing and transfer mode, because both sides describe one contract.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo(@"SelroLia.DOCs.EventService.Contract", @"ServerExchange", InstanceMode.PerSession, TransferMode.Buffered);
		
		/// <summary>Проверка подключения к основному серверу</summary>
		/// <param name="token">Токен</param>
		/// <param name="context">Контекст</param>
		[AttachedToAttribute("IsConnecting")]
		public abstract T.ValueTask<bool> IsConnecting(String token, ServerCallContext context);
		
		/// <summary>Используются ли на данный момент транзакции</summary>
		/// <param name="context">Контекст</param>
		[AttachedToAttribute("GetUseTransactions")]
		public abstract T.ValueTask<bool> GetUseTransactions(ServerCallContext context);
		
		/// <summary>Уведомление об изменении задачи</summary>
		/// <param name="data">Изменённая задача</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("NotifyTaskChanged")]
		public abstract T.ValueTask NotifyTaskChanged(ServerTask data, ServerCallContext context);
		
		/// <summary>Уведомление об удалении задач</summary>
		/// <param name="ids">Массив идентификаторов удалённых задач</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("NotifyTaskDeleted")]
		public abstract T.ValueTask NotifyTaskDeleted(Int32[] ids, ServerCallContext context);
		
		/// <summary>Серверное событие - оповещение о создании, изменении или удалении стадии</summary>
		/// <param name="id">Идентификатор стадии</param>
		/// <param name="changeType">Произведённая операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnStageChanged")]
		public abstract T.ValueTask OnStageChanged(Int32 id, ChangeType changeType, ServerCallContext context);
		
		/// <summary>Серверное событие - оповещение о создании, изменении или удалении типа подписи</summary>
		/// <param name="id">Идентификатор подписи</param>
		/// <param name="changeType">Произведённая операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnSignatureTypeChanged")]
		public abstract T.ValueTask OnSignatureTypeChanged(Int32 id, ChangeType changeType, ServerCallContext context);
		
		/// <summary>Серверное событие - оповещение об изменении группы доступа</summary>
		/// <param name="id">Идентификатор группы доступа</param>
		/// <param name="changeType">Произведённая операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnAccessGroupChanged")]
		public abstract T.ValueTask OnAccessGroupChanged(Int32 id, ChangeType changeType, ServerCallContext context);
		
		/// <summary>Серверное событие - оповещение об изменении данных справочника</summary>
		/// <param name="referenceId">Идентификатор измененного справочника</param>
		/// <param name="changeType">Произведенная операция</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("RefreshReferenceCatalog")]
		public abstract T.ValueTask RefreshReferenceCatalog(Int32 referenceId, ChangeType changeType, ServerCallContext context);
		
		/// <summary>Серверное событие - оповещение об изменении в справочнике</summary>
		/// <param name="referenceId">ID измененного справочника</param>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnReferenceChanged")]
		public abstract T.ValueTask OnReferenceChanged(Int32 referenceId, ServerCallContext context);
		
		/// <summary>Отправляет серверу запрос на обновление обработчиков серверных событий</summary>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("UpdateServerEventHandlers")]
		public abstract T.ValueTask UpdateServerEventHandlers(ServerCallContext context);
		
		/// <summary>Оповещает сервер о наличии необработанных данных для серверных событий</summary>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("OnServerEventRaised")]
		public abstract T.ValueTask OnServerEventRaised(ServerCallContext context);
		
		/// <summary>Cервисное сообщение, инициирующее обновление очереди задач управления проектами</summary>
		/// <param name="context">Контекст</param>
		[IsOneWayOperation]
		[AttachedToAttribute("UpdateProjectManagementTaskQueue")]
		public abstract T.ValueTask UpdateProjectManagementTaskQueue(ServerCallContext context);
		
		/// <summary>
		/// Hidden from designers and IntelliSense because this is meant to be called by the hosting
		/// code. A null writer throws ArgumentNullException, so the property is null only until it
		/// is set up.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetupOnTaskExecuted(NotifyWriter<TaskExecutedData> notify) => OnTaskExecuted = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Null until SetupOnTaskExecuted has run; code in a derived class must not write to it
		/// before then. The private setter leaves the Setup method as the only way to assign it.
		/// </summary>
		public NotifyWriter<TaskExecutedData> OnTaskExecuted { get; private set; }
		
		/// <summary>
		/// Same contract as SetupOnTaskExecuted: a null writer is rejected, and a second call
		/// replaces the earlier writer.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetupOnServerEventProcessed(NotifyWriter<List<int>> notify) => OnServerEventProcessed = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// The stream read on the client side as the OnServerEventProcessed event; it stays null
		/// until its Setup method has run.
		/// </summary>
		public NotifyWriter<List<int>> OnServerEventProcessed { get; private set; }
		
		/// <summary>
		/// Same contract as the other Setup methods: a null writer is rejected and the last writer
		/// assigned wins.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetupUpdateOnsetDateRaisedEvents(NotifyWriter<List<RaisedServerEvent>> notify) => UpdateOnsetDateRaisedEvents = notify ?? throw new ArgumentNullException(nameof(notify));
		/// <summary>
		/// Feeds the client event UpdateOnsetDateRaisedEvents; it stays null until
		/// SetupUpdateOnsetDateRaisedEvents is called.
		/// </summary>
		public NotifyWriter<List<RaisedServerEvent>> UpdateOnsetDateRaisedEvents { get; private set; }
	}
}
