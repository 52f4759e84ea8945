using System;
using SelroLia.DOCs.Common.Serialization;

namespace SelroLia.DOCs.Model.Search.Path.LoadOptions
{
	/// <summary>
	/// Structure loading options. Each tag identifies a stored option. Keep existing tags unchanged
	/// and give a new option the next tag, 5.
	/// </summary>
	[Serializable]
	public enum LoadOptionsParameter
	{
		/// <summary>
		/// Значение параметра является коллекцией объектов LoadFromStructureRootObjectList,
		/// где каждый LoadFromStructureRootObjectList - список родительских объектов структуры.
		/// Элементы списка указаны в том же порядке, как и в самой структуре.
		/// </summary>
		[SerializationTag(0)]
		RootObject,

		[SerializationTag(1)]
		Offset,

		[SerializationTag(2)]
		Count,

		[SerializationTag(3)]
		OnlyChildrenObjects,

		[SerializationTag(4)]
		SortField
	}
}
