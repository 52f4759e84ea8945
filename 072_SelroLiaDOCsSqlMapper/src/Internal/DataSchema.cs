/*
 * Upper-case schema column names, such as TABLE_NAME, for column, table and view listings. Member
 * order differs between the enums: OWNER is first in Tables and Views but last in Columns. Their
 * numeric values therefore do not line up across enums.
 */
namespace SelroLia.DOCs.SqlMapper.Internal
{
	internal static class DataSchema
	{
		public enum Columns
		{
			TABLE_CATALOG,
			TABLE_SCHEMA,
			TABLE_NAME,
			COLUMN_NAME,
			ORDINAL_POSITION,
			COLUMN_DEFAULT,
			IS_NULLABLE,
			DATA_TYPE,
			CHARACTER_MAXIMUM_LENGTH,
			CHARACTER_OCTET_LENGTH,
			NUMERIC_PRECISION,
			NUMERIC_PRECISION_RADIX,
			NUMERIC_SCALE,
			DATETIME_PRECISION,
			CHARACTER_SET_CATALOG,
			CHARACTER_SET_SCHEMA,
			CHARACTER_SET_NAME,
			COLLATION_CATALOG,
			IS_SPARSE,
			IS_COLUMN_SET,
			IS_FILESTREAM,
			OWNER,
		}

		public enum Tables
		{
			OWNER,
			TABLE_CATALOG,
			TABLE_SCHEMA,
			TABLE_NAME,
			TABLE_TYPE
		}

		public enum Views
		{
			OWNER,
			VIEW_NAME,
			TABLE_CATALOG,
			TABLE_SCHEMA,
			TABLE_NAME
		}
	}
}
