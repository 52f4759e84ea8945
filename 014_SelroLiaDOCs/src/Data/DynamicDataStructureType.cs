/*
 * Describes a value's shape: single, array or list, each either plain or nullable.
 */
namespace SelroLia.DOCs.Data
{
	public enum DynamicDataStructureType
	{
		Simple,
		Nullable,
		Array,
		NullableArray,
		List,
		NullableList,
	}
}
