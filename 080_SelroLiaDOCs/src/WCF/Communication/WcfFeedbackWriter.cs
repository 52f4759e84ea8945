using System;
using System.ServiceModel;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс записи сообщения о событии.
	/// </summary>
	/// <typeparam name="TRequest">Тип сообщения.</typeparam>
	/// <typeparam name="TResponse">Тип ответа.</typeparam>
	public sealed class WcfFeedbackWriter<TRequest, TResponse> : FeedbackWriter<TRequest, TResponse> {
		/// <summary>
		/// Обратный вызов.
		/// </summary>
		readonly ICommunicationObject _callback;
		/// <summary>
		/// Метод обратного вызова.
		/// </summary>
		readonly Func<TRequest, Task<TResponse>> _callbackFunc;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfFeedbackWriter{TRequest, TResponse}"/>.
		/// </summary>
		/// <param name="callback">Обратный вызов.</param>
		/// <param name="callbackFunc">Метод обратного вызова.</param>
		public WcfFeedbackWriter(ICommunicationObject callback,Func<TRequest,Task<TResponse>> callbackFunc){
			// Neither argument is checked. The callback is used only for the open-state check, and
			// the delegate performs the actual call to the client.
			_callback=callback;
			_callbackFunc=callbackFunc;
		}

		/// <summary>
		/// Отправить данные клиенту.
		/// </summary>
		/// <param name="data">Данные.</param>
		/// <returns>Данные от клиента.</returns>
		public sealed override Task<TResponse> WriteAsync(TRequest data)=>_callbackFunc(data);

		/// <summary>
		/// Проверить открытие соединения.
		/// </summary>
		/// <returns>Состояние соединения.</returns>
		public sealed override bool IsOpened()=>WcfUtils.IsChannelOpened(_callback);
	}
}
