/*
 * Lists the value kinds of preprocessor array items and, in TypeName, a lowercase text name for
 * each. Both hold the same eight kinds in the same order.
 */
namespace SelroLia.DOCs.Common.PreprocessorArrays
{
	public enum ItemType
	{
		String,
		Bool,
		Int,
		Long,
		Double,
		Decimal,
		DateTime,
		Version,
	}

	public static class TypeName
	{
		internal const string String = "string";
		internal const string Bool = "bool";
		internal const string Int = "int";
		internal const string Long = "long";
		internal const string Double = "double";
		internal const string Decimal = "decimal";
		internal const string DateTime = "datetime";
		internal const string Version = "version";
	}
}
