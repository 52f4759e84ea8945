using Grpc.Core;
using SelroLia.DOCs.GRPC.InstanceHolder;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.GRPC.Formatters
{
	/// <summary>
	/// Серверный форматтер
	/// </summary>
	public interface IServerFormatter
	{
		#region Server
		/// <summary>
		/// Создание базового серверного определения, используемого gRPC, на основе сгенерированного кода
		/// </summary>
		/// <param name="sessions">Список всех сессий с их контекстом, найденными при аутентификации</param>
		/// <param name="settings">Настройки для создания сервера</param>
		/// <param name="channelsHolder">Дополнительные каналы, требующиеся для выполнения операций (к примеру, передача файлов)</param>
		/// <returns>Базовое серверное определение, на основе которого при необходимости можно будет провести аутентификацию пользователя</returns>
		ServerServiceDefinition CreateServerDefinition(SessionCache sessions, ServerBuildSettings settings, IChannelsHolder channelsHolder);

		/// <summary>
		/// Привязка полученного сервиса в сгенерированном коде к созданному серверу
		/// </summary>
		/// <param name="sessions">Список всех сессий с их контекстом, найденными при аутентификации</param>
		/// <param name="settings">Настройки для создания сервера</param>
		/// <param name="binder">Привязчик</param>
		/// <param name="channelsHolder">Дополнительные каналы, требующиеся для выполнения операций (к примеру, передача файлов)</param>
		void Bind(SessionCache sessions, ServerBuildSettings settings, ServiceBinderBase binder, IChannelsHolder channelsHolder);
		#endregion
	}
}
