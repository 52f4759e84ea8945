using System;
using System.Xml.Serialization;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
	/// <summary>
	/// Базовый класс описания в формате xml записей журнала операций
	/// со структурой данных
	/// </summary>
	[Serializable]
	[XmlRoot("Reference")]
	[XmlInclude(typeof(ReferenceCreateXMLDescription))]
	[XmlInclude(typeof(ReferenceUpdateXMLDescription))]
	[XmlInclude(typeof(ReferenceDeleteXMLDescription))]
	[XmlInclude(typeof(ReferenceEnableXMLDescription))]
	[XmlInclude(typeof(ReferenceDisableXMLDescription))]
	[XmlInclude(typeof(ReferenceParameterCreateXMLDescription))]
	[XmlInclude(typeof(ReferenceParameterUpdateXMLDescription))]
	[XmlInclude(typeof(ReferenceParameterDeleteXMLDescription))]
	[XmlInclude(typeof(ReferenceClassCreateXMLDescription))]
	[XmlInclude(typeof(ReferenceClassUpdateXMLDescription))]
	[XmlInclude(typeof(ReferenceClassDeleteXMLDescription))]
	[XmlInclude(typeof(ReferenceCreateGroupXMLDescription))]
	[XmlInclude(typeof(ReferenceDeleteGroupXMLDescription))]
	[XmlInclude(typeof(ReferenceCreateLinkXMLDescription))]
	[XmlInclude(typeof(ReferenceDeleteLinkXMLDescription))]
	[XmlInclude(typeof(ReferenceSetAccessXMLDescription))]
	public abstract class StructureLogBaseXMLDescription
	{
		/// <summary>
		/// Действие, зафиксированное записью журнала. <br />
		/// Тип действия указывает на конкретный класс описания (объект), представляемый
		/// в формате XML и содержащий детальную информацию о зарегистрированном событии
		/// </summary>
		[XmlAttribute("Action")]
		public string Action { get; set; }

		/// <summary>
		/// Глобальный идентификатор справочника
		/// </summary>
		[XmlAttribute("ReferenceGuid")]
		public Guid ReferenceGuid { get; set; }

		/// <summary>
		/// Заголовок справочника
		/// </summary>
		[XmlAttribute("ReferenceCaption")]
		public string ReferenceCaption { get; set; }

		/// <summary>
		/// Название таблицы в БД
		/// </summary>
		[XmlAttribute("TableName")]
		public string TableName { get; set; }

		/// <summary>
		/// Возвращает строку, содержащую информацию об объекте, используемую для отладки
		/// </summary>
		/// <returns>Строка с информацией об объекте</returns>
		public virtual string GetDump()
		{
			// No separator follows the type name, so the output runs on as "Type: X;Action = ...".
			return "Type: " + GetType().Name + ";" +
			string.Format("Action = {0}; ReferenceCaption = {1}; Guid = {2}; TableName = {3}", new object[] { Action, ReferenceCaption, ReferenceGuid, TableName });
		}
	}
}
