namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System.Xml.Serialization;

	/// <summary>
	/// Класс инициализации данных для элемента MRU списка
	/// </summary>
	public class RepositoryBooleanListItemXMLData : SelroliaRepositoryItemXMLData
	{
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryBooleanListItemXMLData()
        {
        }

        /// <summary>
        /// Возвращает или задает значение, которое будет отображаться при Yes
        /// </summary>
        [XmlAttribute]
		public string Yes { get; set; }

		/// <summary>
		/// Возвращает или задает значение, которое будет отображаться при No
		/// </summary>
		[XmlAttribute]
		public string No { get; set; }
	}
}
