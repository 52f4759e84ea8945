/*
 * Drops every non-primary-key index on the logging tables. These tables are the data-log tables
 * whose table descriptions report that they exist, plus three fixed table names. The summary of
 * all database indexes is read once and then filtered separately for each table.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System.Linq;

	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Caches;
	using SelroLia.DOCs.Database.Structure;
	using SelroLia.DOCs.DatabaseObjects.Logging;
	using SelroLia.DOCs.DatabaseToolkit;
	using SelroLia.DOCs.DatabaseToolkit.Helpers;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public class DropLoggingTablesIndexesAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			// Primary key indexes are left out here, so they are never dropped.
			var allDatabaseIndexes = IndexesToolkit.GetDatabaseIndexesSummary(Database, null).Where(index => !index.IsPK).ToList();

			var dataLogTables = DataLogTableDescriptionReader.GetTableDescriptions(Database, false)
				.Where(tableDescription => tableDescription.DataLogTableExists)
				.Select(tableDescription => tableDescription.DataLogTableName)
				.Concat(new[] { "FilesHistory", "ParameterGroupsLog", "SessionsLog" })
				.ToList();

			foreach (var tableName in dataLogTables)
				DisableTableIndexes(tableName, allDatabaseIndexes);
		}
		
		private void DisableTableIndexes(string tableName, System.Collections.Generic.List<ToolkitIndexInformation> allDatabaseIndexes)
		{
			// The three fixed names are not checked earlier, so a table missing from the database
			// is skipped here.
			if (!TableExistCache.Instance.CheckTableExists(Database, tableName)) 
				return;

			var fullTableName = Database.Naming.GetTableName(tableName);

			// An index matches by either the plain name or the naming-convention name, compared
			// ignoring case, so it is found whichever of these two forms the summary records.
			var indexes = allDatabaseIndexes.Where(index =>
					tableName.Equals(index.TableName, System.StringComparison.OrdinalIgnoreCase) || fullTableName.Equals(index.TableName, System.StringComparison.OrdinalIgnoreCase))
				.ToList();

			// Each drop uses the table name as recorded in the index summary and passes the
			// index's unique flag along.
			foreach (var index in indexes)
				new DropIndexQueryBuilder(index.TableName, index.IndexName, index.IsUnique, Database).ExecuteNonQuery();
		}
		
		public override bool Visible => true;

		public override string Name => Strings.Texts.DeleteLoggingTablesIndexesAction;

		public override string ActionComment => Name;
	}
}
