using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Resources.Strings;
namespace SelroLia.DOCs.Model.References.Reporting
{
	///<summary>
	/// Класс содержит информацию, необходимую для восстановления конфигурации.
	///</summary>
    public class ReportConfigurationSettingsData
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса ReportConfigurationSettingsData.
        /// </summary>
        public ReportConfigurationSettingsData()
        {
            // These defaults apply whenever an element is absent from the stored XML, so older
            // records restore with all categories and context-deleted links shown.
            ShowEmptyCategories = true;
            ShowAllCategories = true;
            ShowDeletedInDesignContextLinks = true;
            // Collections start empty so restoring never meets a null list when the XML carries no
            // items for them.
            ProductCategories = new List<Guid>();
            // The date is kept as text so it can hold either the "today" marker or a concrete
            // date; restoring compares against this same marker text.
            StatusesDate = Texts.TodayText;
            OptionValues = new List<Guid>();
        }
        /// <summary>
        /// Возвращает или задает Гуид объекта типовой конфигурации.
        /// </summary>
        [XmlElement]
        public Guid TypicalConfiguration { get; set; }

        /// <summary>
        /// Возвращает или задает Гуид экземпляра состава.
        /// </summary>
        [XmlElement]
        public Guid Product { get; set; }

        /// <summary>
        /// Возвращает или задает Гуид контекста состава.
        /// </summary>
        [XmlElement]
        public Guid DesignContext { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающее необходимость применения типа состава.
        /// </summary>
        [XmlElement]
        public bool ApplyStructureType { get; set; }

        /// <summary>
        /// Возвращает или задает Гуид активного типа состава.
        /// </summary>
        [XmlElement]
        public Guid ActiveStructureTypeGuid { get; set; }

        /// <summary>
        /// Возвращает или задает Гуиды активных типов состава.
        /// </summary>
        [Obsolete("Use ActiveStructureTypeGuid instead")]
        [XmlElement]
        public List<Guid> ActiveStructureTypes { get; set; }

        /// <summary>
        /// Возвращает или задает Гуиды отображаемых типов состава.
        /// </summary>
        [Obsolete("Use ActiveStructureTypeGuid instead")]
        [XmlElement]
        public List<Guid> DisplayStructureTypes { get; set; }

        /// <summary>
        /// Возвращает или задает значение, указывающие необходимость отображения базового состава.
        /// </summary>
        [Obsolete("Use ActiveStructureTypeGuid instead")]
        [XmlElement]
        public bool ShowBaseStructure { get; set; }

        /// <summary>
        /// Возвращает или задает дату статусов.
        /// </summary>
        [XmlElement]
        public string StatusesDate { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость отображения пустых категорий.
        /// </summary>
        [XmlElement]
        public bool ShowEmptyCategories { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость отображения всех категорий.
        /// </summary>
        [XmlElement]
        public bool ShowAllCategories { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость отображения удаленных в контексте связей.
        /// </summary>
        [XmlElement]
        public bool ShowDeletedInDesignContextLinks { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость применения фильтра изделия.
        /// </summary>
        [XmlElement]
        public bool ApplyProductFilter { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость применения фильтра категорий изделий.
        /// </summary>
        [XmlElement]
        public bool ApplyCategoriesFilter { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость применения условий отбора ревизий.
        /// </summary>
        [XmlElement]
        public bool ApplyTerms { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость учета на дату.
        /// </summary>
        [XmlElement]
        public bool ApplyDate { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающие необходимость учета контекста.
        /// </summary>
        [XmlElement]
        public bool ApplyDesignContext { get; set; }

        /// <summary>
        /// Возвращает или задает признак использования значения опций.
        /// </summary>
        [XmlElement]
        public bool ApplyOptionValues { get; set; }

        /// <summary>
        /// Возвращает или задает признак, отображать ли позиции из версии.
        /// </summary>
        [XmlElement]
        public bool ApplyProductDesignNumber { get; set; }

        /// <summary>
        /// Возвращает или задает признак, отображать ли позиции конкретного варианта.
        /// </summary>
        [XmlElement]
        public bool ApplyProductVersionNumber { get; set; }

        /// <summary>
        /// Возвращает или задает Гуиды категорий изделий.
        /// </summary>
        [XmlElement]
        public List<Guid> ProductCategories { get; set; }

        /// <summary>
        /// Возвращает или задает Гуид объекта, определяющего условия отбора ревизий.
        /// </summary>
        [XmlElement]
        public Guid SelectRevisionsTermsObject { get; set; }

        /// <summary>
        /// Возвращает или задает условия отбора ревизий.
        /// </summary>
        [XmlElement]
        public FilterDataCollection SelectRevisionsTerms { get; set; }

        /// <summary>
        /// Возвращает или задает номер варианта.
        /// </summary>
        [XmlElement]
        public int ProductVersionNumber { get; set; }

        /// <summary>
        /// Возвращает или задает номер конструкторской спецификации.
        /// </summary>
        [XmlElement]
        public int ProductDesignNumber { get; set; }

        /// <summary>
        /// Возвращает или задает Гуид экземпляра изделия.
        /// </summary>
        [XmlElement]
        public Guid SerialNumberGuid { get; set; }

        /// <summary>
        /// Возвращает или задает Гуиды значений опций.
        /// </summary>
        [XmlElement]
        public List<Guid> OptionValues { get; set; }

        /// <summary> 
        /// Возвращает значения пользовательских критериев.
        /// </summary>
        [XmlElement]
        public Model.References.Configurators.Criterias.CustomCriteriaValueData CustomCriteriaValueData { get; set; }

        /// <summary>
        /// Сериализует параметры контекста методом XML-сериализации.
        /// </summary>
        /// <param name="connection">Параметры соединения с сервером.</param>
        /// <param name="configurationSettings">Параметры контекста.</param>
        /// <returns>Строка XML-сериализации.</returns>
		public static string Serialize(ServerConnection connection, ConfigurationSettings configurationSettings)
        {
			// A missing connection or missing settings yields an empty string, which Deserialize
			// and the context manager both treat as "no stored configuration".
			if (connection == null || configurationSettings == null)
			{
				return String.Empty;
			}

            // The live settings are first reduced to plain GUIDs, flags and numbers, because only
            // this data form is written to XML.
            return XmlSerializerManager.Serialize(configurationSettings.GetConfigurationSettingsData(), typeof(ReportConfigurationSettingsData), connection, true, true);
        }
        /// <summary>
        /// Десериализует XML строку в объект ConfigurationSettings.
        /// </summary>
        /// <param name="connection">Параметры соединения с сервером.</param>
        /// <param name="contextData">Строка для десериализации.</param>
        /// <returns>Объект ConfigurationSettings.</returns>
        public static ConfigurationSettings Deserialize(ServerConnection connection, string contextData)
        {
            // Null or empty text gives null instead of throwing, and a non-empty string is
            // resolved against the server into live objects through the same connection.
            return String.IsNullOrEmpty(contextData) ? null : XmlSerializerManager.Deserialize<ReportConfigurationSettingsData>(contextData, connection, true).GetConfigurationSettings(connection);
        }
    }
}
