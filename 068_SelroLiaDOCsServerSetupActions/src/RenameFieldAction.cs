/*
 * Renames one column of one table through a rename query builder. When SkipRenameIfNotExists is
 * set, the action first checks the column-existence cache and does nothing if the rename cannot or
 * need not happen. That makes the action safe to run again.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Переименовывает поле.
	/// </summary>
	public class RenameFieldAction : SetupAction
	{
		/// <summary>
		/// A single cache instance is shared by every instance of this action.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		public RenameFieldAction(string tableName, string oldFieldName, string newFieldName, bool skipRenameIfNotExists)
		{
			TableName = tableName;
			OldFieldName = oldFieldName;
			NewFieldName = newFieldName;
			SkipRenameIfNotExists = skipRenameIfNotExists;
		}

		public string OldFieldName { get; private set; }
		public string NewFieldName { get; private set; }
		public string TableName { get; private set; }

		public bool SkipRenameIfNotExists { get; private set; }

		protected override void Run(DatabaseSession session)
		{
			// The rename is skipped when the old column is missing or the new column already
			// exists. For example, on a second run the old column is gone, so the action returns
			// early. When the flag is false, no check is made here.
			if (SkipRenameIfNotExists && (!_columnsCache.CheckColumnExists(Database, TableName, OldFieldName) || _columnsCache.CheckColumnExists(Database, TableName, NewFieldName)))
				return;

			// The same flag is passed to the builder, so with the flag off the rename runs
			// unconditionally.
			var renameQuery = new RenameFieldQueryBuilder(TableName, OldFieldName, NewFieldName, Database) { SkipRenameIfNotExists = SkipRenameIfNotExists };

			renameQuery.ExecuteNonQuery();
		}

		public override string ActionComment => string.Format(Texts.RenameFieldAction, TableName, OldFieldName, NewFieldName);

		public override bool Visible => false;
	}
}
