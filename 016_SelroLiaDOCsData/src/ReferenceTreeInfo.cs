using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Класс, описывающий папку каталога справочника
	/// </summary>
	[DataContract]
	public class ReferenceCatalogFolder
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public ReferenceCatalogFolder()
		{
			// Id 0 with an empty Guid marks a folder not yet stored.
			this.Key = new GuidKey(0, Guid.Empty);
		}

		/// <summary>
		/// Идентификатор папки
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }

		/// <summary>
		/// Список объектов в папке
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual List<ReferenceCatalogItem> Items { get; set; }

		/// <summary>
		/// Название папки
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual string Name { get; set; }

		/// <summary>
		/// Идентификатор родительской папки
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual int ParentId { get; set; }

		/// <summary>
		/// The name is used as display text; it can be null because Name has no default.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Класс, описывающий объект каталога справочника
	/// </summary>
	[DataContract]
	public class ReferenceCatalogItem
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public ReferenceCatalogItem()
		{
		}

		/// <summary>
		/// Идентификатор справочника
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int ReferenceCatalogId { get; set; }

		/// <summary>
		/// Идентификатор справочника объектов
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int GroupId { get; set; }

		/// <summary>
		/// Глобальный идентификатор справочника объектов
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual Guid GroupGuid { get; set; }

		/// <summary>
		/// Название
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string Caption { get; set; }

		/// <summary>
		/// Уровень видимости
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual ParameterGroupVisibility Visibility { get; set; }

		/// <summary>
		/// Статус актиности справочника
		/// </summary>
		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual GroupActivityStatus ActivityStatus { get; set; }

		/// <summary>
		/// Тип иерархии справочника
		/// </summary>
		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual ParameterGroupHierarchyType HierarchyType { get; set; }

		/// <summary>
		/// Возможно ли отображать объекты справочника в рабочем столе
		/// </summary>
		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual bool SupportsDesktop { get; set; }

		/// <summary>
		/// Поддерживает ли справочник корзину
		/// </summary>
		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual bool SupportsRecycleBin { get; set; }

		/// <summary>
		/// Идентификатор справочника, через который устанавливается иерархия
		/// </summary>
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual int HierarchyGroupId { get; set; }

		/// <summary>
		/// Поддерживает ли справочник связи
		/// </summary>
		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual bool SupportsObjectsInstances { get; set; }

		/// <summary>
		/// Справочник является связями
		/// </summary>
		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual bool IsObjectsInstancesImpl { get; set; }

		/// <summary>
		/// The caption is used as display text and can be null.
		/// </summary>
		public override string ToString()
		{
			return Caption;
		}
	}
}
