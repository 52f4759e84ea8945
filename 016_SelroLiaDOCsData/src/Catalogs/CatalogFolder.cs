using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Catalogs
{

#pragma warning disable 612

	/// <summary>
	/// Папка с объектами или папка с поиском
	/// </summary>
	[DataContract]
	public class CatalogFolder
	{
		/// <summary>
		/// These defaults match the DefaultValue attributes below. Objects stays null, which
		/// ReplaceImported allows.
		/// </summary>
		public CatalogFolder()
		{
			Key = new GuidKey();
			Name = string.Empty;
			Type = CatalogFolderType.SearchFolder;
		}

		/// <summary>
		/// Ключ папки
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GuidKey Key { get; set; }

		/// <summary>
		/// Ид родительской папки
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[DefaultValue((int)0)]
		[XmlAttribute]
		public virtual int ParentId { get; set; }

		/// <summary>
		/// Наименование папки
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual string Name { get; set; }

		/// <summary>
		/// Тип папки
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		[DefaultValue(CatalogFolderType.SearchFolder)]
		[XmlAttribute]
		public virtual CatalogFolderType Type { get; set; }

		/// <summary>
		/// Иконка папки
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[DefaultValue((string)null)]
		public virtual byte[] Icon { get; set; }

		/// <summary>
		/// Показывает, является ли иконка папки пользовательской
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		[DefaultValue(false)]
		public virtual bool CustomIcon { get; set; }

		/// <summary>
		/// Дополнительные свойства папки (например, автоопределение источника)
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		[DefaultValue(CatalogFolderProperties.None)]
		[XmlAttribute]
		public virtual CatalogFolderProperties Properties { get; set; }

		/// <summary>
		/// Объекты папки
		/// </summary>
		[XmlArray]
		[XmlArrayItem("id")]
		public List<int> Objects { get; set; }

		/// <summary>
		/// Строка с условиями поиска
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual string Filter { get; set; }

		[XmlElement("Filter")]
		public XmlString SerializableFilter
		{
			// An empty or null Filter is written as a null element, so XmlSerializer emits no
			// Filter element for it.
			get { return (XmlString)(string.IsNullOrEmpty(Filter) ? null : Filter); }
			set { Filter = (string)value; }
		}

		/// <summary>
		/// Таблица, по которой сформирован параметрический поиск
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual string ParameterSearchFolder { get; set; }

		/// <summary>
		/// Remaps the folder to ids from the import, using oldReferenceId as the source reference
		/// for object lookups.
		/// </summary>
		internal void ReplaceImported(int oldReferenceId, IImportContext context)
		{
			if (!context.IsMergeMode)
			{
				// Outside merge mode the key's Guid is cleared, so the folder does not keep the
				// source Guid.
				Key.Guid = Guid.Empty;
			}

			if (Objects != null)
			{
				// A new list is built because Objects is being enumerated. Its capacity is only an
				// upper bound.
				List<int> newObjects = new List<int>(Objects.Count);

				foreach (int objectId in Objects)
				{
					int newObjectId = context.FindNewObject(objectId, oldReferenceId, ImportedObjectType.Object);

					// Ids for which FindNewObject returns 0 are dropped, so the folder can come
					// back with fewer objects. The survivors keep their order.
					if (newObjectId != 0)
					{
						newObjects.Add(newObjectId);
					}
				}

				Objects = newObjects;
			}

			if (!string.IsNullOrEmpty(Filter))
			{
				// Each match is a token of one or more "{{", an optional run of $, #, d or -
				// characters, digits and a closing "}}", for example "{{#123}}" or "{{$d-45}}".
				// ImportedIdEvaluator.ReplaceId decides the new text. Text outside the tokens
				// stays as it is.
				Filter = Regex.Replace(Filter, "(\\{\\{)+([\\$#]?d?-?)+(\\d)+(}})", new ImportedIdEvaluator(context).ReplaceId);
			}
		}
	}

#pragma warning restore 612

}
