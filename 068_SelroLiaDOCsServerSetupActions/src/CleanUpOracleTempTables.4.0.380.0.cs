/*
 * Drops every table whose name begins with _TT_TEMP_, issuing one drop statement per matching
 * table, but only on Oracle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Enums;
using SelroLia.DOCs.DatabaseToolkit.Items;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class CleanUpOracleTempTables : SetupAction
	{
		public override void Run()
		{
			// Any other server type leaves the database untouched.
			if (DatabaseServer != DatabaseServerType.Oracle)
			{
				return;
			}

			// Every kind of table is listed, so the prefix filter below covers them all.
			List<string> tempTables = DatabaseTablesToolkit.ReadTablesList(
				Database, ReadTablesOptions.Default);

			// string.StartsWith is case-sensitive here, so only names with the prefix in exactly
			// this case are dropped.
			tempTables = tempTables.Where(x => x.StartsWith("_TT_TEMP_")).ToList();
			foreach (string tableName in tempTables)
			{
				DropTableQueryBuilder tableQuery = new DropTableQueryBuilder(Table(tableName), Database, true, true);
				tableQuery.ExecuteNonQuery(true);
			}
		}
	}
}
