namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Данные инициализации ParameterMatchingControl
	/// </summary>
	public class ParameterMatchingControlXMLData : SelroliaRepositoryItemXMLData
	{
		/// <summary>
		/// The default cap on objects loaded into the list. The same constant also backs the
		/// DefaultValue attribute, so the serializer leaves out 100.
		/// </summary>
		private const int DefaultMaxLoadCount = 100;

		#region Конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		public ParameterMatchingControlXMLData()
		{
			// All GUIDs are held as strings. Empty strings match the DefaultValue attributes and
			// are not written.
			this.MatchingReferenceGuid = string.Empty;
			this.MatchingParameterGuid = string.Empty;
			this.LinkToFillGuid = string.Empty;
			// The list starts empty rather than null, so callers can add items without checking.
			// Its name begins with a Cyrillic "С" and must be typed as it stands.
			this.СonformityParameters = new List<ConformityInfo>();
			this.CanUseNotExistValue = true;
			// These three flags start as true to match their DefaultValue attributes. A different
			// initial value would be written out whenever it differs from the attribute.
			this.ShowPopupOnMaching = true;
			this.AllowClear = true;
			this.AllowSelectFromDialog = true;
			this.DisableFilterInDialog = false;

			this.MaxLoadCount = DefaultMaxLoadCount;
			this.UseRelevance = false;
			this.ContextFormulaSource = string.Empty;
			this.UseContainsFilter = false;

			this.ViewId = string.Empty;
			this.ViewName = string.Empty;
		}

		#endregion

		/// <summary>
		/// GUID типа ссылки доступного для сопоставления
		/// </summary>
		[DefaultValue("")]
		public string MatchingReferenceGuid { get; set; }

		/// <summary>
		/// GUID родительского параметра для определения связи между объектами сопоставления
		/// </summary>
		[DefaultValue("")]
		public string MatchingParameterGuid { get; set; }

		/// <summary>
		/// Индекс действия очистки ссылки
		/// </summary>
		[DefaultValue(0)]
		public int ClearLinkAction { get; set; }

		/// <summary>
		/// GUID параметра, который будет заполняться объектом, выбранным из дополнительного списка
		/// </summary>
		[DefaultValue("")]
		public string LinkToFillGuid { get; set; }

		/// <summary>
		/// Флаг, указывающий на возможность использования в параметре введенного несуществующего значения
		/// </summary>
		[DefaultValue(true)]
		public bool CanUseNotExistValue { get; set; }

		/// <summary>
		/// Флаг, указывающий на возможность показывать список подходящих объектов при автоматическом выборе
		/// </summary>
		[DefaultValue(true)]
		public bool ShowPopupOnMaching { get; set; }

		/// <summary>
		/// Флаг, указывающий на необходимость добавления в список дополнительно объекта пустого значения
		/// </summary>
		[DefaultValue(true)]
		public bool AllowClear { get; set; }

		/// <summary>
		/// Флаг, указывающий, нужно ли выводить список при автоматическом выборе
		/// </summary>
		[DefaultValue(true)]
		public bool AllowSelectFromDialog { get; set; }

		/// <summary>
		/// Флаг, указывающий, отключать ли фильтр, при открытии диалоговых окон "Выбор из списка" и "Выбор по фильтру"
		/// </summary>
		[DefaultValue(false)]
		public bool DisableFilterInDialog { get; set; }

		/// <summary>
		/// Флаг, указывающий, что нужно отключить фильтр при заполнении ссылочного параметра
		/// </summary>
		[DefaultValue(false)]
		public bool DisableFilterWhenLinkFilled { get; set; }

		/// <summary>
		/// Serialized as an array of "Item" elements, each holding Source and Destination
		/// attributes.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Item")]
		[DefaultValue((string)null)]
		public List<ConformityInfo> СonformityParameters { get; set; }

		/// <summary>
		/// Фильтр, применяющийся для поиска и проверки объектов
		/// </summary>
		[XmlElement]
		[DefaultValue((string)null)]
		public Filter Filter { get; set; }

		/// <summary>
		/// Максимальное количество объектов сопоставления, подгружаемых в список
		/// </summary>
		[DefaultValue(DefaultMaxLoadCount)]
		public int MaxLoadCount { get; set; }

		/// <summary>
		/// Флаг, указывающий, нужно ли использовать при поиске релевантность
		/// </summary>
		[DefaultValue(false)]
		public bool UseRelevance { get; set; }

		/// <summary>
		/// Источник данных для формульного поиска
		/// </summary>
		[DefaultValue("")]
		public string ContextFormulaSource { get; set; }

		/// <summary>
		/// Флаг, указывающий, используется ли контекстный фильтр при вводе данных в ячейку
		/// </summary>
		[DefaultValue(false)]
		public bool UseContainsFilter { get; set; }

		/// <summary>
		/// ID представления
		/// </summary>
		[DefaultValue("")]
		public string ViewId { get; set; }

		/// <summary>
		/// Имя представления
		/// </summary>
		[DefaultValue("")]
		public string ViewName { get; set; }

		#region Методы
		/// <summary>
		/// Выполняет проверку корректности инициализации объекта
		/// </summary>
		/// <param name="throwOnError">Флаг указывающий, генерировать ли исключение при ошибках</param>
		public override bool Validate(bool throwOnError = true)
		{
			// Only the matching reference GUID is required. It is checked for emptiness but not
			// parsed as a GUID.
			if (string.IsNullOrEmpty(this.MatchingReferenceGuid))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(Messages.RepositoryItemSettingsIsNotSet);
				}

				return false;
			}

			return base.Validate(throwOnError);
		}
		#endregion
	}

	/// <summary>
	/// Соответствие между параметрами объектов сопоставления
	/// </summary>
	[Serializable()]
	public class ConformityInfo
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public ConformityInfo()
		{
			// Empty strings match the DefaultValue attributes, so unset attributes are left out of
			// the XML.
			this.MachingReferenceParameterGuid = string.Empty;
			this.DestinationParameterGuid = string.Empty;
		}

		/// <summary>
		/// GUID параметра, из которого извлекается значение
		/// </summary>
		[XmlAttribute("Source")]
		[DefaultValue("")]
		public string MachingReferenceParameterGuid { get; set; }

		/// <summary>
		/// GUID параметра, в который записывается значение из <c>SourceParameter</c>
		/// </summary>
		[XmlAttribute("Destination")]
		[DefaultValue("")]
		public string DestinationParameterGuid { get; set; }
	}
}
