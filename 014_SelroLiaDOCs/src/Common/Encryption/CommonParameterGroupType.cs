using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// Типы групп общих параметров
	/// </summary>
	[Serializable]
	[DataContract]
	public enum CommonParameterGroupType
	{
		/// <summary>
		/// Справочник
		/// </summary>
		[EnumMember, ResourceDescription("CommonParameterGroupType_Reference")]
		Reference = 1,

		/// <summary>
		/// Таблица 1 к 1
		/// </summary>
		[EnumMember, ResourceDescription("CommonParameterGroupType_TableOneToOne")]
		TableOneToOne,

		/// <summary>
		/// Таблица 1 ко многим
		/// </summary>
		[EnumMember, ResourceDescription("CommonParameterGroupType_TableOneToMany")]
		TableOneToMany,

		/// <summary>
		/// Иерархическая таблица
		/// </summary>
		[EnumMember, ResourceDescription("CommonParameterGroupType_HierarchyTable")]
		HierarchyTable,

		/// <summary>
		/// Связь объектов
		/// </summary>
		[EnumMember, ResourceDescription("CommonParameterGroupType_Link")]
		Link,

		/// <summary>
		/// Общая таблица 1 к 1
		/// </summary>
		[EnumMember, ResourceDescription("CommonParameterGroupType_CommonTableOneToOne")]
		CommonTableOneToOne,
	}
}
