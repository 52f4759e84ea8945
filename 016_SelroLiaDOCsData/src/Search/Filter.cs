using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;


namespace SelroLia.DOCs.Data.Search
{
	/// <summary>
	/// Фильтр для быстрого поиска.
	/// </summary>
	[DataContract]
	public class Filter
	{
		/// <summary>
		/// Автоматическое создание для C# WCF клиентов.
		/// </summary>
		public Filter()
		{
			// Every text field starts empty rather than null, so a new filter serializes without
			// null checks.
			Key = new GuidKey();
			Name = string.Empty;
			FilterData = string.Empty;
			Output = string.Empty;
			Sorting = string.Empty;
		}

		#region Collection items key
		/// <summary>
		/// Получить или задать ключ элемента коллекции.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }
		#endregion
		#region Свойства
		/// <summary>
		/// Получить или задать идентификатор группы, к которой принадлежит фильтр.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int GroupId { get; set; }

		/// <summary>
		/// Получить или задать идентификатор папки, в которой лежит фильтр.
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int FolderId { get; set; }

		/// <summary>
		/// Получить или задать идентификатор пользователя, которому принадлежит фильтр.
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int UserId { get; set; }

		/// <summary>
		/// Получить или задать имя фильтра.
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string Name { get; set; }

		/// <summary>
		/// Получить или задать данные фильтра.
		/// </summary>
		[DataMember( Order = 6, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual string FilterData { get; set; }

		/// <summary>
		/// Получить или задать сериализуемые данные фильтра.
		/// </summary>
		[XmlElement( ElementName = "FilterData" )]
		public XmlString SerializableFilterData
		{
			// XML serialization goes through these wrappers, while DataContract uses the plain
			// string properties that are marked with XmlIgnore.
			get => FilterData;
			set => FilterData = value;
		}

		/// <summary>
		/// Получить или задать выходные данные фильтра.
		/// </summary>
		[DataMember( Order = 7, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual string Output { get; set; }

		/// <summary>
		/// Получить или задать сериализуемые выходные данные фильтра.
		/// </summary>
		[XmlElement( ElementName = "Output" )]
		public XmlString SerializableOutput
		{
			// Empty output and sorting become null so the XML element is left out; filter data is
			// always written, even when empty.
			get => string.IsNullOrEmpty( Output ) ? (XmlString)null : Output;
			set => Output = value;
		}

		/// <summary>
		/// Получить или задать данные о сортировке результата фильтра.
		/// </summary>
		[DataMember( Order = 8, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual string Sorting { get; set; }

		/// <summary>
		/// Получить или задать сериализуемые данные о сортировке результата фильтра .
		/// </summary>
		[XmlElement( ElementName = "Sorting" )]
		public XmlString SerializableSorting
		{
			get => string.IsNullOrEmpty( Sorting ) ? null : Sorting;
			set => Sorting = value;
		}
		#endregion
	}
}
