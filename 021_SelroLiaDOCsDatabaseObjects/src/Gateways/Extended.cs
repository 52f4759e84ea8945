/*
 * Extension that reads a string column, returning an empty string instead of failing when a
 * nullable column holds DBNull.
 */
using System.Data;
using System.Data.Common;


namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal static class Extended
	{
		public static string GetString(this DbDataReader reader, int ordinal, bool nullable)
		{
			if (nullable && reader.IsDBNull(ordinal))
				return string.Empty;
			return reader.GetString(ordinal);
		}
	}
}
