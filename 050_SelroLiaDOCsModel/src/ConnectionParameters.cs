using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Параметры подключения к серверу.
	/// </summary>
	public class ConnectionParameters
	{
		private string _server;
		private string _serverAddress;
		private string _serverInstance;
		private string _serverNameWithInstance;
		private static string _sid;

		internal ConnectionParameters()
		{
		}

		/// <summary>
		/// Получает или задает пользователя, под именем которого будет происходить подключение к серверу.
		/// </summary>
		public String UserName { get; internal set; }

		/// <summary>
		/// Получает или задает пароль пользователя, под именем которого будет происходить подключение к серверу.
		/// </summary>
		public MD5HashString Password { get; internal set; }

		/// <summary>
		/// Получает или задает признак подключения с использованием аутентификации Windows.
		/// </summary>
		public Boolean WindowsAuthentication { get; internal set; }

		/// <summary>
		/// Получает или задает сервер, к которому надо подключиться.
		/// </summary>
		public String Server
		{
			get
			{
				return _server;
			}
			internal set
			{
				_server = value;
				// Clearing the cached address makes the next GetServerAddress run discovery again.
				// The cached instance and name fields are not cleared.
				_serverAddress = null;
			}
		}

		public String AccessToken { get; internal set; } = String.Empty;

		public String OidcToken { get; internal set; } = String.Empty;

		public Boolean UseSessionLog { get; set; } = true;

		/// <summary>
		/// Прокси-сервер, через который будут производиться подключения к DOCs.
		/// </summary>
		public IWebProxy Proxy { get; internal set; }

		/// <summary>
		/// Получает конфигурацию, под которой будет запущен сервер.
		/// </summary>
		/// <value>
		/// Значение свойства игнорируется, если к базовому серверу.
		/// Значение свойства игнорируется, если <see cref="GetServerAddress"/> возвращает сетевой адрес сервиса.
		/// Если значение свойства равно <tt>null</tt> и адрес сервиса задан явно, то будет использована конфигурация сервиса по-умолчанию.
		/// Если значение свойства равно <tt>null</tt> и сервер обнаружен, будет выведен диалог выбора конфигурации сервиса.
		/// </value>
		public Guid? ConfigurationGuid { get; internal set; }

		/// <summary>
		/// Получает метод установки соединений между клиентом и сервером.
		/// </summary>
		public CommunicationMode Communication { get; internal set; }

		/// <summary>
		/// Получает алгоритм сжатия данных между клиентом и сервером.
		/// </summary>
		public CompressionAlgorithm Compression { get; internal set; }

		/// <summary>
		/// Получает алгоритм сериализации данных между клиентом и сервером.
		/// </summary>
		public DataSerializerAlgorithm DataSerializer { get; internal set; }

		/// <summary>
		/// Получает версию сервера обнаруженного при подключении клиента.
		/// </summary>
		public Int32 ServerVersion { get; private set; }

		public String Version { get; private set; }

		/// <summary>
		/// Возвращает адрес сервиса, который предоставила служба поиска сервиса.
		/// </summary>
		public String GetServerAddress()
		{
			if (_serverAddress == null && _server != null)
			{
				// With a proxy, discovery is skipped and the server string itself is used as the
				// address.
				if (Proxy != null)
				{
					_serverAddress = _server;
				}
				else
				{
					ServiceSpecification service = ServerDiscovery.Find(_server, false);
					_serverAddress = service.Address;
					// Discovery replaces the stored server string, so Server can differ from the
					// value that was set.
					_server = service.UserConnectionString;

					// ServerVersion and Version are filled only by UDP discovery and otherwise
					// keep their previous values (0 and null initially).
					if (service.UdpDiscovery)
					{
						ServerVersion = ServerDiscovery.GetServerVersion(service);
						Version = service.Version ?? String.Empty;

						// A name already found by FindServerInstance takes precedence over this
						// one.
						if (_serverNameWithInstance == null)
						{
							_serverNameWithInstance = service.ServerNameWithInstance;
						}
					}
				}
			}

			// Falls back to the server string when discovery left no address. Returns null when
			// Server was never set.
			return _serverAddress ?? _server;
		}

		/// <summary>
		/// Возвращает имя экземпляра сервера DOCs, обнаруженного при подключении.
		/// Может вызвать блокировку вызывающего потока на время прослушивания порта UDP-вещания.
		/// </summary>
		/// <remarks>
		/// Если метод предполагается вызывать многократно, например, для опроса списка серверов,
		/// следует использовать асинхронный механизм, чтобы не блокировать текущий поток.
		/// </remarks>
		public String GetServerInstance()
		{
			if (_serverInstance == null)
			{
				FindServerInstance();
			}

			return _serverInstance;
		}

		/// <summary>
		/// Возвращает полное имя(сетевое имя) сервера DOCs по результатам его обнаружения.
		/// Может вызвать блокировку вызывающего потока на время прослушивания порта UDP-вещания.
		/// Состоит из NetBIOS/DNS имени сервера и имени экземпляра. В случае экземпляра по умолчанию, имя экземпляра не выводится(опускается),
		/// за исключением случаев, когда агент обнаружения выдал явное его указание(для серверов версии 3.1 MR7.2 и выше обязательно указывается имя экземпляра).
		/// </summary>
		/// <remarks>
		/// Если метод предполагается вызывать многократно, например, для опроса списка серверов - следует использовать
		/// асинхронный механизм, чтобы не блокировать текущий поток.
		/// </remarks>
		/// <returns>Полное имя(сетевое имя) сервера DOCs.</returns>
		/// <example>
		/// server.example.com\test
		/// server.example.com
		/// </example>
		public String GetServerNameWithInstance()
		{
			if (_serverNameWithInstance == null)
			{
				FindServerInstance();
			}

			return _serverNameWithInstance;
		}

		private void FindServerInstance()
		{
			ServiceSpecification service = ServerDiscovery.Find(_server, true);
			// A missing instance name becomes an empty string so the null check in
			// GetServerInstance does not repeat discovery.
			_serverInstance = service.InstanceName ?? String.Empty;
			_serverNameWithInstance = service.ServerNameWithInstance;
		}

		internal Data.ConnectionParameters ToServerParameters(ServerConnection connection)
		{
			Data.ConnectionParameters connectionParameters = new Data.ConnectionParameters
			{
				WindowsAuthentication = WindowsAuthentication,
				Login = UserName,
				Password = (String)Password,
				Host = Environment.MachineName,
				Sid = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? GetSid() : connection.DomainUserId,
				ContractVersion = 180003000,
				ClientVersion = "18.0.3.0",
				ClientApplication = Data.ClientApplicationType.Default,
				SessionId = connection.SessionId,
				ConfigurationGuid = ConfigurationGuid ?? Guid.Empty,
				IsWebServer = ServerConnection.IsWebServer,
				UseSessionLog = connection.ConnectionParameters.UseSessionLog,
				AccessToken = connection.ConnectionParameters.AccessToken,
				OpenIdToken = connection.ConnectionParameters.OidcToken,
				MacAddress = Networks.GetCurrentMacAddress().ToString(),
			};

			return connectionParameters;
		}

		internal static String GetSid()
		{
			// The SID is cached in a static field shared by all instances, except on a web server,
			// where it is read again on every call.
			if (_sid == null || ServerConnection.IsWebServer)
			{
				_sid = WindowsHelper.GetSid();
			}

			return _sid;
		}

		public String Serialize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					// The field order and the conditional credential block form the storage format
					// and must match Deserialize. BinaryWriter throws on a null string, so Server
					// and both tokens must be non-null here, and UserName too unless Windows
					// authentication is on.
					writer.Write(WindowsAuthentication);
					writer.Write(Server);
					writer.Write(AccessToken);
					writer.Write(OidcToken);

					if (!WindowsAuthentication)
					{
						writer.Write(UserName);
						writer.Write((String)Password);
					}

					// A null ConfigurationGuid is written as the 16 bytes of Guid.Empty, keeping
					// the layout fixed.
					writer.Write(ConfigurationGuid.GetValueOrDefault().ToByteArray());

					// Each enum is stored as one byte, so its values must stay within 0..255 or
					// they are truncated.
					writer.Write((Byte)Communication);
					writer.Write((Byte)Compression);
					writer.Write((Byte)DataSerializer);

					writer.Flush();
				}

				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize writes them. Any failure, such as bad
		/// Base64, a truncated stream or a string length past the end, is rethrown as
		/// ArgumentException with the original as inner exception.
		/// </summary>
		public static ConnectionParameters Deserialize(String data)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
				{
					using (BinaryReader reader = new BinaryReader(stream))
					{
						ConnectionParameters parameters = new ConnectionParameters();

						parameters.WindowsAuthentication = reader.ReadBoolean();
						parameters.Server = reader.ReadString();
						parameters.AccessToken = reader.ReadString();
						parameters.OidcToken = reader.ReadString();

						// The credentials are present in the stream only when Windows
						// authentication is off, so this test must mirror the one in Serialize.
						if (!parameters.WindowsAuthentication)
						{
							parameters.UserName = reader.ReadString();
							parameters.Password = new MD5HashString(reader.ReadString(), false);
						}

						Byte[] guidBytes = reader.ReadBytes(16);
						// An empty Guid comes back as a non-null Guid.Empty, not as null, so a
						// null ConfigurationGuid does not survive a round trip.
						parameters.ConfigurationGuid = new Guid(guidBytes);

						parameters.Communication = (CommunicationMode)reader.ReadByte();
						parameters.Compression = (CompressionAlgorithm)reader.ReadByte();
						parameters.DataSerializer = (DataSerializerAlgorithm)reader.ReadByte();

						return parameters;
					}
				}
			}
			catch (Exception e)
			{
				throw new ArgumentException(Resources.Strings.Messages.InvalidConnectionString, e);
			}
		}
	}
}
