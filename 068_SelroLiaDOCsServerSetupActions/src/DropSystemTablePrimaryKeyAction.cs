/*
 * Drops the primary key of one system table. The table can be given as a SystemTables value, which
 * is turned into its string name, or as a non-empty string. Run reads the table's structure and
 * throws if it is not found. It also throws when CheckTableExistence is set and the table is
 * missing, and otherwise deletes the primary key named in that structure.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Caches;
	using SelroLia.DOCs.Database.Structure;
	using SelroLia.DOCs.DatabaseObjects;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.DatabaseToolkit.Helpers;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;
	using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

	public class DropSystemTablePrimaryKeyAction : SetupAction
	{
		private readonly string _tableName;
		private readonly string _tableCategory;

		public DropSystemTablePrimaryKeyAction(SystemTables table)
			: this(table.EnumToString())
		{
			// This runs after the chained constructor, so the category read from the enum value
			// replaces the one that constructor read from the string name.
			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
		}

		public DropSystemTablePrimaryKeyAction(string table)
		{
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));

			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
			_tableName = table;
		}

		/// <summary>
		/// Defaults to false, so Run skips the existence check unless the caller sets this before
		/// Run.
		/// </summary>
		public bool CheckTableExistence { get; set; }

		public override bool Visible => false;

		protected override void Run(DatabaseSession session)
		{
			var tableInfo = TableInfoReader.Read(Database, _tableName, _tableCategory) ??
			                throw new System.InvalidOperationException($"The structure of the table '{_tableName}' is not found.");

			if (CheckTableExistence && !TableExistCache.Instance.CheckTableExists(Database, tableInfo.Name))
				throw new System.Exception(string.Format(Strings.Texts.SystemTableNotFound, tableInfo.Name));

			// The key is dropped on _tableName as it was given, while the existence check uses
			// tableInfo.Name.
			new DeletePrimaryKeyQueryBuilder(_tableName, tableInfo.PrimaryKey, Database)
				.ExecuteNonQuery();
		}


		public override string ActionComment => string.Format(Strings.Texts.DropSystemTablePrimaryKeyAction, _tableName);
	}
}
