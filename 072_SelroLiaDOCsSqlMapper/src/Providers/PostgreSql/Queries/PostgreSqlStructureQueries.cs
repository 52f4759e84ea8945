/*
 * Builds PostgreSQL statements that check, create, drop and measure schema objects, and queries
 * over sets of values. The existence queries read information_schema or pg_indexes and return
 * COUNT(*) cast to int. Object names in their conditions pass through
 * ParameterProcessing.ConstructString as string values, with the schema taken from the name or
 * else current_schema(). DDL statements put names straight into the text and use IF EXISTS or IF
 * NOT EXISTS. Table creation, index creation and the value-set queries plug PostgreSQL field
 * classes into shared base builders.
 */
using System;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	// Запросы структуры и существования объектов для PostgreSQL. Имена объектов в условиях
	// передаются значениями (параметрами), без кавычек имени; схема - текущая (current_schema()),
	// если в имени не указана другая.

	internal static class PostgreSqlNames
	{
		/// <summary>
		/// Имя объекта без схемы и кавычек.
		/// </summary>
		public static string ClearName(Database database, string name) => database.Naming.GetClearName(name);

		/// <summary>
		/// Условие схемы: указанная в имени схема или текущая.
		/// </summary>
		public static void AppendSchemaTerm(StringBuilder builder, Database database, SqlContext context, string column, string name)
		{
			// Only the first dot counts, so for "sales"."orders" the schema is sales once double
			// quotes and square brackets are trimmed from its ends. A name with no dot, or one
			// that starts with a dot, gives current_schema().
			var dot = name.IndexOf('.');
			builder.Append(column).Append(" = ");
			if (dot > 0)
				builder.Append(ParameterProcessing.ConstructString(database, context, name.Substring(0, dot).Trim('"', '[', ']')));
			else
				builder.Append("current_schema()");
		}
	}

	internal sealed class PostgreSqlExistsTableQuery : ExistsTableQuery
	{
		public PostgreSqlExistsTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// COUNT(*) is bigint in PostgreSQL, and the ::int cast makes the result an int.
			// Restricting to BASE TABLE keeps views and other relation kinds listed in
			// information_schema.tables from counting.
			builder.Append("SELECT COUNT(*)::int FROM information_schema.tables WHERE table_type = 'BASE TABLE' AND ");
			PostgreSqlNames.AppendSchemaTerm(builder, Database, context, "table_schema", TableName);
			// The cleared name is compared as a string value against the catalog column, not
			// written as an identifier.
			builder.Append(" AND table_name = ").Append(ParameterProcessing.ConstructString(Database, context, PostgreSqlNames.ClearName(Database, TableName)));
		}
	}

	internal sealed class PostgreSqlExistsViewQuery : ExistsViewQuery
	{
		public PostgreSqlExistsViewQuery(Database database, string viewName) : base(database, viewName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append("SELECT COUNT(*)::int FROM information_schema.views WHERE ");
			PostgreSqlNames.AppendSchemaTerm(builder, Database, context, "table_schema", ViewName);
			builder.Append(" AND table_name = ").Append(ParameterProcessing.ConstructString(Database, context, PostgreSqlNames.ClearName(Database, ViewName)));
		}
	}

	internal sealed class PostgreSqlExistsSchemaQuery : ExistsSchemaQuery
	{
		public PostgreSqlExistsSchemaQuery(Database database, string schemaName) : base(database, schemaName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// Only the cleared name is compared, and no schema term is added because the name
			// itself is the schema.
			builder.Append("SELECT COUNT(*)::int FROM information_schema.schemata WHERE schema_name = ")
				.Append(ParameterProcessing.ConstructString(Database, context, PostgreSqlNames.ClearName(Database, SchemaName)));
		}
	}

	internal sealed class PostgreSqlExistsSchemaItemQuery : ExistsSchemaItemQuery
	{
		public PostgreSqlExistsSchemaItemQuery(Database database, SchemaItems type, string name) : base(database, type, name)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// Both supported kinds search only current_schema(); no schema written in Name is used
			// for the lookup.
			var name = ParameterProcessing.ConstructString(Database, context, PostgreSqlNames.ClearName(Database, Name));
			switch (Type)
			{
				case SchemaItems.Index:
					builder.Append("SELECT COUNT(*)::int FROM pg_indexes WHERE schemaname = current_schema() AND indexname = ").Append(name);
					break;
				case SchemaItems.UserTable:
					builder.Append("SELECT COUNT(*)::int FROM information_schema.tables WHERE table_type = 'BASE TABLE' AND table_schema = current_schema() AND table_name = ").Append(name);
					break;
				// Any other SchemaItems value throws NotSupportedException carrying the enum name.
				default:
					throw new NotSupportedException(Type.ToString());
			}
		}
	}

	internal sealed class PostgreSqlCreateSchemaQuery : CreateSchemaQuery
	{
		public PostgreSqlCreateSchemaQuery(Database database, string schemaName) : base(database, schemaName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// Identifiers cannot be bound as parameters in DDL, so the schema name is written into
			// the text through Naming.GetName. IF NOT EXISTS makes a repeated call succeed.
			builder.Append("CREATE SCHEMA IF NOT EXISTS ").Append(Database.Naming.GetName(SchemaName));
		}
	}

	internal sealed class PostgreSqlDropTableQuery : DropTableQuery
	{
		public PostgreSqlDropTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// IF EXISTS turns dropping a missing table into a no-op instead of an error, and
			// TableName is written as given.
			builder.Append("DROP TABLE IF EXISTS ").Append(TableName);
		}
	}

	internal sealed class PostgreSqlDropViewQuery : DropViewQuery
	{
		public PostgreSqlDropViewQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// As with tables, a missing view is not an error.
			builder.Append("DROP VIEW IF EXISTS ").Append(TableName);
		}
	}

	internal sealed class PostgreSqlTableSizeQuery : TableSizeQuery
	{
		public PostgreSqlTableSizeQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// pg_total_relation_size counts the table together with its indexes and TOAST data.
			// The name is sent as a string and cast to regclass, so it resolves as an identifier
			// would in SQL text, and an unknown table raises an error instead of returning null.
			builder.Append("SELECT pg_total_relation_size(")
				.Append(ParameterProcessing.ConstructString(Database, context, TableName))
				.Append("::regclass)");
		}
	}

	internal sealed class PostgreSqlCreateTableQuery : CreateTableQuery
	{
		public PostgreSqlCreateTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		/// <summary>
		/// The three factories let the shared builder in CreateTableQuery emit PostgreSQL-specific
		/// identity, column and primary key text.
		/// </summary>
		protected override IdentityField CreateIdentityField(string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue)
			=> new PostgreSqlIdentityField(Database, name, sequenceName, type, increment, minValue, maxValue);

		protected override ModifyingField CreateModifyingField(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
			=> new PostgreSqlModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);

		protected override PrimaryKeyField CreateSetPrimaryKey(string keyName, string[] fields)
			=> new PostgreSqlPrimaryKeyField(keyName, fields);

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// BuildSqlWithoutLastComma throws when neither an identity field nor a column was
			// added.
			builder.Append("CREATE TABLE ").Append(TableName);
			BuildSqlWithoutLastComma(builder);
		}
	}

	internal sealed class PostgreSqlCreateIndexQuery : CreateIndexQuery
	{
		public PostgreSqlCreateIndexQuery(Database database, string tableName, string indexName) : base(database, tableName, indexName)
		{
		}

		protected override IndexField CreateIndexField(string name, SortOrder sortOrder, bool nullsLast)
			=> new PostgreSqlIndexField(name, sortOrder, nullsLast);

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// An index with no key columns cannot be written, so the check throws before any text
			// is appended.
			if (_fields.Count == 0)
				throw new InvalidOperationException("Empty index fields");

			builder.Append("CREATE");
			if (Unique)
				builder.Append(" UNIQUE");
			// IF NOT EXISTS skips creation whenever an index of that name already exists, even if
			// its definition differs.
			builder.Append(" INDEX IF NOT EXISTS ").Append(IndexName).Append(" ON ").Append(TableName).Append(" (\r\n    ");

			// For example, fields a and b with Unique set give CREATE UNIQUE INDEX IF NOT EXISTS
			// ix ON t (\r\n    a, b), with each field's text coming from its own BuildSql.
			for (int i = 0; i < _fields.Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				_fields[i].BuildSql(builder);
			}
			builder.Append(')');

			// Included columns are joined as given after the key list. They are stored in the
			// index but are not part of the key, so they do not affect uniqueness.
			if (_includingFields.Count > 0)
				builder.Append(" INCLUDE (").Append(string.Join(", ", _includingFields)).Append(')');
		}
	}

	/// <summary>
	/// Набор значений как таблица: SELECT * FROM (VALUES ...) AS имя (поля).
	/// </summary>
	internal sealed class PostgreSqlConstSelectQuery : ConstSelectQuery
	{
		public PostgreSqlConstSelectQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			// Rows startIndex through startIndex + packetSize - 1 become a VALUES list. The column
			// names listed after the alias make the result read as a table named tableName, e.g.
			// SELECT * FROM (VALUES ...) AS v (id, name).
			builder.Append("SELECT * FROM (\r\n");
			QueryParts.BuildValuesWithType(builder, Database, _fields, startIndex, packetSize);
			builder.Append("\r\n) AS ").Append(tableName).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(')');
		}
	}

	/// <summary>
	/// Удаление строк, совпадающих по всем полям с одной из строк набора:
	/// DELETE FROM таблица WHERE (поля) IN (VALUES ...).
	/// </summary>
	internal sealed class PostgreSqlMultiDeleteQuery : MultiDeleteQuery
	{
		public PostgreSqlMultiDeleteQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
		{
			// packetCount full packets of packetSize rows come first, each ended with ";" and
			// blank lines, then one more block takes the rest. Example: rowCount 1200, packetSize
			// 500 and packetCount 2 give rows 0-499, 500-999 and 1000-1199. If packetCount *
			// packetSize equals rowCount, the last block gets a size of zero.
			int startIndex = 0;
			for (int i = 0; i < packetCount; i++)
			{
				BuildBlock(builder, context, startIndex, packetSize, tableName);
				builder.Append(";\r\n\r\n");
				startIndex += packetSize;
			}

			BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
		}

		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			AppendQueryName(builder);
			// The row-value IN compares all listed fields at once. A set row with a NULL in any
			// field matches nothing, because NULL never compares equal.
			builder.Append("DELETE FROM ").Append(TableName).Append("\r\nWHERE (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(") IN (\r\n");
			QueryParts.BuildValuesWithType(builder, Database, _fields, startIndex, packetSize);
			builder.Append(')');
		}
	}
}
