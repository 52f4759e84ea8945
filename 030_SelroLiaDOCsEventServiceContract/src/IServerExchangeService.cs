using System;
using System.ServiceModel;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.EventService.Contract
{
	/// <summary>
	/// Контракт обмена между сервером приложений и сервером событий (канал WCF): сервер
	/// приложений подключается по токену и оповещает сервер событий об изменениях.
	/// </summary>
	[ServiceContract(Namespace = "http://SelroLiaDOCsServer", CallbackContract = typeof(IServerExchangeServiceCallback))]
	public interface IServerExchangeService
	{
		/// <summary>Проверка подключения к основному серверу</summary>
		[OperationContract]
		bool IsConnecting(string token);

		/// <summary>Используются ли на данный момент транзакции</summary>
		[OperationContract]
		bool GetUseTransactions();

		/// <summary>Уведомление об изменении задачи</summary>
		[OperationContract(IsOneWay = true)]
		void NotifyTaskChanged(ServerTask data);

		/// <summary>Уведомление об удалении задач</summary>
		[OperationContract(IsOneWay = true)]
		void NotifyTaskDeleted(int[] ids);

		/// <summary>Оповещение о создании, изменении или удалении стадии</summary>
		[OperationContract(IsOneWay = true)]
		void OnStageChanged(int id, ChangeType changeType);

		/// <summary>Оповещение о создании, изменении или удалении типа подписи</summary>
		[OperationContract(IsOneWay = true)]
		void OnSignatureTypeChanged(int id, ChangeType changeType);

		/// <summary>Оповещение об изменении группы доступа</summary>
		[OperationContract(IsOneWay = true)]
		void OnAccessGroupChanged(int id, ChangeType changeType);

		/// <summary>Оповещение об изменении данных справочника</summary>
		[OperationContract(IsOneWay = true)]
		void RefreshReferenceCatalog(int referenceId, ChangeType changeType);

		/// <summary>Оповещение об изменении в справочнике</summary>
		[OperationContract(IsOneWay = true)]
		void OnReferenceChanged(int referenceId);

		/// <summary>Запрос на обновление обработчиков серверных событий</summary>
		[OperationContract(IsOneWay = true)]
		void UpdateServerEventHandlers();

		/// <summary>Оповещение о наличии необработанных данных для серверных событий</summary>
		[OperationContract(IsOneWay = true)]
		void OnServerEventRaised();

		/// <summary>Обновление очереди задач управления проектами</summary>
		[OperationContract(IsOneWay = true)]
		void UpdateProjectManagementTaskQueue();
	}
}
