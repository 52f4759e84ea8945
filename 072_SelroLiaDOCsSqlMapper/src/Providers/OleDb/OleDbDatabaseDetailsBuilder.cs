/*
 * Builds details with no version and offset never supported; trailing empty rows are flagged only
 * for xlsx and xls files.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
	internal static class OleDbDatabaseDetailsBuilder
	{
		public static DatabaseDetails Create(ConnectionParameters parameters, QueryExecutor executor)
		{
			bool tableEndsEmptyRows = parameters.FileExtension == "xlsx" || parameters.FileExtension == "xls";
			return new OleDbDatabaseDetails(null, tableEndsEmptyRows, false);
		}
	}
}
