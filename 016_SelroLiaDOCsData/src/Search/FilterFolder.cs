using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data.Search
{
	/// <summary>
	/// Папка, содержащая фильтры для быстрого поиска.
	/// </summary>
	[DataContract]
	public class FilterFolder
	{
		/// <summary>
		/// Автоматическое создание для C# WCF клиентов.
		/// </summary>
		public FilterFolder()
		{
			// A new folder gets a fresh key and an empty name; zero parent and user ids are
			// omitted when serialized.
			Key = new GuidKey();
			Name = string.Empty;
		}

		#region Collection items key
		/// <summary>
		/// Ключ папки фильтра.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }
		#endregion
		#region Свойства
		/// <summary>
		/// Идентификатор родительской папки.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int ParentId { get; set; }

		/// <summary>
		/// Идентификатор пользователя, которому принадлежит папка.
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int UserId { get; set; }

		/// <summary>
		/// Имя папки.
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string Name { get; set; }
		#endregion
	}
}
