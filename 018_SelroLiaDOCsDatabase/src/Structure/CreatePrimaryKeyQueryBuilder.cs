/*
 * Emits ALTER TABLE ... ADD CONSTRAINT ... PRIMARY KEY text for SQL Server, PostgreSQL and Oracle
 * from one set of checked inputs. Create validates the arguments and copies the columns. Each
 * platform override then formats the table name through the gateway's naming and the columns
 * through FieldList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Adds a primary key constraint over the given columns, in their order; on SQL Server the key
	/// is the table's clustered index.
	/// </summary>
	public class CreatePrimaryKeyQueryBuilder : StructureQuery
	{
		private CreatePrimaryKeyQueryBuilder(DatabaseGateway database, string tableName, string primaryKeyName, IReadOnlyList<string> fields)
			: base(database)
		{
			TableName = tableName;
			PrimaryKeyName = primaryKeyName;
			Fields = fields;
		}

		/// <summary>
		/// This factory is the only way to construct the builder. It copies fields into a list, so
		/// later changes to the source sequence do not reach the statement, and it rejects a null
		/// or empty sequence.
		/// </summary>
		public static CreatePrimaryKeyQueryBuilder Create(DatabaseGateway database, string tableName, string primaryKeyName, IEnumerable<string> fields)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));
			if (string.IsNullOrEmpty(primaryKeyName))
				throw new ArgumentNullException(nameof(primaryKeyName));

			var fieldList = fields?.ToList();
			if (fieldList == null || fieldList.Count == 0)
				throw new ArgumentException("A primary key needs at least one column.", nameof(fields));

			return new CreatePrimaryKeyQueryBuilder(database, tableName, primaryKeyName, fieldList);
		}

		public string TableName { get; }

		public string PrimaryKeyName { get; }

		public IReadOnlyList<string> Fields { get; }

		/// <summary>
		/// Each column goes through Field and the results are joined with a comma and space. The
		/// columns keep the order given, and that order becomes the key's column order.
		/// </summary>
		private string FieldList => string.Join(", ", Fields.Select(Field));

		public override void GetSqlText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT [{1}] PRIMARY KEY CLUSTERED ({2})",
				Database.Naming.GetTableName(TableName), PrimaryKeyName, FieldList);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY ({2})",
				Database.Naming.GetTableName(TableName), PrimaryKeyName, FieldList);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY ({2})",
				Database.Naming.GetTableName(TableName), PrimaryKeyName, FieldList);
		}
	}
}
