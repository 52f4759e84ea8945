using System;
using System.ServiceModel;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс записи сообщения о событии без данных.
	/// </summary>
	public sealed class WcfNotifyWriter : NotifyWriter {
		/// <summary>
		/// Обратный вызов.
		/// </summary>
		readonly ICommunicationObject _callback;
		/// <summary>
		/// Метод обратного вызова.
		/// </summary>
		readonly Action _callbackAction;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfNotifyWriter"/>.
		/// </summary>
		/// <param name="callback">Обратный вызов.</param>
		/// <param name="callbackAction">Метод обратного вызова.</param>
		public WcfNotifyWriter(ICommunicationObject callback,Action callbackAction){
			_callback=callback;
			_callbackAction=callbackAction;
		}

		/// <summary>
		/// Отправить уведомление клиенту.
		/// </summary>
		public sealed override void Write(){
			// Any failure of the client call is swallowed, so a notification to a dropped or
			// faulted client never breaks the caller. Use IsOpened to find out whether delivery is
			// possible.
			try {
				_callbackAction();
			}
			catch{}
		}

		/// <summary>
		/// Проверить открытие соединения.
		/// </summary>
		/// <returns>Состояние соединения.</returns>
		public sealed override bool IsOpened()=>WcfUtils.IsChannelOpened(_callback);
	}

	/// <summary>
	/// Класс записи сообщения о событии.
	/// </summary>
	/// <typeparam name="TRequest">Тип сообщения.</typeparam>
	public sealed class WcfNotifyWriter<TRequest> : NotifyWriter<TRequest> {
		/// <summary>
		/// Обратный вызов.
		/// </summary>
		readonly ICommunicationObject _callback;
		/// <summary>
		/// Метод обратного вызова.
		/// </summary>
		readonly Action<TRequest> _callbackAction;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfNotifyWriter{TRequest}"/>.
		/// </summary>
		/// <param name="callback">Обратный вызов.</param>
		/// <param name="callbackAction">Метод обратного вызова.</param>
		public WcfNotifyWriter(ICommunicationObject? callback,Action<TRequest> callbackAction){
			// The callback may be null, so IsOpened depends on how WcfUtils.IsChannelOpened treats
			// null.
			_callback=callback;
			_callbackAction=callbackAction;
		}

		/// <summary>
		/// Отправить данные клиенту.
		/// </summary>
		/// <param name="data">Данные.</param>
		public sealed override void Write(TRequest data){
			// As with the non-generic writer, exceptions from the callback are discarded, so a
			// failed delivery goes unreported.
			try {
				_callbackAction(data);
			}
			catch{}
		}

		/// <summary>
		/// Проверить открытие соединения.
		/// </summary>
		/// <returns>Состояние соединения.</returns>
		public sealed override bool IsOpened()=>WcfUtils.IsChannelOpened(_callback);
	}
}
