/*
 * Adds a field to a system table, or modifies it if it already exists, using the field definition
 * from the table's .tbl resource. When modifying a non-nullable field that has a named default
 * constraint, the batch first drops that constraint, then runs the modify, then recreates the
 * constraint with the stored default value. All queued statements run together in a single Execute
 * call.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System;
	using System.Text;
	using Common;
	using Common.Extensions;
	using Database;
	using Database.Structure;
	using Database.Structure.TableModel;
	using DatabaseObjects.Queries;
	using Queries;
	using Setup;

	public class ModifySystemTableFieldAction : SetupAction
	{
		string _table;
		readonly string _fieldName;

		public ModifySystemTableFieldAction(SystemTable table, string fieldName)
		{
			_table = table.EnumToString();
			_fieldName = fieldName;
		}

		public ModifySystemTableFieldAction(string table, string fieldName)
		{
			_table = table;
			_fieldName = fieldName;
		}

		/// <summary>
		/// Resource name prefix; Run appends ".tbl" to it, so table Foo loads
		/// "Setup.Tables.Foo.tbl".
		/// </summary>
		public string Resource
		{
			get { return $"Setup.Tables.{_table}"; }
		}

		protected override void Run(DatabaseSession session)
		{
			// A null existing name means the column is missing, so the modify query is told to add
			// it rather than alter it.
			var add = FieldExistsQuery.GetExistingFieldName(_table, _fieldName, Database) == null;

			var tableInfo = TableInfo.Deserialize(Repository.GetFile(Database.DatabaseServer, Resource + ".tbl"));
			var fieldInfo = tableInfo.Fields.Find(f => f.Name == _fieldName);
			// The field must be defined in the resource, otherwise Run stops before any statement
			// is queued.
			if (fieldInfo == null)
				throw new NullReferenceException("fieldInfo");

			var batch = new Batch(Database);

			var removeConstraint = !add && !fieldInfo.Nullable && !string.IsNullOrEmpty(fieldInfo.DefaultConstraint);
			if (removeConstraint)
			{
				// The IF EXISTS guard turns the drop into a no-op when no default object with that
				// name exists.
				string dropConstraintSql =
					string.Format(
					@"IF EXISTS (SELECT * FROM dbo.sysobjects WHERE [name] = (N'{1}') AND type = 'D')
BEGIN
    ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}]
END", _table, fieldInfo.DefaultConstraint);
				batch.AddQuery(new NativeQuery(Database, dropConstraintSql));
			}

			batch.AddQuery(new ModifyFieldQueryBuilder(tableInfo, fieldInfo, Database) { Add = add });

			if (removeConstraint)
			{
				var addConstraintSql = new StringBuilder();
				addConstraintSql.AppendFormat(
					"ALTER TABLE [dbo].[{0}] ADD CONSTRAINT [{1}]",
					_table,
					fieldInfo.DefaultConstraint);
				// With no stored default value, the DEFAULT clause is left out.
				if (!string.IsNullOrEmpty(fieldInfo.DefaultValue))
				{
					addConstraintSql.AppendFormat(" DEFAULT ({0})", fieldInfo.DefaultValue);
				}

				addConstraintSql.AppendFormat("FOR [{0}]", _fieldName);

				batch.AddQuery(new NativeQuery(Database, addConstraintSql.ToString()));
			}

			batch.Execute();
		}

		public override bool Visible
		{
			get { return false; }
		}
	}
}
