using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.EventService.Contract
{
	/// <summary>
	/// Обратный канал <see cref="IServerExchangeService"/>: сервер событий вызывает сервер
	/// приложений для работы с базой данных.
	/// </summary>
	[ServiceContract(Namespace = "http://SelroLiaDOCsServer")]
	public interface IServerExchangeServiceCallback
	{
		/// <summary>Задача сервера событий выполнена</summary>
		[OperationContract(IsOneWay = true)]
		void OnTaskExecuted(Guid taskGuid, DateTime executeTime, string executeResult);

		/// <summary>Возникшие серверные события</summary>
		[OperationContract]
		List<RaisedServerEvent> GetRaisedServerEvents(DateTime dateTime);

		/// <summary>Серверные события обработаны</summary>
		[OperationContract(IsOneWay = true)]
		void OnServerEventProcessed(List<int> raisedEventInfoId);

		/// <summary>Возникшие события с новой датой наступления</summary>
		[OperationContract]
		List<RaisedServerEvent> GetNewOnsetDateRaisedEvents();

		/// <summary>Обновление даты наступления возникших событий</summary>
		[OperationContract(IsOneWay = true)]
		void UpdateOnsetDateRaisedEvents(List<RaisedServerEvent> events);
	}
}
