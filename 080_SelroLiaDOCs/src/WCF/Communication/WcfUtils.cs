using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;
using DiscoveryService = SelroLia.DOCs.RPC.Discovery.DiscoveryService;

namespace SelroLia.DOCs.WCF.Communication
{
	/// <summary>
	///     Содержит константы и вспомогательные методы для служб WCF.
	/// </summary>
	public static class WcfUtils
	{
		/// <summary>
		///     Максимальный таймаут чтения запроса.
		/// </summary>
		public static readonly TimeSpan MaxRequestReaderTimeout = new TimeSpan(1, 0, 0);

		/// <summary>
		///     Пространство имен для сервисов.
		/// </summary>
		public const string ServiceNamespace = "http://SelroLiaDOCs";

		/// <summary>
		///     Имя канала тестирования.
		/// </summary>
		public const string IsAliveName = "S_IsAlive";

		/// <summary>
		///     Асинхронное имя канала тестирования.
		/// </summary>
		public const string IsAliveAsyncName = "S_IsAliveAsync";

		/// <summary>
		///     Имя канала отмены запроса.
		/// </summary>
		public const string CancelRequestName = "S_CancelRequest";

		/// <summary>
		///     Время соединения по умолчанию при построении поискового запроса.
		/// </summary>
		public const int Delay = 30;

		/// <summary>
		///     Возвращает информацию о сервере, открывшем данный адрес.
		/// </summary>
		/// <param name="response">
		///     Запрос на обнаружение порта на сервере.
		/// </param>
		/// <returns>
		///     Информация о сервере.
		/// </returns>
		public static DiscoveryService GetServerInfo(this ResolveResponse response)
		{
			// A null response or missing metadata passes null extensions on to
			// DiscoveryServiceCreator.FromXml.
			return DiscoveryServiceCreator.FromXml(response?.EndpointDiscoveryMetadata?.Extensions);
		}

		/// <summary>
		///     Возвращает информацию о сервере, открывшем данный адрес.
		/// </summary>
		/// <param name="endpoint">
		///		Метаданные конечной позиции.
		/// </param>
		/// <returns>
		///     Информация о сервере.
		/// </returns>
		public static DiscoveryService GetServerInfo(this EndpointDiscoveryMetadata endpoint)
		{
			return DiscoveryServiceCreator.FromXml(endpoint?.Extensions);
		}

		/// <summary>
		///     Преобразует ошибку сервиса WCF в ошибку RPC.
		/// </summary>
		/// <param name="context">
		///     Контекст клиента.
		/// </param>
		/// <param name="exception">
		///     Исключение.
		/// </param>
		/// <returns>
		///     Переведенную ошибку.
		/// </returns>
		public static Exception TranslateFault(ClientCallContext context, Exception exception)
		{
			// A typed service fault keeps its detail; when the detail holds RethrowErrorData, the
			// original fault is wrapped in a RethrowException first.
			if (exception is FaultException<ServiceError> faultException) {
				Exception innerException = exception;
				if (faultException.Detail.Error is RethrowErrorData reason) {
					innerException = new RethrowException(reason.Message, innerException);
				}
				return new ServiceDetailException(faultException.Detail, innerException);
			}
			if (exception is TimeoutException) {
				// Address is null when the client is not an IWcfClient.
				return ExceptionCreator.Timeout(context, (context.Client as IWcfClient)?.Endpoint.Address.ToString(), exception);
			}
			if (exception is EndpointNotFoundException) {
				return new ServiceNotFoundException(context.Client.GetServerName(), (context.Client as IWcfClient)?.Endpoint.Address.ToString(), exception);
			}
			if (exception is ActionNotSupportedException) {
				return new OperationNotFoundException((context.Client as IWcfClient)?.Endpoint.Address.ToString(), context.MethodName, exception);
			}
			if (exception is System.ServiceModel.Security.SecurityNegotiationException) {
				return new ServiceAuthorizationException(exception);
			}
			// Any other exception becomes a generic communication error, so callers never see raw
			// WCF exception types from here.
			return new ServiceCommunicationException(exception);
		}

		/// <summary>
		///     Проверяет, открыт ли канал.
		/// </summary>
		/// <param name="channel">
		///     Канал.
		/// </param>
		/// <returns>
		///     <see langword="true" />, если канал связи открыт.
		/// </returns>
		public static bool IsChannelOpened(this ICommunicationObject channel)
		{
			// Relies on the enum order Created, Opening, Opened, so Created and Opening also count
			// as open here.
			return channel.State <= CommunicationState.Opened;
		}

		/// <summary>
		///     Проверяет, закрыт ли канал.
		/// </summary>
		/// <param name="channel">
		///     Канал.
		/// </param>
		/// <returns>
		///     <see langword="true" />, если канал связи закрыт.
		/// </returns>
		public static bool IsChannelClosed(this ICommunicationObject channel)
		{
			// Closing, Closed and Faulted all count as closed.
			return channel.State > CommunicationState.Opened;
		}

		/// <summary>
		///     Возвращает адрес конечной позиции.
		/// </summary>
		/// <param name="endpoint">
		///     Конечная позиция.
		/// </param>
		/// <returns>
		///     Адрес конечной позиции.
		/// </returns>
		public static string GetEndpointAddress(ServiceEndpoint endpoint)
		{
			return endpoint.Address.ToString();
		}

		/// <summary>
		///     Возвращает состояние канала.
		/// </summary>
		/// <param name="channel">Служба.</param>
		/// <returns>Состояние канала.</returns>
		public static ServiceState GetState(IClientChannel channel)
		{
			// Reading State of a disposed or broken channel can throw; that is reported as
			// Faulted.
			try {
				switch (channel.State) {
				case CommunicationState.Created:
					return ServiceState.Initialization;
				case CommunicationState.Opening:
					return ServiceState.Opening;
				case CommunicationState.Opened:
					return ServiceState.Opened;
				case CommunicationState.Closing:
					return ServiceState.Closing;
				case CommunicationState.Closed:
					return ServiceState.Closed;
				default:
					return ServiceState.Faulted;
				}
			} catch {
				return ServiceState.Faulted;
			}
		}

		/// <summary>
		///     Возвращает <see langword="true" />, если клиент подключен на сервер.
		/// </summary>
		/// <param name="channel">
		///     Канал WCF.
		/// </param>
		/// <param name="callback">
		///     Контекст экземпляра службы.
		/// </param>
		/// <returns>
		///     <see langword="true" /> - если клиент подключен на сервер.
		/// </returns>
		public static bool IsConnected(IClientChannel channel, InstanceContext callback)
		{
			try {
				// A callback context that is still Created counts as connected, since it may not
				// have been opened yet.
				return channel != null && channel.State == CommunicationState.Opened &&
					   (callback == null || callback.State == CommunicationState.Opened || callback.State == CommunicationState.Created);
			} catch {
				return false;
			}
		}

		/// <summary>
		///     Закрывает каналы.
		/// </summary>
		/// <param name="channel">
		///     Канал WCF.
		/// </param>
		/// <param name="callback">
		///     Контекст экземпляра службы.
		/// </param>
		public static void Close(IClientChannel channel, InstanceContext callback)
		{
			// Only open objects are closed; a faulted channel is aborted, and any close error
			// aborts both objects and is swallowed so shutdown never throws.
			try {
				if (channel != null && channel.State == CommunicationState.Opened) {
					channel.Close();
				} else if (channel != null && channel.State == CommunicationState.Faulted) {
					channel.Abort();
				}
				if (callback != null && callback.State == CommunicationState.Opened) {
					callback.Close();
				}
			} catch {
				channel?.Abort();
				callback?.Abort();
			}
		}

		/// <summary>
		///     Асинхронно закрывает каналы.
		/// </summary>
		/// <param name="channel">
		///     Канал WCF.
		/// </param>
		/// <param name="callback">
		///     Контекст экземпляра службы.
		/// </param>
		public static async ValueTask CloseAsync(IClientChannel channel, InstanceContext callback)
		{
			// Same rules as Close: only open objects are closed and errors are swallowed.
			try {
				if (channel != null && channel.State == CommunicationState.Opened) {
					await Task.Factory.FromAsync(channel.BeginClose(null, null), channel.EndClose).ConfigureAwait(false);
				} else if (channel != null && channel.State == CommunicationState.Faulted) {
					channel.Abort();
				}
				if (callback != null && callback.State == CommunicationState.Opened) {
					await Task.Factory.FromAsync(callback.BeginClose(null, null), callback.EndClose).ConfigureAwait(false);
				}
			} catch {
				channel?.Abort();
				callback?.Abort();
			}
		}

		/// <summary>
		///     Устанавливает таймаут на клиент.
		/// </summary>
		/// <param name="channel">Канал связи.</param>
		/// <param name="value">Время таймаута.</param>
		/// <exception cref="InvalidOperationException">Время таймаута меньше 0.</exception>
		public static void SetOperationTimeout(IClientChannel channel, TimeSpan value)
		{
			if (value.Ticks < 0) {
				throw new InvalidOperationException(value.ToString());
			}
			// MaxValue and zero both mean "no timeout"; MaxValue is folded to zero, which the next
			// line turns back into MaxValue.
			if (value == TimeSpan.MaxValue) {
				value = TimeSpan.Zero;
			}
			channel.OperationTimeout = value.Ticks == 0 ? TimeSpan.MaxValue : value;
		}
	}
}
