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

		internal static string Unquote(string name) => name.Trim().Trim('[', ']', '"');

		public override void GetSqlText(StringBuilder builder)
		{
			builder.AppendFormat("EXEC sp_rename N'[{0}].[{1}].[{2}]', N'{3}', N'COLUMN'",
				Unquote(Database.Schema), Unquote(Database.GetTableNameOnly(TableName)), Unquote(FieldName), Unquote(NewFieldName));
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} RENAME COLUMN {1} TO {2}",
				Table(Unquote(Database.GetTableNameOnly(TableName))), Field(Unquote(FieldName)), Field(Unquote(NewFieldName)));
		}

		public override void GetOracleText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} RENAME COLUMN {1} TO {2}",
				Table(Unquote(Database.GetTableNameOnly(TableName))), Field(Unquote(FieldName)), Field(Unquote(NewFieldName)));
		}
	}
}
