namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Данные инициализации формулы
    /// </summary>
    public class MacroEntryPointSelectorData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public MacroEntryPointSelectorData()
        {
        }

        /// <summary>
        /// Возвращает или задает значение идентификатора для связи с параметрами точки входа
        /// </summary>
        [XmlAttribute]
        public Guid LinkGuid { get; set; }
    }
}
