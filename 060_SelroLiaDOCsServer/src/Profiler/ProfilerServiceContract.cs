using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Principal;
using System.Runtime.Serialization;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.Profiler
{
	#region Register Status
	/// <summary>
	/// Результат регистрации наблюдателя.
	/// </summary>
	[DataContract]
	public enum RegisterStatus
	{
		/// <summary>
		/// Регистрация успешна.
		/// </summary>
		[EnumMember]
		Registered,
		/// <summary>
		/// Ошибка аутентификации.
		/// </summary>
		[EnumMember]
		AuthorizationError,
		/// <summary>
		/// Пользователь не является администратором.
		/// </summary>
		[EnumMember]
		NotAdministrator,
	}
	#endregion

	#region Profiler Service
	/// <summary>
	/// Сервис профайлера.
	/// </summary>
	[ServiceContract
		( Namespace = "http://SelroLiaDOCsServer"
		, CallbackContract = typeof( IProfilerServiceCallback )
		)]
	public interface IProfilerService
	{
		/// <summary>
		/// Проверка связи.
		/// </summary>
		/// <returns>Возвращает true, если наблюдатель действительно существует и работает.</returns>
		[OperationContract]
		bool IsAlive();

		/// <summary>
		/// Регистрация наблюдателя.
		/// </summary>
		[OperationContract]
		RegisterResult Register( string login, string password, string sid, string host );

		/// <summary>
		/// Cнятие регистрации наблюдателя.
		/// </summary>
		[OperationContract]
		void Unregister();

		/// <summary>
		/// Получить информацию о статистике работы сервера.
		/// </summary>
		[OperationContract]
		ToolkitDatabaseInformation GetServerStatistics();

	}
	#endregion

	#region Profiler Service Callback
	/// <summary>
	/// Делегат, применяемый для извещения наблюдателей о событиях сервера.
	/// </summary>
	public interface IProfilerServiceCallback
	{
		/// <summary>
		/// Проверка связи.
		/// </summary>
		/// <returns>Возвращает true, если наблюдатель действительно существует и работает.</returns>
		[OperationContract]
		bool IsAlive();
		
		/// <summary>
		/// Вызывается после выполнения запроса.
		/// </summary>
		[OperationContract( IsOneWay = true )]
		void OnRequestComplete( RequestInfo request );
	}
	#endregion
}
