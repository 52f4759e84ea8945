using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>Текстовые данные</summary>
    public class SelroliaRepositoryMultiTextEditXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SelroliaRepositoryMultiTextEditXMLData()
        {
        }

        /// <summary>Параметр объекта отвечающий за формат</summary>
        [XmlAttribute]
        [DefaultValue("")]
        public Guid FormatParameterGuid { get; set; }
    }
}
