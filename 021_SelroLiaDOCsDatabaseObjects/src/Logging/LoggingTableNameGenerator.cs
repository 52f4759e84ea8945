/*
 * Finds a free name for a data-change log table. The master table name gets an "LD_" prefix,
 * shaped by PrepareTableName, and while that name is taken, numbered suffixes are tried: for
 * example "LD_Orders", then "LD_Orders_1", then "LD_Orders_2". The loop ends only when a free name
 * is found. A blank master name yields an empty string, and any log type other than LogDataChange
 * throws.
 */
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class LoggingTableNameGenerator
	{
		public static string GetAvaliableTableName(LoggingType logType, string masterTableName, DatabaseGateway database)
		{
			if(string.IsNullOrWhiteSpace(masterTableName))
				return "";

			string prefix;
			TableType tableType;
			if (logType == LoggingType.LogDataChange)
			{
				prefix = "LD_";
				tableType = TableType.LogDataChange;
			}
			else
			{
				throw new System.ArgumentOutOfRangeException($"logType = {logType}");
			}

			int counter = 0;
			string prefixedTableName =  database.PrepareTableName(prefix + masterTableName, string.Empty);
			string tableName = prefixedTableName;
			while (true)
			{
				counter++;
				if (!database.NamePickup.IsTableNameOccupied(tableName, 0, tableType))
					break;

				tableName = database.PrepareTableName(prefixedTableName, $"_{counter}");
			}
			return tableName;
		}
	}
}
