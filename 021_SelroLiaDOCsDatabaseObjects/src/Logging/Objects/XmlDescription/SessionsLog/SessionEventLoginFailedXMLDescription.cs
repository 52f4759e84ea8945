using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog
{
	/// <summary>
	/// Представляет собой вспомогательный класс, описывающий XML-форматом зарегистрированную системой неудачную попытку
	/// подключения в службу SelroLia DOCs 
	/// </summary>
	[Serializable]
	[XmlRoot("SessionEvent")]
	public class SessionEventLoginFailedXMLDescription : SessionEventBaseXMLDescription
	{

		/// <summary>
		/// Инициализирует новый экземпляр класса
		/// </summary>
		public SessionEventLoginFailedXMLDescription()
		{

		}

		/// <summary>
		/// Инициализирует новый экземпляр класса, указав информационное сообщение об 
		/// ошибке и параметры подключения
		/// </summary>
		/// <param name="message">Информационное сообщение об ошибке отклонения подключения службы журналом регистрации</param>
		/// <param name="clientAddress">Сетевой адрес клиента, с которого была инициирована попытка подключения</param>
		/// <param name="parameters">Параметры, указанные при попытке подключения к службе журнала</param>
		public SessionEventLoginFailedXMLDescription(string message, string clientAddress, ConnectionParameters parameters) :
			base(message, clientAddress, parameters.MacAddress)
		{
			// parameters is dereferenced already in the base call, so a null ConnectionParameters
			// throws before any field is set.
			WindowsAuthentication = parameters.WindowsAuthentication;
			// Login, Sid and the other connection details are copied as supplied by the failed
			// attempt, without any check.
			Login = parameters.Login;
			Host = parameters.Host;
			ContractVersion = parameters.ContractVersion;
			ClientVersion = parameters.ClientVersion;
			Sid = parameters.Sid;
			ConfigurationGuid = parameters.ConfigurationGuid;
			IsWebServer = parameters.IsWebServer;
		}

		/// <summary>
		/// Получает или задает признак типа аутентификации микса служб SelroLia DOCs: аутентификация Windows / внутренняя
		/// </summary>
		[XmlAttribute("WindowsAuthentication")]
		public bool WindowsAuthentication { get; set; }

		/// <summary>
		/// Получает или задает идентификатор пользователя - логин, под 
		/// которым подключился пользователь
		/// </summary>
		[XmlAttribute("Login")]
		public string Login { get; set; }

		/// <summary>
		/// Получает или задает имя пользовательского узла
		/// </summary>
		[XmlAttribute("Host")]
		public string Host { get; set; }

		/// <summary>
		/// Получает или задает версию контракта, по которому была инициирована попытка подключения
		/// </summary>
		[XmlAttribute("ContractVersion")]
		public int ContractVersion { get; set; }

		/// <summary>
		/// Получает или задает версию клиентского ПО SelroLia DOCs, по которой устанавилвалось подключение
		/// </summary>
		[XmlAttribute("ClientVersion")]
		public string ClientVersion { get; set; }

		/// <summary>
		/// Получает или задает идентификатор безопности SID
		/// </summary>
		[XmlAttribute("Sid")]
		public string Sid { get; set; }

		/// <summary>
		/// Получает или задает глобальный идентификатор значения конфигурации, в которой 
		/// устанавилвалось подключение
		/// </summary>
		[XmlAttribute("ConfigurationGuid")]
		public Guid ConfigurationGuid { get; set; }

		/// <summary>
		/// Получает или задает признак, указывающий на то, является ли назначение подключения 
		/// системы типом 'Сервер интеграции'
		/// </summary>
		[XmlAttribute("IsWebServer")]
		public bool IsWebServer { get; set; }


		/// <summary>
		/// Возвращает строковое представление состояния объекта, отображаемое например в отладочном окне Visual Studio
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public override string GetDump()
		{
			// The base dump repeats the type name and adds Message, ClientAddress and MacAddress
			// after a line break.
			string baseDump = base.GetDump();

			// The labels are joined without separators, e.g. "WindowsAuthentication: TrueLogin:
			// userHost: ...", so the dump is meant for reading, not for parsing.
			return "Type: " + GetType().Name +
				  string.Format("WindowsAuthentication: {0}", this.WindowsAuthentication) +
				  "Login: " + this.Login +
				  "Host: " + this.Host +
				  string.Format("ContractVersion: {0}", this.ContractVersion) +
				  "ClientVersion: " + this.ClientVersion +
				  "Sid: " + this.Sid +
				  string.Format("ConfigurationGuid: {0}", this.ConfigurationGuid) +
				  string.Format("IsWebServer: {0}", this.IsWebServer) +
				  Environment.NewLine +
				  "Base dump: " + baseDump;
		}
	}
}
