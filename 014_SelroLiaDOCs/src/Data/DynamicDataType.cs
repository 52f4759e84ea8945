/*
 * Lists the primitive element types a dynamic value can hold, plus one member for lists holding
 * more than one type.
 */
namespace SelroLia.DOCs.Data
{
	public enum DynamicDataType
	{
		Boolean,
		Char,
		SByte,
		Byte,
		Int16,
		UInt16,
		Int32,
		UInt32,
		Int64,
		UInt64,
		Single,
		Double,
		Decimal,
		String,
		DateTime,
		TimeSpan,
		Guid,
		ListOfMoreThanOneTypes,
	}
}
