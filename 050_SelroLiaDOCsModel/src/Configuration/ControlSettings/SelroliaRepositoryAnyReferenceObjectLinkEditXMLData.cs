namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using SelroLia.DOCs.Model.Search;

    /// <summary>
    /// Представляет данные инициализации элемента для выбора объекта по связям
    /// </summary>
    public class SelroliaRepositoryAnyReferenceObjectLinkEditXMLData : SelroliaRepositoryItemXMLData
    {
        public SelroliaRepositoryAnyReferenceObjectLinkEditXMLData() : base()
        {
            // The data source starts at 2, which matches its DefaultValue attribute, and the list
            // starts empty rather than null.
            this.DataSource = 2;
            this.ParameterGuid = string.Empty;
	        this.ReferencesWithFilters = new List<ReferenceWithFilterObject>();
        }

        /// <summary>
        /// Возвращает или задает значение, определяющее, где можно выбрать объекты для добавления новой ссылки.
        /// </summary>
        [DefaultValue(2)]
        public int DataSource { get; set; }

        /// <summary>
        /// Возвращает или задает параметр, под который нужно подставлять только объекты для входных параметров
        /// </summary>
        [DefaultValue("")]
        public string ParameterGuid { get; set; }

        /// <summary>
        /// Словарь ссылка-фильтр
        /// </summary>
        public List<ReferenceWithFilterObject> ReferencesWithFilters { get; set; }
    }
}
