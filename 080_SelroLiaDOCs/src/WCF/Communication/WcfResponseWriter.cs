using System;
using System.ServiceModel;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс записи ответа сервера.
	/// </summary>
	/// <typeparam name="TResponse">Тип ответа сервера.</typeparam>
	public sealed class WcfResponseWriter<TResponse> : ResponseWriter<TResponse> {
		/// <summary>
		/// Идентифкатор запроса.
		/// </summary>
		readonly Guid _requestId;
		/// <summary>
		/// Обратный вызов.
		/// </summary>
		readonly Action<Guid,int,TResponse> _callback;
		/// <summary>
		/// Проверка отмены запроса.
		/// </summary>
		readonly Func<Guid,bool> _isCancelled;

		readonly IContextChannel _callbackChannel;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfResponseWriter{TResponse}"/>.
		/// </summary>
		/// <param name="requestId">Идентифкатор запроса.</param>
		/// <param name="callbackChannel">Канал обратного вызова.</param>
		/// <param name="callback">Обратный вызов.</param>
		/// <param name="isCancelled">Проверка отмены запроса.</param>
		public WcfResponseWriter(Guid requestId,
								 IContextChannel callbackChannel,
								 Action<Guid,int,TResponse> callback,
								 Func<Guid,bool> isCancelled){
			_requestId=requestId;
			_callbackChannel=callbackChannel;
			_callback=callback;
			_isCancelled=isCancelled;
		}

		/// <summary>
		/// Количество порций.
		/// </summary>
		public int PartCount{ get; private set; }

		/// <summary>
		/// Записывает ответ сервера.
		/// </summary>
		/// <param name="data">Данные.</param>
		/// <returns>Результат записи.</returns>
		public override ValueTask<bool> WriteAsync(TResponse data){
			// Nothing is sent once the channel has closed or the request is cancelled. The false
			// result tells the producer to stop.
			if(!WcfUtils.IsChannelOpened(_callbackChannel) || _isCancelled(_requestId))
				return new(false);

			// Each part carries its sequential index, starting at 0, which the client uses to
			// reorder parts. The counter advances only after the callback returns, so a throwing
			// callback leaves the index unchanged.
			_callback(_requestId,PartCount,data);
			PartCount++;

			return new(true);
		}
	}
}
