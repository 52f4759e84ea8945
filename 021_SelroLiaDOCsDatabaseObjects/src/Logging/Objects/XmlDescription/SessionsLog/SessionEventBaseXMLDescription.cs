using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog
{
	/// <summary>
	/// Представляет собой вспомогательный класс, описывающий базовый форматом XML, в соответствии с которым будут храниться в БД 
	/// данные, фиксируемые системой для регистрации подключений по сеть служб SelroLia DOCs.
	/// </summary>
	[Serializable]
	[XmlRoot("SessionEvent")]
	[XmlInclude(typeof(SessionEventBaseXMLDescription))]
	[XmlInclude(typeof(SessionEventLoginFailedXMLDescription))]
	public class SessionEventBaseXMLDescription : IInternalStateDump
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса
		/// </summary>
		public SessionEventBaseXMLDescription()
		{

		}

		/// <summary>
		/// Инициализирует новый экземпляр класса, указав сетевой адрес клиента и адрес его аппаратного сетевого устройства
		/// </summary>
		/// <param name="clientAddress">Основной сетевой адрес клиента, с которого устанавливается подключение</param>
		/// <param name="macAddress">Адрес аппаратного сетевого устройства, с которого устанавливается подключение</param>
		public SessionEventBaseXMLDescription(string clientAddress, string macAddress)
		{
			// Message stays null with this constructor.
			ClientAddress = clientAddress;
			MacAddress = macAddress;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса, указав информационное сообщение, связанное с событием, а также сетевой адрес клиента
		/// и адрес его аппаратного сетевого устройства
		/// </summary>
		/// <param name="message">Информационное сообщение, относящееся к событию</param>
		/// <param name="clientAddress">Основной сетевой адрес клиента, с которого устанавливается подключение</param>
		/// <param name="macAddress">Адрес аппаратного сетевого устройства, с которого устанавливается подключение</param>
		public SessionEventBaseXMLDescription(string message, string clientAddress, string macAddress)
		{
			// Any argument may be null; the values are stored as given and XML attributes with
			// null values are omitted on serialization.
			Message = message;
			ClientAddress = clientAddress;
			MacAddress = macAddress;
		}

		/// <summary>
		/// Получает или задает основной идентификатор узла, с которого было установлено подключение
		/// </summary>
		[XmlAttribute("ClientAddress")]
		public string ClientAddress { get; set; }

		/// <summary>
		/// Получает или задает адрес аппаратного сетевого устройства, с которого было установлено подключение
		/// </summary>
		[XmlAttribute("MacAddress")]
		public string MacAddress { get; set; }

		/// <summary>
		/// Получает или задает информационное сообщение, относящееся к ошибке подключения
		/// </summary>
		[XmlAttribute("Message")]
		public string Message { get; set; }

		/// <summary>
		/// Возвращает строковое представление состояния объекта, отображаемое например в отладочном окне Visual Studio
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public virtual string GetDump()
		{
			// Null fields are concatenated as empty text, so the dump never throws on missing
			// values.
			return "Type: " + GetType().Name
				+ "; Message = " + Message
				+ "; ClientAddress = " + ClientAddress
				+ "; MacAddress = " + MacAddress;
		}
	}
}
