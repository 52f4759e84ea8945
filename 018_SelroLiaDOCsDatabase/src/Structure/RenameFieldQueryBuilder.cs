/*
 * Builds a column-rename statement for each server, optionally guarded by a check that the old
 * column exists. Unquote first strips the quoting from names, and Literal doubles single quotes
 * wherever a name sits inside a string literal. SQL Server uses sp_rename. PostgreSQL and Oracle
 * use ALTER TABLE ... RENAME COLUMN, wrapped in a DO block or an anonymous PL/SQL block when the
 * check is on.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Renames a column of a table. The table and column names may be given plain or already
	/// quoted for the server.
	/// </summary>
	public class RenameFieldQueryBuilder : StructureQuery
	{
		public RenameFieldQueryBuilder(string tableName, string fieldName, string newFieldName, DatabaseGateway database) : base(database)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));
			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException(nameof(fieldName));
			if (string.IsNullOrEmpty(newFieldName))
				throw new ArgumentNullException(nameof(newFieldName));

			TableName = tableName;
			FieldName = fieldName;
			NewFieldName = newFieldName;
		}

		public string TableName { get; }

		public string FieldName { get; }

		public string NewFieldName { get; }

		/// <summary>
		/// When set, the rename runs only if the table has the old column.
		/// </summary>
		public bool SkipRenameIfNotExists { get; set; }

		/// <summary>
		/// Doubles single quotes so a value fits inside a SQL string literal; for example, a'b
		/// becomes a''b.
		/// </summary>
		private static string Literal(string value) => value.Replace("'", "''");

		/// <summary>
		/// Trims whitespace first, then brackets and double quotes from both ends; for example, '
		/// [Title] ' gives Title. RenameIndexQueryBuilder uses it too.
		/// </summary>
		internal static string Unquote(string name) => name.Trim().Trim('[', ']', '"');

		public override void GetSqlText(StringBuilder builder)
		{
			// COL_LENGTH returns NULL for a missing column, so this IF prefix makes the EXEC that
			// follows run only when the old column exists.
			if (SkipRenameIfNotExists)
				builder.AppendFormat("IF COL_LENGTH(N'[{0}].[{1}]', N'{2}') IS NOT NULL ",
					Literal(Unquote(Database.Schema)), Literal(Unquote(Database.GetTableNameOnly(TableName))), Literal(Unquote(FieldName)));
			builder.AppendFormat("EXEC sp_rename N'[{0}].[{1}].[{2}]', N'{3}', N'COLUMN'",
				Unquote(Database.Schema), Unquote(Database.GetTableNameOnly(TableName)), Unquote(FieldName), Unquote(NewFieldName));
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			if (SkipRenameIfNotExists)
			{
				builder.AppendLine("DO $$ BEGIN");
				builder.AppendFormat("IF EXISTS(SELECT column_name FROM information_schema.columns WHERE table_schema = '{0}' AND table_name = '{1}' AND column_name = '{2}') THEN",
					Literal(Unquote(Database.Schema)), Literal(Unquote(Database.GetTableNameOnly(TableName))), Literal(Unquote(FieldName)));
				builder.AppendLine();
			}
			builder.AppendFormat("ALTER TABLE {0} RENAME COLUMN {1} TO {2}",
				Table(Unquote(Database.GetTableNameOnly(TableName))), Field(Unquote(FieldName)), Field(Unquote(NewFieldName)));
			// The closing semicolon and END IF; END $$ are added only when the DO block was opened
			// above.
			if (SkipRenameIfNotExists)
			{
				builder.AppendLine(";");
				builder.Append("END IF; END $$");
			}
		}

		public override void GetOracleText(StringBuilder builder)
		{
			if (SkipRenameIfNotExists)
			{
				// The rename runs through EXECUTE IMMEDIATE only when the column is found.
				var rename = string.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {2}",
					Table(Unquote(Database.GetTableNameOnly(TableName))), Field(Unquote(FieldName)), Field(Unquote(NewFieldName)));
				// ALTER TABLE cannot stand directly in a PL/SQL block, so the rename runs as
				// dynamic SQL. Its text goes through Literal because it sits inside a quoted
				// string.
				builder.AppendFormat("DECLARE n NUMBER; BEGIN SELECT COUNT(*) INTO n FROM USER_TAB_COLUMNS WHERE TABLE_NAME = '{0}' AND COLUMN_NAME = '{1}'; IF n > 0 THEN EXECUTE IMMEDIATE '{2}'; END IF; END;",
					Literal(Unquote(Database.GetTableNameOnly(TableName))), Literal(Unquote(FieldName)), Literal(rename));
				return;
			}
			builder.AppendFormat("ALTER TABLE {0} RENAME COLUMN {1} TO {2}",
				Table(Unquote(Database.GetTableNameOnly(TableName))), Field(Unquote(FieldName)), Field(Unquote(NewFieldName)));
		}
	}
}
