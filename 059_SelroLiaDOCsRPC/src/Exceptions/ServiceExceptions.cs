using System;
using System.Security.Permissions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.Resources.Strings;
using Resources = SelroLia.DOCs.Common.Resources.Resources;

namespace SelroLia.DOCs.RPC.Exceptions
{
	/// <summary>
	/// Исключение, информирующее о возникновении ошибки при взаимодействии с сервером.
	/// </summary>
	[Serializable]
	public class ServiceCommunicationException : ServiceException
	{
		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceCommunicationException"/>.
		/// </summary>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceCommunicationException(Exception innerException)
			: base(Common.Resources.Resources.CommunicationErrorExceptionMessage, innerException)
		{
		}

		#endregion
	}

	/// <summary>
	/// Исключение, информирующее о потере связи между клиентом и сервером.
	/// </summary>
	[Serializable]
	public class ServiceConnectionLostException : ServiceException
	{
		#region Свойства

		/// <summary>
		/// Возвращает значение, принимающее значение <see langword="true"/>, если необходимо сохранить доступ к серверу после выброса исключения; иначе — <see langword="false"/>.
		/// </summary>
		public bool KeepAlive { get; } = true;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceConnectionLostException"/>.
		/// </summary>
		public ServiceConnectionLostException() : base(Messages.ConnectionLost)
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceConnectionLostException"/>.
		/// </summary>
		/// <param name="keepAlive">Значение, указывающее на необходимость сохранить доступ к серверу после выброса исключения.</param>
		public ServiceConnectionLostException(bool keepAlive) : base(Messages.ConnectionLost)
		{
			// Overrides the default of true, so the caller decides whether the connection to the
			// server is kept after this exception.
			KeepAlive = keepAlive;
		}

		#endregion
	}

	/// <summary>
	/// Исключение, содержащее подробную информацию об ошибке на сервере.
	/// </summary>
	[Serializable]
	public class ServiceDetailException : ServiceException
	{
		#region Свойства

		/// <summary>
		/// Возвращает объект ошибки, по которому создается текущее исключение.
		/// </summary>
		public ServiceError ServiceError { get; }

		/// <summary>
		/// Возвращает объект ошибки, по которому создается текущее исключение.
		/// </summary>
		public ServiceErrorLegacy ServiceErrorLegacy { get; }

		/// <summary>
		/// Возвращает тип ошибки.
		/// </summary>
		public string Type => ServiceError?.Type;

		/// <summary>
		/// Возвращает код ошибки.
		/// </summary>
		public string Code => ServiceError?.Code;

		/// <summary>
		/// Возвращает объект ошибки, содержащий подробную информацию о сбое на сервере.
		/// </summary>
		public ErrorData Error => ServiceError?.Error;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="error">Объект ошибки, по которому создается текущее исключение.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(ServiceError error, Exception innerException = null)
			: base(error?.Type, innerException)
		{
			// Only ServiceError is set here; ServiceErrorLegacy stays null, so Type, Code and
			// Error read from ServiceError alone. A null error gives a null message and null Type,
			// Code and Error.
			ServiceError = error;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(string type, Exception innerException = null)
			: base(type, innerException)
		{
			// The message and ServiceError.Type hold the same string, so Type matches the message
			// text.
			ServiceError = new ServiceError(type);
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(string type, ErrorData error, Exception innerException = null)
			: base(type, innerException)
		{
			// Code stays null on this path because ServiceError is built without one.
			ServiceError = new ServiceError(type, error);
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(string type, string code, ErrorData error, Exception innerException = null)
			: base(type, innerException)
		{
			// All three values end up in one ServiceError, so Type, Code and Error on this
			// exception all come from it.
			ServiceError = new ServiceError(type, code, error);
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="error">Объект ошибки, по которому создается текущее исключение.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(
			ServiceErrorLegacy error,
			Exception innerException = null)
			: base(error?.Type, innerException)
		{
			// Only the legacy object is set, so ServiceError is null and Type, Code and Error all
			// return null; callers must read ServiceErrorLegacy for the details.
			ServiceErrorLegacy = error;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(string type, ErrorDataLegacy error, Exception innerException = null)
			: base(type, innerException)
		{
			// Legacy path: ServiceError stays null, so the Type, Code and Error shortcuts return
			// null even though a type was given.
			ServiceErrorLegacy = new ServiceErrorLegacy(type, error);
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceDetailException"/>.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="error">Объект, содержащий подробную информацию об сбое на сервере.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceDetailException(string type, string code, ErrorDataLegacy error, Exception innerException = null)
			: base(type, innerException)
		{
			// Legacy path with a code: the values are only reachable through ServiceErrorLegacy,
			// never through the Type, Code or Error shortcuts.
			ServiceErrorLegacy = new ServiceErrorLegacy(type, code, error);
		}

		#endregion
	}

	/// <summary>
	/// Исключение, информирующее об отсутствии сервиса на сервере.
	/// </summary>
	[Serializable]
	public class ServiceNotFoundException : ServiceException
	{
		#region Свойства

		/// <summary>
		/// Возвращает строку, представляющую имя отсутствующего на сервере сервиса.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Возвращает строку, представляющую адрес сервера.
		/// </summary>
		public string Address { get; }

		#endregion

		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceNotFoundException"/>.
		/// </summary>
		/// <param name="name">Имя сервиса.</param>
		/// <param name="address">Адрес сервера.</param>
		public ServiceNotFoundException(string name, string address) : base(GetMessage(name, address))
		{
			// Name and Address are kept apart from the formatted message so handlers can read them
			// without parsing the text.
			Name = name;
			Address = address;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="ServiceNotFoundException"/>.
		/// </summary>
		/// <param name="name">Имя сервиса.</param>
		/// <param name="address">Адрес сервера.</param>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public ServiceNotFoundException(string name, string address, Exception innerException)
			: base(GetMessage(name, address), innerException)
		{
			Name = name;
			Address = address;
		}

		#endregion

		#region Статические методы

		/// <summary>
		/// The format string receives the service name as argument 0 and the server address as
		/// argument 1.
		/// </summary>
		private static string GetMessage(string name, string address) => string.Format(Texts.ServiceNotFoundFormat, name, address);

		#endregion
	}

	/// <summary>
	/// Исключение, информирующее о просроченной сессии сервиса.
	/// </summary>
	[Serializable]
	public class SessionExpiredException : ServiceException
	{
		#region Свойства

		/// <summary>
		/// Возвращает значение, принимающее значение <see langword="true"/>, если необходимо сохранить доступ к серверу после выброса исключения; иначе — <see langword="false"/>.
		/// </summary>
		public bool KeepAlive { get; } = true;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="SessionExpiredException"/>.
		/// </summary>
		public SessionExpiredException() : base(Texts.SessionExpiredException)
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="SessionExpiredException"/>.
		/// </summary>
		/// <param name="keepAlive">Значение, указывающее на необходимость сохранить доступ к серверу после выброса исключения.</param>
		public SessionExpiredException(bool keepAlive) : base(Texts.SessionExpiredException)
		{
			// Overrides the default of true; the parameterless and inner-exception constructors
			// always leave KeepAlive true.
			KeepAlive = keepAlive;
		}

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="SessionExpiredException"/>.
		/// </summary>
		/// <param name="innerException">Объект исключения, вызвавшего данное исключение.</param>
		public SessionExpiredException(Exception innerException)
			: base(Texts.SessionExpiredException, innerException)
		{
		}

		#endregion
	}
}
