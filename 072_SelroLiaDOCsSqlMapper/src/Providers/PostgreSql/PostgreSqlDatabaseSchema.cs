/*
 * Maps the DatabaseSchema hooks onto PostgreSQL query classes for schemas, tables, views, indexes,
 * existence checks and table size. Each factory passes along the Database held by the base class
 * together with the names it received, and returns a new query object on every call. Most members
 * are protected Core overrides that the base invokes, while ExistsItemQuery and InfoQuery are
 * public overrides that callers use directly. The class keeps no state beyond what the base
 * stores.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	#region Class PostgreSqlDatabaseSchema

	internal sealed class PostgreSqlDatabaseSchema : DatabaseSchema
	{
		/// <summary>
		/// The base keeps this database and exposes it through the Database property, which every
		/// factory below passes on.
		/// </summary>
		public PostgreSqlDatabaseSchema(Database database)
			: base(database)
		{
		}

		protected override CreateSchemaQuery CreateSchemaQueryCore(string schemaName)
		{
			return new PostgreSqlCreateSchemaQuery(Database, schemaName);
		}

		protected override CreateTableQuery CreateTableQueryCore(string tableName)
		{
			return new PostgreSqlCreateTableQuery(Database, tableName);
		}

		protected override AlterTableQuery AlterTableQueryCore(string tableName)
		{
			return new PostgreSqlAlterTableQuery(Database, tableName);
		}

		protected override DropTableQuery DropTableQueryCore(string tableName)
		{
			return new PostgreSqlDropTableQuery(Database, tableName);
		}

		protected override CreateIndexQuery CreateIndexQueryCore(string tableName, string indexName)
		{
			return new PostgreSqlCreateIndexQuery(Database, tableName, indexName);
		}

		protected override ExistsSchemaQuery ExistsSchemaQueryCore(string schemaName)
		{
			return new PostgreSqlExistsSchemaQuery(Database, schemaName);
		}

		protected override ExistsTableQuery ExistsTableQueryCore(string tableName)
		{
			return new PostgreSqlExistsTableQuery(Database, tableName);
		}

		protected override TableSizeQuery TableSizeQueryCore(string tableName)
		{
			return new PostgreSqlTableSizeQuery(Database, tableName);
		}

		/// <summary>
		/// The kind of schema item and its name are passed through unchanged; this factory has no
		/// Core wrapper.
		/// </summary>
		public override ExistsSchemaItemQuery ExistsItemQuery(SchemaItems type, string name)
		{
			return new PostgreSqlExistsSchemaItemQuery(Database, type, name);
		}

		public override SchemaInfoQuery InfoQuery()
		{
			return new PostgreSqlSchemaInfoQuery(Database);
		}

		protected override DropViewQuery DropViewQueryCore(string tableName)
		{
			return new PostgreSqlDropViewQuery(Database, tableName);
		}

		protected override ExistsViewQuery ExistsViewQueryCore(string viewName)
		{
			return new PostgreSqlExistsViewQuery(Database, viewName);
		}
	}
	#endregion
}
