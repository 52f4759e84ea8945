/*
 * Rebuilds a column's default constraint under a new name on SQL Server databases. The caller
 * supplies the table, column, new constraint name and default value. Run drops the current default
 * and adds the new one in a single batch. On other database servers it does nothing.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Toolkit;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Переименовывает ограничение по умолчанию.
	/// </summary>
	public class RenameDefaultConstraintAction : SetupAction
	{
		public RenameDefaultConstraintAction(string tableName, string fieldName, string newConstraintName, string defaultValue)
		{
			TableName = tableName;
			FieldName = fieldName;
			NewConstraintName = newConstraintName;
			DefaultValue = defaultValue;
		}

		public string TableName { get; private set; }
		public string FieldName { get; private set; }

		public string NewConstraintName { get; private set; }

		public string DefaultValue { get; private set; }

		protected override void Run(DatabaseSession session)
		{
			// On any server type other than SQL Server the action exits without changing anything.
			if (Database.DatabaseServer != Common.DatabaseServerType.SqlServer)
				return;

			var batch = new Batch(Database);
			// The drop must come before the add because SQL Server allows only one default
			// constraint per column. The default value is not read from the database, so the
			// caller must pass the same value to keep the column's behaviour unchanged.
			batch.AddQuery(new DropDefaultConstraintQueryBuilder(TableName, FieldName, Database));
			batch.AddQuery(new AddDefaultConstraintQueryBuilder(TableName, FieldName, NewConstraintName, DefaultValue, Database));

			batch.Execute();
		}

		public override string ActionComment => string.Format(Texts.RenameDefaultConstraintAction, FieldName, TableName);

		public override bool Visible => false;
	}
}
