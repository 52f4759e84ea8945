using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Connection;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Connection;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.FilePreview.Service;
using SelroLia.DOCs.Model.FilePreview.Settings;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Configuration;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Logging;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Notification;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure.ExtendedParameters;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Resources.Strings;
using AccessGroup = SelroLia.DOCs.Model.Access.AccessGroup;
using AvailableProductLicense = SelroLia.DOCs.Model.Licensing.AvailableProductLicense;
using CachingFileServerObject = SelroLia.DOCs.References.CachingFileServer.CachingFileServerObject;
using ClientConfiguration = SelroLia.DOCs.Model.Configuration.ClientConfiguration;
using CommonToolsManager = SelroLia.DOCs.Model.Macros.Tools.CommonToolsManager;
using ConnectionInfo = SelroLia.DOCs.Model.Diagnostics.ConnectionInfo;
using DesignContextObject = SelroLia.DOCs.Model.References.Nomenclature.DesignContextObject;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using LicenseKeyInfo = SelroLia.DOCs.Model.Licensing.LicenseKeyInfo;
using MailService = SelroLia.DOCs.Model.Mail.MailService;
using Scheme = SelroLia.DOCs.Model.Stages.Scheme;
using SignatureType = SelroLia.DOCs.Model.Signatures.SignatureType;
using Stage = SelroLia.DOCs.Model.Stages.Stage;
using User = SelroLia.DOCs.Model.References.Users.User;
using VariableCollection = SelroLia.DOCs.Model.Configuration.Variables.VariableCollection;
using ConfigurationType = SelroLia.DOCs.Model.Configuration.ConfigurationType;


#pragma warning disable CS0618

namespace SelroLia.DOCs.Model
{
	/// <summary>Соединение с сервером</summary>
	public sealed class ServerConnection : IDisposable
	{
		#region Константы

		private const int _connectionCheckTimeoutLowerBound = 100000;
		private const int _connectionCheckTimeoutUpperBound = 140000;

		#endregion Константы

		private static string _webWorkingFolder;
		private static string _webActualFolder;

		/// <summary>
		/// Types are registered once per process, before the first connection serialises anything.
		/// </summary>
		static ServerConnection()
		{
			// Регистрация известных типов для сериализации

			// 1. Фильтр
			// 2. Кнопки пользовательских событий
			// 3. Порядок выполнения работ в проекте
			// 4. Наборы переменных

			XmlSerializerManager.RegisterTypes(new[]
			{
				typeof(Filter),
				typeof(References.Events.UserEventButtonInfo),
				typeof(References.Projects.ProjectTasksOrder),
				typeof(VariableCollection)
			});

			var dataTypesRegistrar = new Data.RegisterKnownTypes();
			dataTypesRegistrar.Register();

			var dataMailTypesRegistrar = new Data.Mail.RegisterKnownTypes();
			dataMailTypesRegistrar.Register();
		}

		public static bool IsWebServer { get; private set; }

		/// <summary>
		/// Switches the whole process to web-server mode. The flag never goes back to false, and
		/// working folders become fixed.
		/// </summary>
		public static void SetWebServerMode(string actualFileFolder, string workingFileFolder)
		{
			IsWebServer = true;

			_webActualFolder = actualFileFolder;
			_webWorkingFolder = workingFileFolder;
		}

		#region Поля

		// Словарь для кэширования псевдонимов.
		internal GuidToIdCache GuidToIdCache { get; } = new GuidToIdCache();

		internal ValueListStorage ValueListStorage { get; } = new ValueListStorage();

		// Параметры подключения к серверу
		private ConnectionParameters _connectionParameters = new ConnectionParameters();
		// Менеджер соединения. С помощью данного класса происходит соединение/отключение к серверу
		private readonly ApplicationServerConnection _serverConnection;
		// В данной библиотеке содержатся процедуры и типы, специфические для подключения к серверу с помощью почты.
		private readonly MailServerConnection _mailServerConnection;
		// В данной библиотеке содержатся процедуры и типы, специфические для подключения к серверу с помощью почты.
		private readonly MailFileServerConnection _mailFileServerConnection;
		// В данной библиотеке содержатся процедуры и типы, специфические для получения напоминаний с сервера с помощью почты.
		private readonly MailRemindersServerConnection _mailRemindersServerConnection;

		private readonly AutoResetEvent _requestEvent = new AutoResetEvent(false);
		private readonly AutoResetEvent _restoreEvent = new AutoResetEvent(false);

		private readonly Random _timeoutRandomization = new Random();
		private readonly object _syncRoot = new object();

		// Менеджер почты
		private MailService _mail;

		// Конфигурация по умолчанию
		private ClientConfiguration _defaultConfiguration;
		// Текущая конфигурация
		private BaseConfiguration _currentConfiguration;

		// Просмоторщики файлов
		private FilePreviewers _filePreviewers;
		// Менеджер просмоторщиков
		private ViewerService _viewerService;
		// Менеджер инструментов (функций макросов)
		private CommonToolsManager _toolsManager;

		// Данные кэша настроек подключения
		private UserSettingsCache _settingsCache;
		// Использовать ли сертификаты
		private bool? _supportCertificates;
		// Логи
		private LogManager _logging;
		// Настройки
		private SettingsManager _settingsManager;

		private ConfigurationSettings _configurationSettings;

		private long _bytesSent = 0;
		private long _bytesReceived = 0;
		private long _unzippedBytesReceived = 0;
		private long _unzippedBytesSent = 0;

		private volatile ReferenceCatalog _referenceCatalog;
		private ClientView _clientView;
		private Tuple<CachingFileServerObject> _cachingFileServer;
		private EventWatcher _eventWatcher;
		private HashSet<LicenseFunction> _functions;

		private volatile bool _normalShutdown;

		// Открытые сертификаты сессии
		internal CertificateSessionItemsCollection Certificates;

		// Менеджер лицензий
		private LicenseManager _licenses;

		// Подписка на изменение прав администратора
		private EventWatcherLock _accessChangedWatcher;

		#endregion Поля

		private ServerConnection()
		{
			_serverConnection = new ApplicationServerConnection(this);
			_mailServerConnection = new MailServerConnection(this);
			_mailFileServerConnection = new MailFileServerConnection(this);
			_mailRemindersServerConnection = new MailRemindersServerConnection(this);
			ServerTaskManager = new ServerTaskManager(this);
			ReferencesStorageCollection = new ReferencesStorageCollection(this);
			References = new SystemReferences(this);
			Data = new ServerConnectionData(this);
			ExtendedParameters = new ExtendedParametersManager(this);
			Certificates = new CertificateSessionItemsCollection();
		}

		/// <summary>Подписывается на изменение прав администратора текущего пользователя.</summary>
		public void SubscribeAccessChanges()
		{
			_accessChangedWatcher = EventWatcher.WatchAccessChangedChanged(null, new AdminAccessChangedCallback(OnAdminAccessChanged));
		}

		/// <summary>Подписывается на изменение прав администратора текущего пользователя.</summary>
		public async Task SubscribeAccessChangesAsync(CancellationToken token = default)
		{
			var watcher = await EventWatcher.WatchAccessChangedChangedAsync(null, new AdminAccessChangedCallback(OnAdminAccessChanged), token).DontCapture();
			_accessChangedWatcher = watcher;
		}

		internal bool NormalShutdown => _normalShutdown;

		#region Открытие и закрытие

		/// <summary>Открывает соединение с сервером.</summary>
		/// <param name="parameters">Параметры подключения</param>
		/// <returns>Экземпляр соединения с сервером</returns>
		public static ServerConnection Open(ConnectionParameters parameters)
		{
			// The connection is published in ServerGateway only after a successful connect, and
			// only if no other connection is already registered there. The first opened connection
			// stays the gateway default until it is closed.
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			ServerConnection connection = new ServerConnection { ConnectionParameters = parameters };
			// DefaultWebProxy is process-wide, so a proxy given here also affects every later
			// WebRequest in the process, including other connections.
			if (parameters.Proxy != null)
				WebRequest.DefaultWebProxy = parameters.Proxy;

			ConnectionResult result;
			try
			{
				result = connection.ConnectInternal();
				if (result.SessionKeepAlive)
					ThreadPool.QueueUserWorkItem(connection.ConnectionCheckThread);
			}
			catch
			{
				connection.Close();
				throw;
			}

			if (ServerGateway._serverConnection == null)
				ServerGateway._serverConnection = connection;

			return connection;
		}

		/// <summary>Открывает соединение с сервером.</summary>
		/// <param name="parameters">Параметры подключения</param>
		/// <returns>Экземпляр соединения с сервером</returns>
		public static async Task<ServerConnection> OpenAsync(ConnectionParameters parameters, CancellationToken token = default)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var connection = new ServerConnection { ConnectionParameters = parameters };
			if (parameters.Proxy != null)
				WebRequest.DefaultWebProxy = parameters.Proxy;

			try
			{
				var result = await connection.ConnectInternalAsync(token).DontCapture();
				if (result.SessionKeepAlive)
					ThreadPool.QueueUserWorkItem(connection.ConnectionCheckThread);
			}
			catch
			{
				// CancellationToken.None is used so that cleanup still runs when the connect
				// failed because of the caller's cancelled token.
				await connection.CloseAsync(CancellationToken.None).DontCapture();
				throw;
			}

			if (ServerGateway._serverConnection == null)
				ServerGateway._serverConnection = connection;

			return connection;
		}

		/// <summary>Выполняет процесс подключения к серверу, используется для работы из интерфейсных библиотек.</summary>
		/// <param name="reregister">Если false, то будет использоваться настройка из файла setup.config.dln, которая называется PluginSelection.Register.</param>
		/// <param name="configuration">Конфигурация, null - будет использоваться Целиком. Настоятельно НЕ рекомендуется использовать данный параметр!!!</param>
		/// <returns>Экземпляр соединения с сервером</returns>
		public static ServerConnection Open(bool reregister = false, Guid? configuration = null)
		{
			return Open(reregister, configuration, null);
		}

		/// <summary>Выполняет процесс подключения к серверу, используется для работы из интерфейсных библиотек.</summary>
		/// <param name="reregister">Если false, то будет использоваться настройка из файла setup.config.dln, которая называется PluginSelection.Register.</param>
		/// <param name="configuration">Конфигурация, null - будет использоваться Целиком. Настоятельно НЕ рекомендуется использовать данный параметр!!!</param>
		/// <param name="loadingCallback">Интерфейс с событиями загрузки текущей ссылки.</param>
		/// <returns>Экземпляр соединения с сервером</returns>
		public static ServerConnection Open(bool reregister, Guid? configuration, LoadingCallback loadingCallback)
		{
			if (!CurrentOperatingSystem.IsWindows())
				throw new PlatformNotSupportedException();

			// A null configuration falls back to the product default client configuration.
			// Guid.Empty as the default means no configuration is passed.
			if (!configuration.HasValue)
			{
				if (ProductConfiguration.DefaultClientConfiguration != Guid.Empty)
					configuration = ProductConfiguration.DefaultClientConfiguration;
			}

			var loginCallback = new ConnectCallback(null, loadingCallback);
			// Null is returned both when the login flow reports failure and when it reports
			// success without producing a connection.
			return LoginGateway.ConnectInternal(loginCallback, reregister, configuration) && loginCallback.Connection != null ? loginCallback.Connection : null;
		}

		/// <summary>
		/// Выполняет запрос подключения к серверу, используется для работы из интерфейсных библиотек.
		/// </summary>
		/// <param name="reregister">Если false, то будет использоваться настройка из файла setup.config.dln, которая называется PluginSelection.Register.</param>
		/// <param name="configuration">Конфигурация, null - будет использоваться Целиком. Настоятельно НЕ рекомендуется использовать данный параметр!!!</param>
		/// <param name="loadingCallback">Интерфейс с событиями загрузки текущей ссылки.</param>
		/// <returns>true - если подключение выполнено, иначе false.</returns>
		public static bool Prepare(bool reregister, Guid? configuration, LoadingCallback loadingCallback)
		{
			// Prepare is allowed only in universal-login mode. It returns only whether the login
			// flow succeeded, and gives no connection to the caller.
			if (!LoginGateSettings.IsUniversal)
				throw new InvalidOperationException("For use only " + AdditionalAssemblies.UniversalLogin);

			if (!configuration.HasValue)
			{
				if (ProductConfiguration.DefaultClientConfiguration != Guid.Empty)
					configuration = ProductConfiguration.DefaultClientConfiguration;
			}

			var loginCallback = new ConnectCallback(null, loadingCallback);
			return LoginGateway.ConnectInternal(loginCallback, reregister, configuration);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection Open(string server, Guid? configurationGuid = null)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return Open(null, null, server, configurationGuid, communicationMode, dataSerializer, compression, null);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenAsync(string server, Guid? configurationGuid = null, CancellationToken token = default)
		{
			var communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			var dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			var compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return OpenAsync(null, null, server, configurationGuid, communicationMode, dataSerializer, compression, null, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection Open(string server, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression)
		{
			return Open(null, null, server, configurationGuid, communication, dataSerializer, compression, null);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenAsync(string server, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, CancellationToken token = default)
		{
			return OpenAsync(null, null, server, configurationGuid, communication, dataSerializer, compression, null, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="password">Пароль пользователя</param>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection Open(string userName, [AllowNull] MD5HashString password, string server, Guid? configurationGuid = null, IWebProxy proxy = null)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return Open(userName, password, server, configurationGuid, communicationMode, dataSerializer, compression, proxy);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="password">Пароль пользователя</param>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenAsync(string userName, [AllowNull] MD5HashString password, string server, Guid? configurationGuid = null, IWebProxy proxy = null, CancellationToken token = default)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return OpenAsync(userName, password, server, configurationGuid, communicationMode, dataSerializer, compression, proxy, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="password">Пароль пользователя</param>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection Open(string userName, [AllowNull] MD5HashString password, string server, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy = null)
		{
			var parameters = new ConnectionParameters
			{
				UserName = userName,
				Password = password,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
				WindowsAuthentication = string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password),
			};

			return Open(parameters);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="password">Пароль пользователя</param>
		/// <param name="server">Сервер</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenAsync(string userName, [AllowNull] MD5HashString password, string server, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy = null, CancellationToken token = default)
		{
			var parameters = new ConnectionParameters
			{
				UserName = userName,
				Password = password,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
				WindowsAuthentication = string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password),
			};

			return OpenAsync(parameters, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="accessToken">Токен доступа</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection OpenWithToken(string server, string accessToken, Guid? configurationGuid = null, IWebProxy proxy = null)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return OpenWithToken(server, accessToken, configurationGuid, communicationMode, dataSerializer, compression, proxy);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="accessToken">Токен доступа</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenWithTokenAsync(string server, string accessToken, Guid? configurationGuid = null, IWebProxy proxy = null, CancellationToken token = default)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return OpenWithTokenAsync(server, accessToken, configurationGuid, communicationMode, dataSerializer, compression, proxy, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="accessToken">Токен доступа</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection OpenWithToken(string server, string accessToken, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy)
		{
			var parameters = new ConnectionParameters
			{
				AccessToken = accessToken,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
			};

			return Open(parameters);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="accessToken">Токен доступа</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenWithTokenAsync(string server, string accessToken, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy, CancellationToken token = default)
		{
			var parameters = new ConnectionParameters
			{
				AccessToken = accessToken,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
			};

			return OpenAsync(parameters, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="oidcToken">Токен доступа OIDC</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection OpenWithOidcToken(string server, string oidcToken, Guid? configurationGuid = null, IWebProxy proxy = null)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return OpenWithOidcToken(server, oidcToken, configurationGuid, communicationMode, dataSerializer, compression, proxy);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="oidcToken">Токен доступа OIDC</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenWithOidcTokenAsync(string server, string oidcToken, Guid? configurationGuid = null, IWebProxy proxy = null, CancellationToken token = default)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return OpenWithOidcTokenAsync(server, oidcToken, configurationGuid, communicationMode, dataSerializer, compression, proxy, token);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="oidcToken">Токен доступа</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static ServerConnection OpenWithOidcToken(string server, string oidcToken, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy)
		{
			var parameters = new ConnectionParameters
			{
				OidcToken = oidcToken,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
			};

			return Open(parameters);
		}

		/// <summary>Создаёт соединение с сервером</summary>
		/// <param name="server">Сервер</param>
		/// <param name="oidcToken">Токен доступа</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданное соединение</returns>
		public static Task<ServerConnection> OpenWithOidcTokenAsync(string server, string oidcToken, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy, CancellationToken token = default)
		{
			var parameters = new ConnectionParameters
			{
				OidcToken = oidcToken,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
			};

			return OpenAsync(parameters, token);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="server">Сервер</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <returns>Созданный токен доступа</returns>
		public static AuthToken GenerateToken(string server, string clientId, Guid? configurationGuid = null)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GenerateToken(null, null, server, clientId, configurationGuid, communicationMode, dataSerializer, compression, null);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="server">Сервер</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <returns>Созданный токен доступа</returns>
		public static Task<AuthToken> GenerateTokenAsync(string server, string clientId, Guid? configurationGuid = null, CancellationToken token = default)
		{
			var communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			var dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			var compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GenerateTokenAsync(null, null, server, clientId, configurationGuid, communicationMode, dataSerializer, compression, null, token);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="userName">Логин</param>
		/// <param name="password">Пароль</param>
		/// <param name="server">Сервер</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданный токен доступа</returns>
		public static AuthToken GenerateToken(string userName, [AllowNull] MD5HashString password, string server, string clientId, Guid? configurationGuid = null, IWebProxy proxy = null)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GenerateToken(userName, password, server, clientId, configurationGuid, communicationMode, dataSerializer, compression, proxy);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="userName">Логин</param>
		/// <param name="password">Пароль</param>
		/// <param name="server">Сервер</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданный токен доступа</returns>
		public static Task<AuthToken> GenerateTokenAsync(string userName, [AllowNull] MD5HashString password, string server, string clientId, Guid? configurationGuid = null, IWebProxy proxy = null, CancellationToken token = default)
		{
			var communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			var dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			var compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GenerateTokenAsync(userName, password, server, clientId, configurationGuid, communicationMode, dataSerializer, compression, proxy, token);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="userName">Логин</param>
		/// <param name="password">Пароль</param>
		/// <param name="server">Сервер</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданный токен доступа</returns>
		public static AuthToken GenerateToken(string userName, [AllowNull] MD5HashString password, string server, string clientId, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy = null)
		{
			var parameters = new ConnectionParameters
			{
				UserName = userName,
				Password = password,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
				WindowsAuthentication = string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password),
			};

			// A short-lived connection object is used only to request the token. It is never
			// connected through Open, so no keep-alive loop is started and the gateway is not
			// touched.
			using (var connection = new ServerConnection { ConnectionParameters = parameters })
				return connection.GenerateAuthTokenInternal(clientId);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="userName">Логин</param>
		/// <param name="password">Пароль</param>
		/// <param name="server">Сервер</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="configurationGuid">Гуид конфигурации клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Созданный токен доступа</returns>
		public static async Task<AuthToken> GenerateTokenAsync(string userName, [AllowNull] MD5HashString password, string server, string clientId, Guid? configurationGuid, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy = null, CancellationToken token = default)
		{
			var parameters = new ConnectionParameters
			{
				UserName = userName,
				Password = password,
				Server = server,
				ConfigurationGuid = configurationGuid,
				Proxy = proxy,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
				WindowsAuthentication = string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password),
			};

			using var connection = new ServerConnection { ConnectionParameters = parameters };
			return await connection.GenerateAuthTokenInternalAsync(clientId, token).DontCapture();
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="clientId">GUID клиента</param>
		/// <returns>Созданный токен доступа</returns>
		public AuthToken GenerateToken(string clientId)
		{
			return GenerateAuthTokenInternal(clientId);
		}

		/// <summary>Создаёт токен доступа</summary>
		/// <param name="clientId">GUID клиента</param>
		/// <returns>Созданный токен доступа</returns>
		public Task<AuthToken> GenerateTokenAsync(string clientId, CancellationToken token = default)
		{
			return GenerateAuthTokenInternalAsync(clientId, token);
		}

		/// <summary>Обновляет токен доступа</summary>
		/// <param name="refreshToken">Токен обновления</param>
		/// <param name="clientId">GUID клиента</param>
		/// <returns>Обновленный токен доступа</returns>
		public AuthToken RefreshToken(string refreshToken, string clientId)
		{
			return RefreshAuthTokenInternal(refreshToken, clientId);
		}

		/// <summary>Обновляет токен доступа</summary>
		/// <param name="refreshToken">Токен обновления</param>
		/// <param name="clientId">GUID клиента</param>
		/// <returns>Обновленный токен доступа</returns>
		public Task<AuthToken> RefreshTokenAsync(string refreshToken, string clientId, CancellationToken token = default)
		{
			return RefreshAuthTokenInternalAsync(refreshToken, clientId, token);
		}

		/// <summary>Обновляет токен доступа</summary>
		/// <param name="server">Сервер</param>
		/// <param name="refreshToken">Токен обновления</param>
		/// <param name="clientId">GUID клиента</param>
		/// <returns>Обновленный токен доступа</returns>
		public static AuthToken RefreshToken(string server, string refreshToken, string clientId)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return RefreshToken(server, refreshToken, clientId, communicationMode, dataSerializer, compression, null);
		}

		/// <summary>Обновляет токен доступа</summary>
		/// <param name="server">Сервер</param>
		/// <param name="refreshToken">Токен обновления</param>
		/// <param name="clientId">GUID клиента</param>
		/// <returns>Обновленный токен доступа</returns>
		public static Task<AuthToken> RefreshTokenAsync(string server, string refreshToken, string clientId, CancellationToken token = default)
		{
			var communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			var dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			var compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return RefreshTokenAsync(server, refreshToken, clientId, communicationMode, dataSerializer, compression, null, token);
		}

		/// <summary>Обновляет токен доступа</summary>
		/// <param name="server">Сервер</param>
		/// <param name="refreshToken">Токен обновления</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Обновленный токен доступа</returns>
		public static AuthToken RefreshToken(string server, string refreshToken, string clientId, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy)
		{
			var parameters = new ConnectionParameters
			{
				Server = server,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
				Proxy = proxy,
			};

			if (parameters.Proxy != null)
				WebRequest.DefaultWebProxy = parameters.Proxy;

			// A refresh needs only the server and transport settings. The refresh token replaces
			// the user's credentials.
			using (var connection = new ServerConnection { ConnectionParameters = parameters })
				return connection.RefreshAuthTokenInternal(refreshToken, clientId);
		}

		/// <summary>Обновляет токен доступа</summary>
		/// <param name="server">Сервер</param>
		/// <param name="refreshToken">Токен обновления</param>
		/// <param name="clientId">GUID клиента</param>
		/// <param name="communication">Режим коммуникации</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных</param>
		/// <param name="compression">Алгоритм сжатия</param>
		/// <param name="proxy">Прокси-сервер</param>
		/// <returns>Обновленный токен доступа</returns>
		public static async Task<AuthToken> RefreshTokenAsync(string server, string refreshToken, string clientId, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, IWebProxy proxy, CancellationToken token = default)
		{
			var parameters = new ConnectionParameters
			{
				Server = server,
				Communication = communication,
				Compression = compression,
				DataSerializer = dataSerializer,
				Proxy = proxy,
			};

			if (parameters.Proxy != null)
				WebRequest.DefaultWebProxy = parameters.Proxy;

			using var connection = new ServerConnection { ConnectionParameters = parameters };
			return await connection.RefreshAuthTokenInternalAsync(refreshToken, clientId, token).DontCapture();
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static List<KeyValuePair<Guid, string>> GetConfigurations(string server, ConfigurationType configurationType = ConfigurationType.Client)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GetConfigurations(null, null, server, communicationMode, dataSerializer, compression, configurationType);
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static Task<List<KeyValuePair<Guid, string>>> GetConfigurationsAsync(string server, ConfigurationType configurationType = ConfigurationType.Client, CancellationToken token = default)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GetConfigurationsAsync(null, null, server, communicationMode, dataSerializer, compression, configurationType, token);
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="communication">Режим коммуникации.</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных.</param>
		/// <param name="compression">Алгоритм сжатия.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static List<KeyValuePair<Guid, string>> GetConfigurations(string server, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, ConfigurationType configurationType = ConfigurationType.Client)
		{
			return GetConfigurations(null, null, server, communication, dataSerializer, compression, configurationType);
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="communication">Режим коммуникации.</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных.</param>
		/// <param name="compression">Алгоритм сжатия.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static Task<List<KeyValuePair<Guid, string>>> GetConfigurationsAsync(string server, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, ConfigurationType configurationType = ConfigurationType.Client, CancellationToken token = default)
		{
			return GetConfigurationsAsync(null, null, server, communication, dataSerializer, compression, configurationType, token);
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="userName">Имя пользователя.</param>
		/// <param name="password">Пароль пользователя.</param>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="UserReferenceNotAvailableException">Генерируется, если недоступен доступ к ссылке типа <see cref="User"/>.</exception>.
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static List<KeyValuePair<Guid, string>> GetConfigurations(string userName, [AllowNull] MD5HashString password, string server, ConfigurationType configurationType = ConfigurationType.Client)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GetConfigurations(userName, password, server, communicationMode, dataSerializer, compression, configurationType);
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="userName">Имя пользователя.</param>
		/// <param name="password">Пароль пользователя.</param>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="UserReferenceNotAvailableException">Генерируется, если недоступен доступ к ссылке типа <see cref="User"/>.</exception>.
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static Task<List<KeyValuePair<Guid, string>>> GetConfigurationsAsync(string userName, [AllowNull] MD5HashString password, string server, ConfigurationType configurationType = ConfigurationType.Client, CancellationToken token = default)
		{
			CommunicationMode communicationMode = DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;
			return GetConfigurationsAsync(userName, password, server, communicationMode, dataSerializer, compression, configurationType, token);
		}

		/// <summary>
		/// A standalone identity for listing configurations before any session exists. An empty
		/// user name selects Windows authentication, regardless of the password.
		/// </summary>
		private static Data.ConnectionParameters CreateParametersForConfigurations(string userName, [AllowNull] MD5HashString password)
		{
			return new Data.ConnectionParameters
			{
				WindowsAuthentication = string.IsNullOrEmpty(userName),
				Login = userName,
				Password = password,
				Host = Environment.MachineName,
				Sid = ConnectionParameters.GetSid(),
				ContractVersion = 180003000,
				ClientVersion = "18.0.3.0",
				ClientApplication = ClientApplicationType.Default,
				MacAddress = Networks.GetCurrentMacAddress().ToString(),
			};
		}

		private static ConfigurationClient CreateClientForConfigurations(string server, string serverAddress, Data.ConnectionParameters parameters, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression)
		{
			var clientSettings = new ClientSettings(
				serverAddress,
				communication,
				dataSerializer,
				compression,
				ClientCallHandlerProvider.Instance,
				windowsAuthentication: parameters.WindowsAuthentication,
				name: server);

			var client = ServiceManager.Create<ConfigurationClient>(clientSettings);
			client.Channel.OperationTimeout = ConnectionTimeouts.Login;

			return client;
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="userName">Имя пользователя.</param>
		/// <param name="password">Пароль пользователя.</param>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="communication">Режим коммуникации.</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных.</param>
		/// <param name="compression">Алгоритм сжатия.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="UserReferenceNotAvailableException">Генерируется, если недоступен доступ к ссылке типа <see cref="User"/>.</exception>.
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		public static List<KeyValuePair<Guid, string>> GetConfigurations(string userName, [AllowNull] MD5HashString password, string server, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, ConfigurationType configurationType = ConfigurationType.Client)
		{
			Data.ConnectionParameters parameters = CreateParametersForConfigurations(userName, password);

			// A backslash in the address returned by discovery is treated as "server not found",
			// and the call fails before any client is created.
			string serverAddress = ServerDiscovery.Find(server, false, default).Address;
			if (serverAddress.Contains('\\'))
				throw new ServerNotFoundException(serverAddress, new ServiceNotFoundException(server, serverAddress));

			try
			{
				using ConfigurationClient client = CreateClientForConfigurations(server, serverAddress, parameters, communication, dataSerializer, compression);
				// Only Client and Web configuration types are supported. Any other type throws
				// NotSupportedException inside the try.
				return configurationType switch
				{
					ConfigurationType.Client => client.GetConfigurations(parameters),
					ConfigurationType.Web => client.GetWebConfigurations(parameters),
					_ => throw new NotSupportedException(configurationType.EnumToString()),
				};
			}
			catch (TimeoutException ex)
			{
				// Сервер не отвечает
				throw new ServerNotRespondingException(server, ex);
			}
			catch (ServiceNotFoundException ex)
			{
				// Произошла ошибка при соединении с сервером. В указанном месте не обнаружен сервер.
				throw new ServerNotFoundException(server, ex);
			}
			catch (ServiceDetailException ex)
			{
				if (ex.Code == FaultType.ReferenceNotAvailable.EnumToString())
				{
					// Произошла ошибка при попытке соединения с сервером. Недоступен доступ к ссылке 'Пользователь'. Обратитесь к системному администратору для получения необходимых прав доступа.
					throw new UserReferenceNotAvailableException();
				}
				// For other detail faults OnError decides what happens. If it returns without
				// throwing, the method falls through and returns null.
				ServerConnectionErrors.OnError(ex);
			}
			catch (ServiceCommunicationException ex)
			{
				// Почему-то мы не смогли отправить запрос на сервер или получить от него ответ. Возможна проблема во внутренних настройках программы или в сети.
				throw new CommunicationErrorException(ex);
			}
			return null;
		}

		/// <summary>Метод для получения списка конфигураций с сервера.</summary>
		/// <param name="userName">Имя пользователя.</param>
		/// <param name="password">Пароль пользователя.</param>
		/// <param name="server">Необходимый сервер.</param>
		/// <param name="communication">Режим коммуникации.</param>
		/// <param name="dataSerializer">Алгоритм сериализации данных.</param>
		/// <param name="compression">Алгоритм сжатия.</param>
		/// <param name="configurationType">Тип конфигурации.</param>
		/// <returns>Список идентификаторов и имён конфигураций.</returns>
		/// <exception cref="UserReferenceNotAvailableException">Генерируется, если недоступен доступ к ссылке типа <see cref="User"/>.</exception>.
		/// <exception cref="ServerNotFoundException">Генерируется в случае невозможности подключиться к серверу.</exception>
		[SuppressMessage("Minor Code Smell", "S2139:Exceptions should be either logged or rethrown but not both", Justification = "<Ожидание>")]
		public static async Task<List<KeyValuePair<Guid, string>>> GetConfigurationsAsync(string userName, [AllowNull] MD5HashString password, string server, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, ConfigurationType configurationType = ConfigurationType.Client, CancellationToken token = default)
		{
			Data.ConnectionParameters parameters = CreateParametersForConfigurations(userName, password);

			string serverAddress = ServerDiscovery.Find(server, false, default).Address;
			if (serverAddress.Contains('\\'))
				throw new ServerNotFoundException(serverAddress, new ServiceNotFoundException(server, serverAddress));

			try
			{
				using var client = CreateClientForConfigurations(server, serverAddress, parameters, communication, dataSerializer, compression);
				return configurationType switch
				{
					ConfigurationType.Client => await client.GetConfigurationsAsync(parameters, token).DontCapture(),
					ConfigurationType.Web => await client.GetWebConfigurationsAsync(parameters, token).DontCapture(),
					_ => throw new NotSupportedException(configurationType.EnumToString()),
				};
			}
			catch (TimeoutException ex)
			{
				// Сервер не отвечает
				throw new ServerNotRespondingException(server, ex);
			}
			catch (ServiceNotFoundException ex)
			{
				// Произошла ошибка при соединении с сервером. В указанном месте не обнаружен сервер.
				throw new ServerNotFoundException(server, ex);
			}
			catch (ServiceDetailException ex)
			{
				if (ex.Code == FaultType.ReferenceNotAvailable.EnumToString())
				{
					// Произошла ошибка при попытке соединения с сервером. Недоступен доступ к ссылке 'Пользователь'. Обратитесь к системному администратору для получения необходимых прав доступа.
					throw new UserReferenceNotAvailableException();
				}
				ServerConnectionErrors.OnError(ex);
			}
			catch (ServiceCommunicationException ex)
			{
				// Почему-то мы не смогли отправить запрос на сервер или получить от него ответ. Возможна проблема во внутренних настройках программы или в сети.
				throw new CommunicationErrorException(ex);
			}
			return null;
		}

		/// <summary>
		/// Sets the shutdown flag before waking the keep-alive loop, so the loop sees the flag on
		/// waking and exits. The IsClosed check avoids Set on a handle that DisposeCore already
		/// disposed.
		/// </summary>
		internal void Stop()
		{
			_normalShutdown = true;
			_mail?.Stop();
			if (!_requestEvent.SafeWaitHandle.IsClosed)
				_requestEvent.Set();

			CloseServerGateway();
		}

		/// <summary>
		/// Close runs only when a server client exists. The events are disposed after that, because
		/// Close calls Stop, which signals _requestEvent.
		/// </summary>
		public void Dispose()
		{
			if (_serverConnection.Server != null)
				Close();

			DisposeCore();

			GC.SuppressFinalize(this);
		}

		private void DisposeCore()
		{
			_requestEvent.Dispose();
			_restoreEvent.Dispose();
			Data.Dispose();
			References.Dispose();
		}

		/// <summary>Закрывает соединение с сервером</summary>
		public void Close()
		{
			// Errors from disposing mail and the access watcher are swallowed, so they cannot stop
			// the server session from being closed below.
			try
			{
				if (_mail != null)
				{
					_mail.Dispose();
					_mail = null;
				}
			}
			catch
			{
			}

			if (_accessChangedWatcher != null)
			{
				try
				{
					_accessChangedWatcher.Dispose();
				}
				catch
				{
				}
				finally
				{
					_accessChangedWatcher = null;
				}
			}

			// _syncRoot serialises Close against RestoreConnection and the keep-alive loop, so a
			// reconnect cannot start halfway through a disconnect.
			lock (_syncRoot)
			{
				// A connection that never connected, or is already closed, only needs Stop to end
				// the keep-alive loop and release the gateway slot.
				if (_serverConnection.Server == null)
				{
					Stop();
					return;
				}

				// Modified settings can be saved only through a live session, so the code
				// reconnects first. A lost connection is ignored here, and the finally calls Stop,
				// which sets _normalShutdown before the save and disconnect below.
				if (_serverConnection.IsConnected == false && _settingsCache != null && _settingsCache.ContainsModifiedSettings)
				{
					// Если соединение дважды рвалось, то ресурсы
					// на сервере есть как открытые. В этом случае
					// переконнектимся, чтобы освободить ресурсы
					try
					{
						ConnectInternal();
					}
					catch (ConnectionLostException)
					{
					}
					finally
					{
						Stop();
					}
				}

				try
				{
					// Settings are saved before Server.Disconnect, while the session is still
					// usable. Both steps use the Server property, so a dead channel is restored
					// here one more time.
					SaveConfigurationSettings();

					Server.Disconnect();

					if (_serverConnection.IsConnected)
						_settingsCache?.OnDisconnect(this);
				}
				finally
				{
					// The finally always clears the configuration and licence functions and
					// disconnects every channel, even if the save or disconnect threw. After a
					// failed Close, HasLicense therefore returns false for everything except
					// LicenseFunction.None.
					_currentConfiguration = null;
					_functions = new HashSet<LicenseFunction>();

					_mailFileServerConnection.Disconnect();
					_mailServerConnection.Disconnect();
					_serverConnection.Disconnect();

					Stop();
				}
			}
		}

		/// <summary>Закрывает соединение с сервером</summary>
		public async ValueTask CloseAsync(CancellationToken token = default)
		{
			try
			{
				if (_mail != null)
				{
					_mail.Dispose();
					_mail = null;
				}
			}
			catch
			{
			}

			if (_accessChangedWatcher != null)
			{
				try
				{
					await _accessChangedWatcher.StopWatching(token).ConfigureAwait(false);
					_accessChangedWatcher.Dispose();
				}
				catch
				{
				}
				finally
				{
					_accessChangedWatcher = null;
				}
			}

			// Unlike Close, the async path takes no _syncRoot, because a lock cannot be held
			// across await. It can therefore overlap with a keep-alive reconnect.
			if (_serverConnection.Server == null)
			{
				Stop();
				return;
			}

			if ((!_serverConnection.IsConnected) && _settingsCache is { ContainsModifiedSettings: true })
			{
				// Если соединение дважды рвалось, то ресурсы
				// на сервере есть как открытые. В этом случае
				// переконнектимся, чтобы освободить ресурсы
				try
				{
					await ConnectInternalAsync(token).DontCapture();
				}
				catch (ConnectionLostException)
				{
				}
				finally
				{
					Stop();
				}
			}

			// The first failure from the save or disconnect is kept and rethrown only after the
			// cleanup in finally has run. ExceptionDispatchInfo keeps the original stack trace.
			Exception unhandledException = null;
			try
			{
				await SaveConfigurationSettingsAsync(token).DontCapture();
				await Server.DisconnectAsync().DontCapture();

				if (_serverConnection.IsConnected)
					_settingsCache?.OnDisconnect(this);
			}
			catch (Exception e)
			{
				unhandledException = e;
			}
			finally
			{
				_currentConfiguration = null;
				_functions = [];

				await _mailFileServerConnection.DisconnectAsync().DontCapture();
				await _mailServerConnection.DisconnectAsync().DontCapture();
				await _serverConnection.DisconnectAsync().DontCapture();

				Stop();
			}

			if (unhandledException != null)
				ExceptionDispatchInfo.Capture(unhandledException).Throw();
		}

		private void CloseServerGateway()
		{
			if (ServerGateway._serverConnection == this)
				ServerGateway._serverConnection = null;
		}

		#endregion Открытие и закрытие

		#region Параметры подключения

		public ConnectionParameters ConnectionParameters
		{
			get => _connectionParameters;
			// IsSystem follows the user name and is recomputed each time the parameters are
			// replaced. It is true only for the exact, case-sensitive name "$System".
			private set
			{
				_connectionParameters = value;
				IsSystem = value.UserName == "$System";
			}
		}

		#endregion Параметры подключения

		#region Свойства

		/// <summary>Выводит стандартное окно подключения, чтобы инициализировать соединение для работы с файлами.</summary>
		/// <returns>true - если изменения были успешно применены, false - в противном случае.</returns>
		public bool SetConnectionParameters()
		{
			if (!CurrentOperatingSystem.IsWindows())
				throw new PlatformNotSupportedException();

			Guid? configuration = null;
			if (CurrentConfiguration != null)
				configuration = CurrentConfiguration.Guid;
			return LoginGateway.SetConnectionParameters(new ConnectCallback(this, null), configuration);
		}

		/// <summary>Выводит стандартное окно подключения, чтобы инициализировать соединение для работы с файлами.</summary>
		/// <param name="exception"><see cref="ConcurrencyException">Исключение об отсутствующих обновлениях.</see>.</param>
		/// <param name="ownerWindow">Родительское окно.</param>
		/// <returns>true - если изменения были успешно применены, false - в противном случае.</returns>
		public bool RunUpdate(ConcurrencyException exception, object ownerWindow)
		{
			if (exception == null)
				throw new ArgumentNullException(nameof(exception));
			if (ownerWindow == null)
				throw new ArgumentNullException(nameof(ownerWindow));
			if (!CurrentOperatingSystem.IsWindows())
				throw new PlatformNotSupportedException();

			return LoginGateway.RunUpdate(
				new ConnectCallback(this, null),
				exception.Message,
				exception.ErrorDetails,
				exception.UpdateVersion,
				exception.UpdateRequestRequired,
				_connectionParameters.Server,
				_connectionParameters.UserName,
				_connectionParameters.Password,
				_connectionParameters.Communication,
				ownerWindow);
		}

		/// <summary>Представление пользователя подключения</summary>
		public ClientView ClientView
		{
			get
			{
				if (_clientView == null)
				{
					_clientView = Model.ClientView.GetClientView(this);
					CreateClientViewFile();
				}
				return _clientView;
			}
		}

		/// <summary>Представление пользователя подключения</summary>
		public async ValueTask<ClientView> GetClientViewAsync(CancellationToken token = default)
		{
			if (_clientView == null)
			{
				var clientView = await Model.ClientView.GetClientViewAsync(this, token: token).DontCapture();
				_clientView = clientView;
				CreateClientViewFile();
			}
			return _clientView;
		}

		/// <summary>Сервер кэширования файлов</summary>
		public CachingFileServerObject CachingFileServer
		{
			get
			{
				// The result is wrapped in a Tuple so that a null server is cached too: once
				// loaded, even a missing server is not looked up again.
				return (_cachingFileServer ?? (_cachingFileServer = Tuple.Create(ClientView.GetUser()?.GetCurrentCachingFileServer()))).Item1;
			}
		}

		/// <summary>Сервер кэширования файлов</summary>
		public async ValueTask<CachingFileServerObject> GetCachingFileServerAsync(CancellationToken token = default)
		{
			return (_cachingFileServer ??= Tuple.Create(await LoadCachingFileServerAsync(token).DontCapture())).Item1;
		}

		private async ValueTask<CachingFileServerObject> LoadCachingFileServerAsync(CancellationToken token)
		{
			User user = await ClientView.GetUserAsync(token).DontCapture();
			if (user == null)
			{
				return null;
			}

			return await user.GetCurrentCachingFileServerAsync(token).DontCapture();
		}

		internal string ActualFolder => _webActualFolder;

		/// <summary>
		/// Путь к рабочей папке - настоятельно рекомендуется использовать для хранения файлов других папок.
		/// </summary>
		public string WorkingFolder
		{
			// Resolution order is: web-server folder, then the folder stored on the server, then a
			// folder chosen locally and saved back to the server. The folder is chosen from the
			// system default for the evretro, or else from the global formula, then the
			// personal default.
			get
			{
				if (IsWebServer)
					return _webWorkingFolder;

				// The cached client view may be stale, so it is reloaded once before a new folder
				// is created and saved.
				if (string.IsNullOrEmpty(ClientView.Source.WorkingFolder))
					UpdateWorkingFolder();

				if (string.IsNullOrEmpty(ClientView.Source.WorkingFolder))
				{
					// Если веб-приложение не задало рабочую папку для конкретного пользователя, тогда установим рабочую папку.
					string workingFolderPath = null;

					if (IsSystem)
					{
						workingFolderPath = GetDefaultSystemWorkingFolderPath();
					}
					else
					{
						var parameter = References.GlobalParameters?.WorkingFolderPath;
						if (parameter != null)
						{
							workingFolderPath = GetWorkingFolderPathByFormula(parameter);
						}

						if (String.IsNullOrEmpty(workingFolderPath))
						{
							workingFolderPath = GetDefaultWorkingFolderPath();
						}
					}

					SetWorkingFolder(workingFolderPath);
					CreateClientViewFile();
				}

				// ClientView is always loaded by the code above, so reading the field here is not
				// null.
				return _clientView.Source.WorkingFolder;
			}
		}

		/// <summary>
		/// Путь к рабочей папке - настоятельно рекомендуется использовать для хранения файлов других папок.
		/// </summary>
		public async ValueTask<string> GetWorkingFolderAsync(CancellationToken token = default)
		{
			if (IsWebServer)
			{
				return _webWorkingFolder;
			}

			if (string.IsNullOrEmpty(ClientView.Source.WorkingFolder))
			{
				await UpdateWorkingFolderAsync(token).DontCapture();
			}

			if (string.IsNullOrEmpty(ClientView.Source.WorkingFolder))
			{
				// Если веб-приложение не задало рабочую папку для конкретного пользователя, тогда установим рабочую папку.
				string workingFolderPath = null;

				if (IsSystem)
				{
					workingFolderPath = GetDefaultSystemWorkingFolderPath();
				}
				else
				{
					// Unlike the sync getter, this path loads the global parameters reference
					// first, and skips the formula when that reference is missing.
					FormulaMacro parameter = null;

					References.GlobalParameters.GlobalParameterReference reference = await References.GetGlobalParametersAsync(token).DontCapture();

					if (reference != null)
					{
						parameter = await reference.GetWorkingFolderPathAsync(token).DontCapture();
					}

					if (parameter != null)
					{
						workingFolderPath = GetWorkingFolderPathByFormula(parameter);
					}

					if (String.IsNullOrEmpty(workingFolderPath))
					{
						workingFolderPath = GetDefaultWorkingFolderPath();
					}
				}

				await SetWorkingFolderAsync(workingFolderPath, token).DontCapture();
				CreateClientViewFile();
			}

			return _clientView.Source.WorkingFolder;
		}

		private void UpdateWorkingFolder()
		{
			ClientView clientView = Model.ClientView.GetClientView(this);
			if (string.Equals(ClientView.Source.WorkingFolder, clientView.Source.WorkingFolder))
			{
				return;
			}
			ClientView.Source.WorkingFolder = clientView.Source.WorkingFolder;
			CreateClientViewFile();
		}

		private async ValueTask UpdateWorkingFolderAsync(CancellationToken token)
		{
			ClientView clientView = await Model.ClientView.GetClientViewAsync(this, token: token).DontCapture();
			if (string.Equals(ClientView.Source.WorkingFolder, clientView.Source.WorkingFolder))
			{
				return;
			}
			ClientView.Source.WorkingFolder = clientView.Source.WorkingFolder;
			CreateClientViewFile();
		}

		/// <summary>Метод воз возвращает путь к папке с именем <paramref name="folderName"/> в рабочей папке <see cref="WorkingFolder"/>.</summary>
		/// <param name="folderName">Имя папки, по умолчанию - пустая строка.</param>
		/// <returns>Путь к папке с именем <paramref name="folderName"/> в рабочей папке <see cref="WorkingFolder"/>.</returns>
		/// <remarks>
		/// <para>Задание рабочей папки является локальным для каждого рабочего места и не передаётся конечному пользователю при входе с другого рабочего места.
		/// Рабочую папку клиент должен задать в момент первого входа указав папку на локальном диске рабочего места. Во всех остальных случаях настоятельно
		/// рекомендуется создавать собственные папки для хранения файлов. рекомендуется использовать данный метод для создания таких папок, если конкретный тип объекта
		/// не предусматривает получения корректного пути.</para>
		/// </remarks>
		public string GetLocalStorageFolderPath(string folderName = "")
		{
			string workingFolder = WorkingFolder;

			// Every local storage folder sits under ".local" in the working folder. The folder is
			// created on demand, so the returned path always exists.
			var path = string.IsNullOrEmpty(folderName) ? Path.Combine(workingFolder, ".local") :
				Path.Combine(workingFolder, ".local", folderName);

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return path;
		}

		/// <summary> Метод воз возвращает путь к папке <paramref name="designContextObject"/> в рабочей папке <see cref="WorkingFolder"/>.</summary>
		/// <param name="designContextObject">Контейнер копии проекта, может быть null - результат выполнения будет аналогичен вызову метода GetLocalStorageFolderPath.</param>
		/// <returns>Путь к папке <paramref name="designContextObject"/> в рабочей папке <see cref="WorkingFolder"/>.</returns>
		public string GetWorkingFolder(DesignContextObject designContextObject)
		{
			if (designContextObject == null || designContextObject.IsMain)
			{
				return WorkingFolder;
			}
			else
			{
				// Non-main design contexts get their own folder, ".local/c/<Id>" inside the
				// working folder. Null or the main context uses the working folder itself.
				return GetLocalStorageFolderPath(Path.Combine("c", $"{designContextObject.Id}"));
			}
		}

		/// <summary>Метод возвращает путь к папке рабочей папке с именем EventServiceFiles для системного пользователя.</summary>
		/// <returns>Путь к папке с именем EventServiceFiles в рабочей папке для системного пользователя.</returns>
		public string GetDefaultSystemWorkingFolderPath()
		{
#pragma warning disable CA1416 // Проверка совместимости платформы
			return CreateUniqueDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductConfiguration.ProductKey, "EventServiceFiles"));
#pragma warning restore CA1416 // Проверка совместимости платформы
		}

		private static string GetDefaultWorkingFolderPath()
		{
			string defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (!Directory.Exists(defaultFolder))
				defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			if (!Directory.Exists(defaultFolder))
				throw new InvalidOperationException(Messages.MyDocumentsFolderNotFoundError);

			// The "WorkingFolder" setup value, if present, overrides the computed "DOCs" folder
			// under Personal or CommonApplicationData.
			defaultFolder = Path.Combine(defaultFolder, "DOCs");
			defaultFolder = ProductConfiguration.GetSetupDefaultValue("WorkingFolder", defaultFolder);

			return CreateUniqueDirectory(defaultFolder);
		}

		/// <summary>
		/// Any failure, including a result that is null or not an absolute path, gives null, and
		/// the caller then falls back to the default folder.
		/// </summary>
		private string GetWorkingFolderPathByFormula(FormulaMacro formula)
		{
			try
			{
				object result = formula.Calculate(new MacroContext(this));
				string path = result == null ? string.Empty : result.ToString();
				if (!Path.IsPathRooted(path))
					throw new InvalidOperationException(string.Format(Messages.BadWorkingFolderError, path));

				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return path;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Never reuses an existing folder. If "X" exists, it tries "X(2)", "X(3)" and so on, and
		/// creates the first free one. A rooted path is required, so a relative base fails before
		/// any directory is made.
		/// </summary>
		private static string CreateUniqueDirectory(string defaultFolder)
		{
			if (!Path.IsPathRooted(defaultFolder))
				throw new InvalidOperationException(string.Format(Messages.BadWorkingFolderError, defaultFolder));

			string folderPath = defaultFolder;
			int index = 2;
			while (Directory.Exists(folderPath))
			{
				folderPath = $"{defaultFolder}({index})";
				index++;
			}
			Directory.CreateDirectory(folderPath);
			return folderPath;
		}

		/// <summary>
		/// The descriptive file is written only once per working folder, and only if the folder
		/// exists. A write failure is logged and not rethrown, so it never blocks getting the
		/// folder.
		/// </summary>
		private void CreateClientViewFile()
		{
			// Проверка рабочей папки
			if (string.IsNullOrEmpty(ClientView.Source.WorkingFolder) || !Directory.Exists(ClientView.Source.WorkingFolder))
				return;

			// Файл с описанием рабочей папки
			string path = Path.Combine(ClientView.Source.WorkingFolder, "ClientView.txt");
			if (File.Exists(path))
				return;

			// Имя пользователя
			string userName = _connectionParameters.UserName;
			if (string.IsNullOrEmpty(_connectionParameters.UserName))
				userName = WindowsHelper.GetIdentityName();
			try
			{
				File.WriteAllLines(path, new[]
				{
					"Server:\t" + _connectionParameters.Server,
					"Host:\t" + ClientView.HostName,
					"User:\t" + userName
				});
			}
			catch (Exception ex)
			{
				LogWriterLight.Instance.WriteToLogFile(ex, "ClientViewFile");
			}
		}

		/// <summary>Устанавливает рабочую папку</summary>
		/// <param name="path">Путь к рабочей папке</param>
		public void SetWorkingFolder(string path)
		{
			// Web-server mode uses the fixed folders given to SetWebServerMode, which cannot be
			// changed per user.
			if (IsWebServer)
				throw new NotSupportedException(Messages.WebServerCanNotSetWorkingFolder);

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			// The folder is created locally before the path is saved in the user options on the
			// server.
			ClientView.Source.WorkingFolder = path;
			Server.UpdateCurrentUserOptions(ClientView.Source);
		}

		/// <summary>Устанавливает рабочую папку</summary>
		/// <param name="path">Путь к рабочей папке</param>
		public async Task SetWorkingFolderAsync(string path, CancellationToken token = default)
		{
			if (IsWebServer)
				throw new NotSupportedException(Messages.WebServerCanNotSetWorkingFolder);

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			ClientView.Source.WorkingFolder = path;
			await Server.UpdateCurrentUserOptionsAsync(ClientView.Source, token).DontCapture();
		}

		/// <summary>Возвращает признак наличия подключения к серверу</summary>
		public bool IsConnected => _serverConnection.IsConnected;

		/// <summary>Возвращает признак того, что сервер является демо-сервером</summary>
		public bool IsDemo
		{
			get
			{
				lock (_syncRoot)
					return _serverConnection.ConnectionResult != null && _serverConnection.ConnectionResult.Server == ServerType.Demo;
			}
		}

		[SuppressMessage("Design", "CA1056:URI-like properties should not be strings", Justification = "Оставляем строку, так как объект вернёт строку независимо от того, нужна она или нет.")]
		public string LdapUrl => _serverConnection.ConnectionResult.LdapUrl ?? string.Empty;

		internal string DomainUserId => _serverConnection.ConnectionResult?.DomainUserId ?? string.Empty;

		/// <summary>Возвращает признак того, что текущий пользователь является администратором</summary>
		public bool IsAdministrator => ClientView.Source.IsAdminstrator;

        /// <summary>
        /// Dropping the cached client view makes the next access reload it, which picks up the
        /// changed administrator rights.
        /// </summary>
        private void OnAdminAccessChanged() => _clientView = null;

        /// <summary>Возвращает признак того, что текущей пользователь является системным.</summary>
        public bool IsSystem { get; private set; }

		/// <summary>Версия сервера</summary>
		public Version Version
		{
			get
			{
				lock (_syncRoot)
				{
					if (_serverConnection.ConnectionResult == null)
						return new Version("18.0.3.0");

					return new Version(_serverConnection.ConnectionResult.ServerVersion);
				}
			}
		}

		/// <summary>Дата окончания периода оценивания</summary>
		public DateTime? EvaluationTime
		{
			get
			{
				lock (_syncRoot)
				{
					// Zero ticks means there is no evaluation period, so null is returned.
					if (_serverConnection.ConnectionResult == null || _serverConnection.ConnectionResult.EvaluationTicks == 0)
						return null;

					return new DateTime(_serverConnection.ConnectionResult.EvaluationTicks);
				}
			}
		}

		/// <summary>Версия доступного обновления</summary>
		public Version UpdateVersion
		{
			get
			{
				if (_serverConnection.ConnectionResult == null || string.IsNullOrEmpty(_serverConnection.ConnectionResult.UpdateVersion))
					return null;
				return new Version(_serverConnection.ConnectionResult.UpdateVersion);
			}
		}

		/// <summary>Является ли обновление обязательным</summary>
		public bool UpdateRequestRequired
		{
			get
			{
				return _serverConnection.ConnectionResult != null && _serverConnection.ConnectionResult.UpdateRequestRequired;
			}
		}

		/// <summary>Сервер событий для связи с внешним окружением</summary>
		public static IModelCallback Callback { get; set; }

		/// <summary>Адрес сервера</summary>
		public string ServerName
		{
			get
			{
				lock (_syncRoot)
					return _connectionParameters.Server;
			}
		}

		/// <summary>Имя экземпляра сервера</summary>
		public string InstanceName => _serverConnection?.ConnectionResult?.InstanceName;

		#endregion Свойства

		/// <summary>Метод для получения информации о <b>пользовательских</b> подключения к текущему серверу.</summary>
		/// <returns>Список <see cref="ConnectionInfo">информации о подключении</see></returns>
		public List<ConnectionInfo> GetActiveConnections()
		{
			var response = Server.GetConnectedUsers();
			if (response == null)
				return null;
			var result = new List<ConnectionInfo>(response.Count);
			foreach (var info in response)
			{
				if (info.ClientView == null)
					continue;
				result.Add(new ConnectionInfo(this, info.ClientView, info.Count, info.Licenses));
			}
			return result;
		}

		/// <summary>Метод для получения информации о <b>пользовательских</b> подключения к текущему серверу.</summary>
		/// <returns>Список <see cref="ConnectionInfo">информации о подключении</see></returns>
		public async Task<List<ConnectionInfo>> GetActiveConnectionsAsync(CancellationToken token = default)
		{
			var response = await Server.GetConnectedUsersAsync(token).DontCapture();
			if (response == null)
				return null;
			var result = new List<ConnectionInfo>(response.Count);
			foreach (var info in response)
			{
				if (info.ClientView == null)
					continue;
				result.Add(new ConnectionInfo(this, info.ClientView, info.Count, info.Licenses));
			}
			return result;
		}

		/// <summary>Метод для закрытия всех подключения к текущему серверу.</summary>
		/// <param name="connections">Список закрываемых подключений.</param>
		/// <exception cref="SelroLia.DOCs.Model.References.Users.UserNotAdministratorException">Генерируется, если текущий пользователь не является администратором.</exception>
		public void CloseUserConnection(IEnumerable<ConnectionInfo> connections)
		{
			var tokens = connections?.Select(x => x.Id).ToArray();
			if (!tokens.IsNullOrEmpty())
				Server.CloseUserConnection(tokens);
		}

		/// <summary>Метод для закрытия всех подключения к текущему серверу.</summary>
		/// <param name="connections">Список закрываемых подключений.</param>
		/// <exception cref="SelroLia.DOCs.Model.References.Users.UserNotAdministratorException">Генерируется, если текущий пользователь не является администратором.</exception>
		public async ValueTask CloseUserConnectionAsync(IEnumerable<ConnectionInfo> connections, CancellationToken token = default)
		{
			var tokens = connections?.Select(x => x.Id).ToArray();
			if (!tokens.IsNullOrEmpty())
				await Server.CloseUserConnectionAsync(tokens, token).DontCapture();
		}

		/// <summary>Возвращает список доступных лицензий</summary>
		public List<AvailableProductLicense> GetAvailableLicenses()
		{
			var response = Server.GetAvailableProductLicenses();
			var result = new List<AvailableProductLicense>(response.Count);
			foreach (var licenseData in response.Where(l => ModuleLicense.GetLicense(l.LicenseId) != null))
				result.Add(new AvailableProductLicense(licenseData));
			return result;
		}

		/// <summary>Возвращает список доступных лицензий</summary>
		public async Task<List<AvailableProductLicense>> GetAvailableLicensesAsync(CancellationToken token = default)
		{
			var response = await Server.GetAvailableProductLicensesAsync(token).DontCapture();
			var result = new List<AvailableProductLicense>(response.Count);
			foreach (var licenseData in response.Where(l => ModuleLicense.GetLicense(l.LicenseId) != null))
				result.Add(new AvailableProductLicense(licenseData));
			return result;
		}

		/// <summary>Возвращает информацию о лицензионном ключе</summary>
		public LicenseKeyInfo GetLicenseKeyInfo()
		{
			return new LicenseKeyInfo(Server.GetLicenseKeyInfo());
		}

		/// <summary>Возвращает информацию о лицензионном ключе</summary>
		public async Task<LicenseKeyInfo> GetLicenseKeyInfoAsync(CancellationToken token = default)
		{
			return new LicenseKeyInfo(await Server.GetLicenseKeyInfoAsync(token).DontCapture());
		}

		/// <summary>Возвращает список ClientConfiguration.</summary>
		/// <returns>ClientConfiguration</returns>
		public List<ClientConfiguration> GetClientConfigurations()
		{
			var response = Server.GetClientConfigurations();
			// The default configuration is always first in the list, ahead of the server's list.
			// The capacity of Count + 1 makes room for it.
			var result = new List<ClientConfiguration>(response.Count + 1) { DefaultConfiguration };
			foreach (var client in response)
				result.Add(new ClientConfiguration(this, client));
			return result;
		}

		/// <summary>Возвращает список ClientConfiguration.</summary>
		/// <returns>ClientConfiguration</returns>
		public async Task<List<ClientConfiguration>> GetClientConfigurationsAsync(CancellationToken token = default)
		{
			var response = await Server.GetClientConfigurationsAsync(token).DontCapture();
			var result = new List<ClientConfiguration>(response.Count + 1) { DefaultConfiguration };
			foreach (var client in response)
				result.Add(new ClientConfiguration(this, client));
			return result;
		}

		/// <summary>Возвращает список конфигураций для Web.</summary>
		/// <returns>WebConfiguration</returns>
		public List<WebConfiguration> GetWebConfigurations()
		{
			var response = Server.GetWebConfigurations();
			var result = new List<WebConfiguration>(response.Count + 1);
			foreach (var client in response)
				result.Add(new WebConfiguration(this, client));
			return result;
		}

		/// <summary>Возвращает список конфигураций для Web.</summary>
		/// <returns>WebConfiguration</returns>
		public async Task<List<WebConfiguration>> GetWebConfigurationsAsync(CancellationToken token = default)
		{
			var response = await Server.GetWebConfigurationsAsync(token).DontCapture();
			var result = new List<WebConfiguration>(response.Count + 1);
			foreach (var client in response)
				result.Add(new WebConfiguration(this, client));
			return result;
		}

		/// <summary>Возвращает список конфигураций.</summary>
		/// <returns>ClientConfiguration</returns>
		public List<BaseConfiguration> GetConfigurations()
		{
			var response1 = Server.GetClientConfigurations();
			var result = new List<BaseConfiguration>(response1.Count + 1) { DefaultConfiguration };
			foreach (var client in response1)
				result.Add(new ClientConfiguration(this, client));

			var response2 = Server.GetWebConfigurations();
			foreach (var client in response2)
				result.Add(new WebConfiguration(this, client));

			return result;
		}

		/// <summary>Возвращает список конфигураций.</summary>
		/// <returns>ClientConfiguration</returns>
		public async Task<List<BaseConfiguration>> GetConfigurationsAsync(CancellationToken token = default)
		{
			var response1 = await Server.GetClientConfigurationsAsync(token).ConfigureAwait(false);
			var result = new List<BaseConfiguration>(response1.Count + 1) { DefaultConfiguration };
			foreach (var client in response1)
				result.Add(new ClientConfiguration(this, client));

			// This call is synchronous inside the async method, so the web list is fetched on the
			// calling thread.
			var response2 = Server.GetWebConfigurations();
			foreach (var client in response2)
				result.Add(new WebConfiguration(this, client));

			return result;
		}

		/// <summary>Экспортирует применяемые конфигурации в поток данных</summary>
		/// <param name="stream">Поток данных с параметрами конфигураций</param>
		/// <param name="configurations">Применяемые конфигурации, если не задано все</param>
		/// <returns>true, если операция была выполнена успешно; false, если что-то пошло не так</returns>
		public bool ExportConfigurations(Stream stream, IEnumerable<BaseConfiguration> configurations = null)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			List<Guid> guids = null;
			if (configurations != null)
			{
				// Null items and items with an empty Guid are dropped. If none remain, nothing is
				// exported and false is returned. A null collection means all configurations, and
				// is passed to the server as a null list.
				guids = configurations.Where(c => c != null && c.Guid != Guid.Empty).Select(c => c.Guid).ToList();
				if (guids.Count == 0)
					return false;
			}

			using Stream xmlStream = Server.ExportClientConfigurations(guids);
			// The copy uses a 256 KB (262144-byte) buffer.
			StreamHelper.Copy(xmlStream, stream, 262144, true, true);
			return true;
		}

		/// <summary>Экспортирует применяемые конфигурации в поток данных</summary>
		/// <param name="stream">Поток данных с параметрами конфигураций</param>
		/// <param name="configurations">Применяемые конфигурации, если не задано все</param>
		/// <returns>true, если операция была выполнена успешно; false, если что-то пошло не так</returns>
		public async Task<bool> ExportConfigurationsAsync(Stream stream, IEnumerable<BaseConfiguration> configurations = null, CancellationToken token = default)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			List<Guid> guids = null;
			if (configurations != null)
			{
				guids = configurations.Where(c => c != null && c.Guid != Guid.Empty).Select(c => c.Guid).ToList();
				if (guids.Count == 0)
					return false;
			}

			using Stream xmlStream = await Server.ExportClientConfigurationsAsync(guids, token).DontCapture();
			StreamHelper.Copy(xmlStream, stream, 262144, true, true);
			return true;
		}

		/// <summary>Импортирует конфигурации с сервера из потока данных</summary>
		/// <param name="stream">Поток данных, содержащий параметры конфигураций</param>
		/// <returns>Список импортированных конфигураций, null, если что-то пошло не так</returns>
		public List<ClientConfiguration> ImportConfigurations(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			// An empty stream gives an empty list without a server call. Length must be supported,
			// so non-seekable streams throw here.
			if (stream.Length == 0)
				return [];
			return Server
				.ImportClientConfigurations(stream)
				.Select(source => new ClientConfiguration(this, source))
				.ToList();
		}

		/// <summary>Импортирует конфигурации с сервера из потока данных</summary>
		/// <param name="stream">Поток данных, содержащий параметры конфигураций</param>
		/// <returns>Список импортированных конфигураций, null, если что-то пошло не так</returns>
		public async Task<List<ClientConfiguration>> ImportConfigurationsAsync(Stream stream, CancellationToken token = default)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			if (stream.Length == 0)
				return [];
			return (await Server.ImportClientConfigurationsAsync(stream, token).DontCapture()).Select(source => new ClientConfiguration(this, source)).ToList();
		}

		/// <summary>Текущая конфигурация</summary>
		public BaseConfiguration CurrentConfiguration
		{
			get
			{
				return _currentConfiguration;
			}
			// The licence function set is rebuilt from the new configuration. A null value throws
			// NullReferenceException, and then _currentConfiguration is already replaced while
			// _functions stays unchanged.
			internal set
			{
				_currentConfiguration = value;
				HashSet<LicenseFunction> functions = new HashSet<LicenseFunction>();
				foreach (LicenseFunction item in _currentConfiguration.GetAvailableLicenses().SelectMany(l => l.Functions))
				{
					functions.Add(item);
				}
				_functions = functions;
			}
		}

		/// <summary>Конфигурация по умолчанию</summary>
		public ClientConfiguration DefaultConfiguration => _defaultConfiguration ?? (_defaultConfiguration = ClientConfiguration.CreateDefault(this));

		/// <summary>Выполняет поиск наличия лицензии среди имеющихся лицензий системы.</summary>
		/// <param name="function">Тип <see cref="LicenseFunction">функции</see></param>
		/// <returns><see langword="true"/> - если лицензия найдена, в противном случае - <see langword="false"/>.</returns>
		public bool HasLicense(LicenseFunction function)
		{
			// LicenseFunction.None counts as always licensed. _functions is null until a
			// configuration is set, so HasLicense for any other function throws before that.
			return function == LicenseFunction.None || _functions.Contains(function);
		}

		#region Внутренние свойства

		/// <summary>
		/// Every access to the server goes through here. A null client means the connection was
		/// closed and is never reopened implicitly. A client whose channel is down is reconnected
		/// synchronously on the caller's thread before use.
		/// </summary>
		internal AppClient Server
		{
			get
			{
				var server = _serverConnection.Server;
				if (server == null)
					throw new InvalidOperationException(Messages.ConnectionLost);

				if (!server.Channel.IsConnected)
					RestoreConnection();

				// Signals activity to the keep-alive loop. While requests flow, this postpones the
				// idle probe.
				_requestEvent.Set();
				return server;
			}
		}

		internal AppMailClient MailServer
		{
			get
			{
				if (!_mailServerConnection.IsConnected)
					_mailServerConnection.Connect();

				return _mailServerConnection.Server;
			}
		}

		internal AppMailFileClient MailFileServer
		{
			get
			{
				if (!_mailFileServerConnection.IsConnected)
					_mailFileServerConnection.Connect();

				return _mailFileServerConnection.Server;
			}
		}

		internal AppMailRemindersClient MailRemindersServer
		{
			get
			{
				if (!_mailRemindersServerConnection.IsConnected)
					_mailRemindersServerConnection.Connect();

				return _mailRemindersServerConnection.Server;
			}
		}

		internal Guid SessionId
		{
			get
			{
				// Guid.Empty while disconnected, so callers cannot reuse the id of a lost session.
				if (!IsConnected)
					return Guid.Empty;
				return _serverConnection.ConnectionResult.SessionId;
			}
		}

		#endregion Внутренние свойства

		#region Полнотекстовый поиск

		/// <summary>Доступен ли полнотекстовый поиск.</summary>
		public bool FullTextSearchEnabled
		{
			get
			{
				lock (_syncRoot)
				{
					return _serverConnection.ConnectionResult?.FullTextSearchEnabled ?? false;
				}
			}
		}

		#endregion Полнотекстовый поиск

		#region Логика поддержания соединения с сервером

		/// <summary>
		/// The reconnect runs under _syncRoot, and the state is checked again so that two threads
		/// that both saw a dead channel reconnect only once. The steps after the lock (dropping the
		/// mail channels, resubscribing, raising the event, sending certificates) run on every
		/// thread that gets past the check.
		/// </summary>
		private void RestoreConnection()
		{
			lock (_syncRoot)
			{
				if (_serverConnection.IsConnected)
					return;
				ConnectInternal();
			}

			// The mail channels are only disconnected here. The MailServer and related properties
			// connect them again on first use, against the new session.
			_mailServerConnection.Disconnect();
			_mailFileServerConnection.Disconnect();

			_eventWatcher?.Resubscribe();

			ConnectionRestored?.Invoke(null, EventArgs.Empty);
			// The new session starts with no certificates, so the opened session certificates are
			// sent again after every reconnect. ConnectInternal may already have sent them once.
			SendCertificates();
		}

		/// <summary>Очистка сертификатов</summary>
		public void CloseCertificate(Guid certificateGuid)
		{
			if (certificateGuid.Equals(Guid.Empty))
			{
				throw new AccessDeniedException(Messages.CertificateGuidNotSet, error: FaultType.OperationNotAvailable);
			}

			if (Certificates == null)
			{
				Certificates = new CertificateSessionItemsCollection();
			}

			Certificates.Remove(certificateGuid);
			// The removal is applied locally first and then sent to the server. If the server call
			// fails, the local collection and the session disagree.
			_serverConnection.Server.CloseCertificate(certificateGuid);
		}

		public async Task CloseCertificateAsync(Guid certificateGuid, CancellationToken token = default)
		{
			if (certificateGuid.Equals(Guid.Empty))
			{
				throw new AccessDeniedException(Messages.CertificateGuidNotSet, error: FaultType.OperationNotAvailable);
			}

			Certificates ??= new CertificateSessionItemsCollection();

			Certificates.Remove(certificateGuid);
			await _serverConnection.Server.CloseCertificateAsync(certificateGuid, token).DontCapture();
		}

		#endregion Логика поддержания соединения с сервером

		#region Использование сертификата сессии

		/// <summary>Используется ли сертификат сессии.</summary>
		public bool SupportCertificates
		{
			// The server answer is cached for the lifetime of the connection, and only the first
			// read costs a call.
			get
			{
				bool result = _supportCertificates ?? false;
				if (_supportCertificates == null)
				{
					result = Server.SupportCertificates() ;
					_supportCertificates = result;
				}

				return result;
			}
		}

		public async Task<bool> GetSupportCertificatesAsync(CancellationToken token = default)
		{
			if (_supportCertificates is { } result)
			{
				return result;
			}

			// Unlike the property, the async path does not store the answer, so every call before
			// the first sync read asks the server again.
			return await Server.SupportCertificatesAsync(token).DontCapture();
		}

		/// <summary>Коллекция с информацией о текущих сертификатах сессии.</summary>
		public IList<Tuple<Guid, string>> GetCertificatesInfo()
		{
			if (Certificates == null)
				Certificates = new CertificateSessionItemsCollection();

			var result = new List<Tuple<Guid, string>>(Certificates.Count);
			foreach (var item in Certificates)
				result.Add(Tuple.Create(item.Key, item.Value.Name));
			return result;
		}

		/// <summary>Очистка ключей открытых сертификатов</summary>
		public void CloseCertificate(DOCs.Model.References.Certificate.Certificate certificate)
		{
			if (certificate == null)
				throw new AccessDeniedException(Messages.CertificateNotSet, error: FaultType.OperationNotAvailable);

			CloseCertificate(certificate.Guid);
		}

		/// <summary>Очистка ключей открытых сертификатов</summary>
		public async Task CloseCertificateAsync(DOCs.Model.References.Certificate.Certificate certificate, CancellationToken token = default)
		{
			if (certificate == null)
			{
				throw new AccessDeniedException(Messages.CertificateNotSet, error: FaultType.OperationNotAvailable);
			}

			await CloseCertificateAsync(certificate.Guid, token).DontCapture();
		}

		/// <summary>Очистка ключей открытых сертификатов</summary>
		public void CloseCertificates()
		{
			if (Certificates == null)
				Certificates = new CertificateSessionItemsCollection();
			Certificates.Clear();
			_serverConnection.Server.ApplyCertificates(Certificates);
		}

		/// <summary>Очистка ключей открытых сертификатов</summary>
		public async Task CloseCertificatesAsync(CancellationToken token = default)
		{
			Certificates ??= new CertificateSessionItemsCollection();
			Certificates.Clear();
			await _serverConnection.Server.ApplyCertificatesAsync(Certificates, token).DontCapture();
		}

		/// <summary>Метод для отправки на сервер информации о сертификатах.</summary>
		public void SendCertificates()
		{
			if (Certificates == null)
				Certificates = new CertificateSessionItemsCollection();
			_serverConnection.Server.ApplyCertificates(Certificates);
		}

		/// <summary>Метод для отправки на сервер информации о сертификатах.</summary>
		public async Task SendCertificatesAsync(CancellationToken token = default)
		{
			if (Certificates == null)
				Certificates = new CertificateSessionItemsCollection();
			await _serverConnection.Server.ApplyCertificatesAsync(Certificates, token).DontCapture();
		}

		#endregion Использование сертификата сессии

		#region FilePreview

		/// <summary>Просмоторщики исполнимых файлов</summary>
		public FilePreviewers FilePreviewers => _filePreviewers ?? (_filePreviewers = new FilePreviewers(this));

		/// <summary>Просмоторщики исполнимых файлов</summary>
		public ViewerService ViewerService => _viewerService ?? (_viewerService = new ViewerService());

		#endregion FilePreview

		#region Macros

		/// <summary>Менеджер доступа к функциям макросов</summary>
		public CommonToolsManager ToolsManager => _toolsManager ?? (_toolsManager = new CommonToolsManager(this));

		#endregion Macros

		#region Работа с внутренними данными

		// Подключение к серверу
		private ConnectionResult ConnectInternal()
		{
			// After connecting, the configuration settings are loaded and any opened certificates
			// are sent again, so a reconnect restores them. Certificates are sent only if the
			// collection is not empty.
			_serverConnection.Connect();
			InitializeConfigurationSettings();
			if (!Certificates.IsNullOrEmpty())
				SendCertificates();
			return _serverConnection.ConnectionResult;
		}

		private async Task<ConnectionResult> ConnectInternalAsync(CancellationToken token)
		{
			await _serverConnection.ConnectAsync(token).DontCapture();
			
			// The client view is loaded once here so that later steps reuse the cached copy and do
			// not call the server again.
			await GetClientViewAsync(token).DontCapture(); // выполняем тоже здесь, что бы не стучалось в клиент зря несколько раз.
		
			await InitializeConfigurationSettingsAsync(token).DontCapture();
			if (!Certificates.IsNullOrEmpty())
				await SendCertificatesAsync(token).DontCapture();
			return _serverConnection.ConnectionResult;
		}

		private AuthToken GenerateAuthTokenInternal(string clientId)
		{
			return _serverConnection.GenerateAuthToken(clientId);
		}

		private Task<AuthToken> GenerateAuthTokenInternalAsync(string clientId, CancellationToken token)
		{
			return _serverConnection.GenerateAuthTokenAsync(clientId, token);
		}

		private AuthToken RefreshAuthTokenInternal(string refreshToken, string clientId)
		{
			return _serverConnection.RefreshAuthToken(refreshToken, clientId);
		}

		private Task<AuthToken> RefreshAuthTokenInternalAsync(string refreshToken, string clientId, CancellationToken token)
		{
			return _serverConnection.RefreshAuthTokenAsync(refreshToken, clientId, token);
		}

		/// <summary>
		/// Keep-alive loop, run on a thread-pool thread for each connection that reports
		/// SessionKeepAlive. Each call to Server sets _requestEvent, so while traffic flows the
		/// wait ends early and an already connected session skips the probe. The check runs only
		/// after a full quiet period, or after a signal that found the session disconnected. The
		/// loop ends only when _normalShutdown is set or a ConcurrencyException is raised while
		/// restoring.
		/// </summary>
		private void ConnectionCheckThread(object state)
		{
			while (true)
			{
				// The wait is randomised between 100000 and 140000 ms (100 to 140 s), so many
				// clients opened together do not probe the server at the same moment. Random is
				// not thread-safe, and only this loop uses _timeoutRandomization.
				int randomTimeout = _timeoutRandomization.Next(_connectionCheckTimeoutLowerBound, _connectionCheckTimeoutUpperBound);
				// True means a request or Stop signalled the event. False means the timeout ran
				// out with no traffic, and the code below then probes the channel.
				if (_requestEvent.WaitOne(randomTimeout, false))
				{
					if (_normalShutdown)
						break;

					// A signal from a normal request on a live session needs no probe, so the loop
					// starts a new wait.
					if (_serverConnection.IsConnected)
						continue;
				}
				else if (_normalShutdown)
				{
					break;
				}

				try
				{
					// The shutdown flag and the state are checked again under _syncRoot, because
					// Close and RestoreConnection take the same lock and may have changed both
					// since the wait ended.
					lock (_syncRoot)
					{
						if (_normalShutdown)
							break;

						if (_serverConnection.IsConnected)
						{
							try
							{
								// Делаем тестовый вызов
								if (_serverConnection.Server.Channel.IsAlive())
									continue;
							}
							catch
							{
							}
						}
					}

					try
					{
						var eventHandler = ConnectionLost;
						if (eventHandler != null)
						{
							var eventArgs = new ConnectionLostEventArgs();
							eventHandler(null, eventArgs);
							// A handler can refuse the restore by setting Restore to false. The
							// loop then waits again and raises the event again after the next
							// period.
							if (eventArgs.Restore == false)
								continue;
						}
						RestoreConnection();
					}
					catch (ConcurrencyException)
					{
						// Произошло отключение сессии
						break;
					}
					catch
					{
					}
				}
				finally
				{
					// This releases any OnRestore caller waiting on the result of this pass,
					// whether it succeeded or failed. SafeSet is used because _restoreEvent may
					// already be disposed by DisposeCore.
					_restoreEvent.SafeSet();
				}
			}
		}

		/// <summary>
		/// Wakes the keep-alive loop at once and waits for one pass to finish. The wait is the
		/// login timeout capped at one minute: with a 3-minute login timeout the caller blocks at
		/// most 60 s. If no keep-alive loop runs, for example when SessionKeepAlive was false,
		/// nothing sets _restoreEvent and the caller waits the whole timeout.
		/// </summary>
		internal void OnRestore()
		{
			_requestEvent.Set();
			TimeSpan timeout = ConnectionTimeouts.Login;
			if (timeout.TotalMinutes > 1)
				timeout = TimeSpan.FromMinutes(1);
			_restoreEvent.WaitOne(timeout, false);
		}

		#endregion Работа с внутренними данными

		#region Реализация внутренних библиотек

		/// <summary>Менеджер почты SelroLia</summary>
		public MailService Mail => _mail ?? (_mail = new MailService(this));

		/// <summary>Менеджер серверных работ</summary>
		public ServerTaskManager ServerTaskManager { get; }

		/// <summary>Количество переданных байт, без учета сжатия</summary>
		public long BytesSent
		{
			get => Interlocked.Read(ref _bytesSent);
			internal set => Interlocked.Exchange(ref _bytesSent, value);
		}

		/// <summary>Количество принятых байт, без учета сжатия</summary>
		public long BytesReceived
		{
			get => Interlocked.Read(ref _bytesReceived);
			internal set => Interlocked.Exchange(ref _bytesReceived, value);
		}

		/// <summary>Количество распакованных переданных байт</summary>
		public long UnzippedBytesSent
		{
			get => Interlocked.Read(ref _unzippedBytesSent);
			internal set => Interlocked.Exchange(ref _unzippedBytesSent, value);
		}

		/// <summary>Количество распакованных принятых байт</summary>
		public long UnzippedBytesReceived
		{
			get => Interlocked.Read(ref _unzippedBytesReceived);
			internal set => Interlocked.Exchange(ref _unzippedBytesReceived, value);
		}

		/// <summary>Процент передачи</summary>
		public double SentPercentsZipped
		{
			get
			{
				// Zero or no uncompressed traffic gives 0 instead of dividing by zero. Example:
				// 300 bytes sent for 1000 uncompressed gives 30.
				if (UnzippedBytesSent <= 0)
					return 0;
				return (double)BytesSent / ((double)UnzippedBytesSent / 100.0);
			}
		}

		/// <summary>Процент приема</summary>
		public double ReceivedPercentsZipped
		{
			get
			{
				if (UnzippedBytesReceived <= 0)
					return 0;
				return (double)BytesReceived / ((double)UnzippedBytesReceived / 100.0);
			}
		}

		/// <summary>Каталог ссылок данного подключения</summary>
		public ReferenceCatalog ReferenceCatalog
		{
			get
			{
				// Double-checked lazy load. The field is volatile, so a reader outside the lock
				// sees either null or a fully loaded catalog.
				if (_referenceCatalog == null)
				{
					lock (_syncRoot)
					{
						_referenceCatalog ??= new ReferenceCatalog(this).Apply(f => f.Load());
					}
				}
				return _referenceCatalog;
			}
		}

		/// <summary>Каталог ссылок данного подключения</summary>
		public async ValueTask<ReferenceCatalog> GetReferenceCatalogAsync(CancellationToken token = default)
		{
			if (_referenceCatalog == null)
			{
				var referenceCatalog = await new ReferenceCatalog(this).ApplyAsync(r => r.LoadAsync(token)).DontCapture();
				// Loaded without the lock, so two callers may both load a catalog. The first
				// assigned one wins and the other is discarded.
				_referenceCatalog ??= referenceCatalog;
			}
			return _referenceCatalog;
		}

		/// <summary>Был-ли уже получен каталог ссылок от сервера для данного подключения</summary>
		public bool IsReferenceCatalogLoaded => _referenceCatalog != null;

		/// <summary>Новый экземпляр справочника с указанным номером.</summary>
		public Reference CreateReference(int referenceId)
		{
			var info = ReferenceCatalog.Find(referenceId)
				?? throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, referenceId));

			return info.CreateReference();
		}

		/// <summary>Новый экземпляр специального справочника указанного типа.</summary>
		public TReference CreateReference<TReference>() where TReference : Reference
		{
			var referenceGuid = ReferenceManager.GetReferenceGuid<TReference>();
			var info = ReferenceCatalog.Find(referenceGuid)
				?? throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, referenceGuid));

			return (TReference)info.CreateReference();
		}

		public async ValueTask<TReference> CreateReferenceAsync<TReference>(CancellationToken token = default) where TReference : Reference
		{
			var referenceGuid = ReferenceManager.GetReferenceGuid<TReference>();
			var catalog = await GetReferenceCatalogAsync(token).DontCapture();
			var info = catalog.Find(referenceGuid)
				?? throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, referenceGuid));

			return (TReference)await info.CreateReferenceAsync(token).DontCapture();
		}

		/// <summary>
		/// The reference with the given number from the storage when one is given (created there
		/// for a load), otherwise a new instance.
		/// </summary>
		internal Reference GetReference(int referenceId, ReferencesStorage storage, bool forLoad)
		{
			return storage != null ? storage.Get(referenceId, forLoad) : CreateReference(referenceId);
		}

		/// <summary>Ссылки SelroLia DOCs</summary>
		public SystemReferences References { get; }

		/// <summary>Наблюдатель за объектами сервера</summary>
		public EventWatcher EventWatcher => _eventWatcher ?? (_eventWatcher = new EventWatcher(this));

		/// <summary>Сохранять ли кэш при отключении</summary>
		public bool SaveSettingsOnClose { get; set; }

		#endregion Реализация внутренних библиотек

		#region Настройки соединения

		// Класс для работы с сервером.
		internal ServerConnectionData Data { get; }

		#endregion Настройки соединения

		#region Реализация вспомагательных методов

		/// <summary>Предоставляет доступ к списку 'Этапы стандартных работ'</summary>
		public List<Stage> Stages
		{
			get { return Data.Stages; }
		}

		/// <summary>Предоставляет доступ к списку ‘Стандартный маршрут работ для этапов документов’</summary>
		/// <remarks>Список загружается один раз при первом обращении к нему.</remarks>
		public List<Scheme> Schemes
		{
			get { return Data.Schemes; }
		}

		/// <summary>Предоставляет доступ к списку ‘Тип подписи исполнителя’</summary>
		public List<SignatureType> SignatureTypes
		{
			get { return Data.SignatureTypes; }
		}

		/// <summary>Предоставляет доступ к списку ‘Группа доступа’</summary>
		public List<AccessGroup> AccessGroups
		{
			get { return Data.AccessGroups; }
		}

		#endregion Реализация вспомагательных методов

		#region Обработка событий

		/// <summary>Произошёл разрыв связи с сервером.</summary>
		public event EventHandler<ConnectionLostEventArgs> ConnectionLost;

		/// <summary>Соединение с сервером было возобновлено.</summary>
		public event EventHandler ConnectionRestored;

		#endregion Обработка событий

		#region Логирование

		/// <summary>Менеджер для работы с событиями.</summary>
		public LogManager Logging => _logging ?? (_logging = new LogManager(this));

		/// <summary>Менеджер настроек.</summary>
		public SettingsManager SettingsManager => _settingsManager ?? (_settingsManager = new SettingsManager(this));

		/// <summary>Предоставляет доступ к списку представлений пользователей.</summary>
		public List<ClientView> ClientViews => Data.ClientViews;

		/// <summary>Менеджер лицензий.</summary>
		public LicenseManager Licenses => _licenses ?? (_licenses = new LicenseManager(this));

		#endregion Логирование

		#region Свойства и методы асинхронных операции

		/// <summary>Task загрузки Stages.</summary>
		public ValueTask<List<Stage>> GetStagesAsync(CancellationToken token = default)
		{
			return Data.GetStagesAsync(token);
		}

		/// <summary>Task загрузки SignatureTypes.</summary>
		public ValueTask<List<SignatureType>> GetSignatureTypesAsync(CancellationToken token = default)
		{
			return Data.GetSignatureTypesAsync(token);
		}

		/// <summary>Task загрузки AccessGroups.</summary>
		public ValueTask<List<AccessGroup>> GetAccessGroupsAsync(CancellationToken token = default)
		{
			return Data.GetAccessGroupsAsync(token);
		}

		/// <summary>Send request for reload Stages.</summary>
		public void RefreshStages()
		{
			Data.ClearCachedStage(0, false);
		}

		/// <summary>Send request for reload Schemes.</summary>
		public void RefreshSchemes()
		{
			Data.ClearCachedScheme(0, false);
		}

		/// <summary>Send request for reload SignatureTypes.</summary>
		public void RefreshSignatureTypes()
		{
			Data.ClearCachedSignatureType(0, false);
		}

		/// <summary>Send request for reload AccessGroups.</summary>
		public void RefreshAccessGroups()
		{
			Data.ClearCachedAccessGroup(0, false);
		}

		/// <summary>Send request for reload ClientViews.</summary>
		public void RefreshClientViews()
		{
			Data.ClearClientViews();
		}

		#endregion Свойства и методы асинхронных операции

		public ReferencesStorageCollection ReferencesStorageCollection { get; }

		/// <summary>Кэш, в котором сохраняется состояние настроек приложений</summary>
		internal UserSettingsCache SettingsCache => _settingsCache ?? (_settingsCache = new UserSettingsCache());

		/// <summary>Пуст ли список открытых сертификатов</summary>
		public bool IsCertificateItemsEmpty => Certificates == null || Certificates.Count == 0;

		/// <summary>Открытый сертификат или null, если такого сертификата нет.</summary>
		public CertificateSessionItem GetOpenedCertificate(Guid certificateGuid)
		{
			return Certificates?.GetCertificate(certificateGuid);
		}

		/// <summary>Проверка открыт ли сертификат.</summary>
		public bool IsCertificateOpened(Guid certificateGuid, bool checkExpiration)
		{
			return Certificates?.IsCertificateOpened(certificateGuid, checkExpiration) ?? false;
		}

		/// <summary>Название ключа.</summary>
		public string GetCertificateKeyName(Guid certificateGuid)
		{
			CertificateSessionItem info = GetOpenedCertificate(certificateGuid);
			if (info != null)
				return Encryptor.GetKeyName(info.CertificateGuid);
			return string.Empty;
		}

		/// <summary>Очищает список открытых сертифкатов.</summary>
		public void ClearCertificateItems()
		{
			// The collection is set to null and SendCertificates replaces it with an empty one, so
			// the server receives an empty set.
			Certificates = null;
			SendCertificates();
		}

		/// <summary>Добавляет новый открытый сертификат.</summary>
		public void AddCertificateItem(CertificateSessionItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			if (item.CertificateGuid.Equals(Guid.Empty))
				throw new ArgumentException(Messages.OpenCertificateNotSet, nameof(item));

			if (Certificates == null)
				Certificates = new CertificateSessionItemsCollection();
			// Adding a certificate whose Guid is already present replaces the previous item. The
			// whole set is then sent to the server again.
			Certificates[item.CertificateGuid] = item;

			SendCertificates();
		}

		/// <summary>
		/// Создает token авторизации для доступа к загружаемому файлу
		/// </summary>
		internal SelroLia.DOCs.AuthenticationService.Contract.FileAuthTokenData RequestAuthenticationToken(
			SelroLia.DOCs.AuthenticationService.Contract.AuthInfo authInfo, byte[] content)
		{
			return Server.CreateToken(authInfo, content);
		}

		/// <summary>
		/// Асинхронно создает token авторизации для доступа к загружаемому файлу
		/// </summary>
		internal ValueTask<SelroLia.DOCs.AuthenticationService.Contract.FileAuthTokenData> RequestAuthenticationTokenAsync(
			SelroLia.DOCs.AuthenticationService.Contract.AuthInfo authInfo, byte[] content, CancellationToken token)
		{
			return Server.CreateTokenAsync(authInfo, content, token);
		}

		/// <summary>Менеджер расширенных свойств</summary>
		public ExtendedParametersManager ExtendedParameters { get; }

		/// <summary>
		/// Заданные пользователем настройки конфигуратора, как правило загружается из справочника "Параметры конфигуратора" если он установлен.
		/// </summary>
		public ConfigurationSettings ConfigurationSettings
		{
			get => _configurationSettings;
			set
			{
				_configurationSettings = value;
				ConfigurationSettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler ConfigurationSettingsChanged;

		#region InstanceName

		public override string ToString()
		{
			return $"{InstanceName} {ClientView}";
		}

		#endregion InstanceName

		/// <summary>
		/// При включенном режиме логирования запросов к серверу (ILogger) позволяет установить внешний экземпляр логгера, для расширения области применения требуемой для ведения этих логов подсистемы Microsoft Logging
		/// </summary>
		/// <param name="logger">Внешний экземпляр подсистемы логирования</param>
		public static void SetRequestLogger(ILogger logger)
		{
			ClientCallHandlerProvider.Instance.SetRequestLogger(logger);
		}

		/// <summary>
		/// Settings are loaded only when the PDM reference is installed. The stored settings take
		/// priority, then the current configurator, then the default configurator. Failures are
		/// logged and never fail the connect.
		/// </summary>
		private void InitializeConfigurationSettings()
		{
			try
			{
				if (!ReferenceCatalog.IsPDMInstalled)
				{
					return;
				}

				var container = new ConfigurationSettingsContainer(this);
				_configurationSettings = container.ConfigurationSettings;

				if (_configurationSettings != null)
				{
					return;
				}

				var reference = References.Configurators;
				var configurator = reference.Find(CurrentConfiguration.ConfiguratorGuid) ?? reference.DefaultConfigurator;

				_configurationSettings = configurator.GetDefaultConfigurationSettings();
			}
			catch (Exception ex)
			{
				LogWriterLight.Instance.WriteToLogFile(ex, nameof(ConfigurationSettings));
			}
		}

		private async Task InitializeConfigurationSettingsAsync(CancellationToken token)
		{
			try
			{
				if (!(await GetReferenceCatalogAsync(token).DontCapture()).IsPDMInstalled)
				{
					return;
				}

				var container = new ConfigurationSettingsContainer(this);
				_configurationSettings = await container.GetConfigurationSettingsAsync(token).DontCapture();

				if (_configurationSettings != null)
				{
					return;
				}

				var reference = References.Configurators;
				var configurator = await reference.FindAsync(CurrentConfiguration.ConfiguratorGuid, token).DontCapture() ?? await reference.GetDefaultConfiguratorAsync(token).DontCapture();

				_configurationSettings = await configurator.GetDefaultConfigurationSettingsAsync(token).DontCapture();
			}
			catch (Exception ex)
			{
				// Cancellation of the caller's token propagates. Every other error only gets
				// logged.
				if (token.IsCancellationRequested)
				{
					throw;
				}

				LogWriterLight.Instance.WriteToLogFile(ex, nameof(ConfigurationSettings));
			}
		}

		/// <summary>
		/// Nothing is saved when no settings were loaded.
		/// </summary>
		private void SaveConfigurationSettings()
		{
			if (_configurationSettings == null)
			{
				return;
			}

			var container = new ConfigurationSettingsContainer(this) { ConfigurationSettings = _configurationSettings };
			container.Save();
		}

		private async ValueTask SaveConfigurationSettingsAsync(CancellationToken cancellationToken)
		{
			if (_configurationSettings == null)
			{
				return;
			}

			var container = new ConfigurationSettingsContainer(this) { ConfigurationSettings = _configurationSettings };
			await container.SaveAsync(cancellationToken).DontCapture();
		}
	}
}



#pragma warning restore CS0618
