/*
 * Adapts the current WCF OperationContext to ServerCallContext for one request: session id,
 * timeout, client and endpoint addresses and the Windows user are all read from that ambient
 * context. When the request carries a timeout, the constructor swaps it into the channel and
 * Dispose puts the saved value back. The cancellation token is created lazily on first access, and
 * only then does the context subscribe to the server's request-cancelled event. Dispose undoes
 * both steps, so it must run while the same OperationContext is current.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.WCFExtensions.Extensions;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс контекста вызова сервера.
	/// </summary>
	public sealed class WcfServerCallContext : ServerCallContext {
		private readonly OperationData _data;
		private readonly IWcfServer _server;
		private readonly object[] _parameters;
		/// <summary>
		/// Meaningful only when the request has a timeout; otherwise it stays default and is never
		/// written back.
		/// </summary>
		private readonly TimeSpan _prevOperationTimeout;

		private CancellationTokenSource _cancellationTokenSource;

		internal WcfServerCallContext(string operationName,
									  OperationData data,
									  IWcfServer server,
									  params object[] parameters)
			: base(operationName) {
			_data=data;
			_server=server;
			// A null params array becomes empty, so GetOperationParameters never returns null.
			_parameters=parameters ?? Array.Empty<object>();

			// Only a request with its own timeout changes the channel; Dispose restores it under
			// the same condition.
			if(data.Timeout.HasValue) {
				_prevOperationTimeout=OperationContext.Current.Channel.OperationTimeout;
				OperationContext.Current.Channel.OperationTimeout=data.Timeout.Value;
			}
		}

		/// <summary>
		/// The message's id and timeout become the OperationData, and the payload becomes the
		/// single operation parameter.
		/// </summary>
		internal WcfServerCallContext(string operationName, DataRequestMessage message, IWcfServer server, object data)
			: this(operationName, new OperationData(message.RequestId, message.Timeout), server, new []{ data }) {}

		internal WcfServerCallContext(string operationName,DataStreamRequestMessage message,IWcfServer server,object data)
			: this(operationName, new OperationData(message.RequestId, message.Timeout), server, new[]{ data }) {}

		/// <summary>
		/// No payload here, so the parameter list is empty.
		/// </summary>
		internal WcfServerCallContext(string operationName,EmptyRequestMessage message,IWcfServer server)
			: this(operationName, new OperationData(message.RequestId, message.Timeout), server) {}

		internal WcfServerCallContext(string operationName,StreamRequestMessage message,IWcfServer server)
			: this(operationName, new OperationData(message.RequestId, message.Timeout), server) {}

		/// <summary>
		/// Идентификатор сеанса.
		/// </summary>
		public sealed override string SessionId=>OperationContext.Current.SessionId;

		/// <summary>
		/// Тайм-аут обработки запроса.
		/// </summary>
		public sealed override TimeSpan OperationTimeout=>OperationContext.Current.Channel.OperationTimeout;

		/// <summary>
		/// Токен отмены запроса.
		/// </summary>
		public sealed override CancellationToken CancellationToken=>(_cancellationTokenSource ?? (_cancellationTokenSource=CreateCancellationTokenSource())).Token;

		/// <summary>
		/// Проверяет используется ли контекст аутентификации Windows.
		/// </summary>
		public override bool IsWindowsDomain=>true;

		/// <returns>Параметры операции.</returns>
		public sealed override object[] GetOperationParameters()=>_parameters;

		/// <returns>Адрес клиента.</returns>
		public sealed override string GetClientAddress()=>OperationContext.Current.GetClientAddress();

		/// <returns>Адрес в прослушиватели канала.</returns>
		public sealed override string GetEndpointAddress()=>OperationContext.Current.IncomingMessageProperties.Via.ToString();

		/// <summary>
		/// Получение LDAP URL клиента.
		/// </summary>
		/// <returns>LDAP URL клиента.</returns>
		public override string GetLdapUrl()=>string.Empty;

		/// <summary>
		/// Получение идентификатора пользователя.
		/// </summary>
		/// <returns>Идентификатор пользователя.</returns>
		public override string GetUserId()=>OperationContext.Current?.ServiceSecurityContext?.WindowsIdentity?.User?.ToString() ?? string.Empty;

		#region Auxiliary Methods
		private CancellationTokenSource CreateCancellationTokenSource() {
			var cancellationTokenSource=new CancellationTokenSource();
			// Runs once, because the token getter stores the returned source; without that store
			// each access would add another handler.
			_server.OnRequestCancelled+=OnRequestCancelled;
			return cancellationTokenSource;
		}

		private void OnRequestCancelled(Guid requestId) {
			// The server raises this event for every cancelled request, so other request ids are
			// ignored.
			if(_data.RequestId!=requestId)
				return;

			// Cancel can throw from registered callbacks or after disposal; swallowing keeps the
			// server's event dispatch going.
			try {
				_cancellationTokenSource?.Cancel();
			}
			catch{}
		}
		#endregion

		/// <summary>
		/// Освобождает ресурсы удерживаемые объектом <see cref="WcfServerCallContext"/>.
		/// </summary>
		public sealed override void Dispose(){
			// A handler exists only if the token was ever requested.
			if(_cancellationTokenSource!=null) {
				_server.OnRequestCancelled-=OnRequestCancelled;
				_cancellationTokenSource.Dispose();
				_cancellationTokenSource=null;
			}

			if(_data.Timeout.HasValue)
				OperationContext.Current.Channel.OperationTimeout=_prevOperationTimeout;

			GC.SuppressFinalize(this);
		}
	}
}
