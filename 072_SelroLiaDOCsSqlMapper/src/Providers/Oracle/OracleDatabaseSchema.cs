/*
 * Maps schema-level operations onto Oracle query classes, each built around the owning database.
 * Requests to create a schema or to check whether one exists end in NotSupportedException. Tables,
 * indexes, views, existence checks, sizes and schema info each get an Oracle-specific query
 * object. The Core methods are protected hooks, while ExistsItemQuery and InfoQuery are public
 * overrides that return their query directly.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
	/// <summary>Схема базы данных Oracle.</summary>
	internal sealed class OracleDatabaseSchema : DatabaseSchema
	{
		public OracleDatabaseSchema(Database database) : base(database) {}

		protected override CreateSchemaQuery CreateSchemaQueryCore(string schemaName)
		{
			// No Oracle query class exists for creating schemas, so any such request throws here.
			throw new NotSupportedException();
		}
		protected override CreateTableQuery CreateTableQueryCore(string tableName)
		{
			return new OracleCreateTableQuery(Database, tableName);
		}
		protected override AlterTableQuery AlterTableQueryCore(string tableName)
		{
			return new OracleAlterTableQuery(Database, tableName);
		}
		protected override DropTableQuery DropTableQueryCore(string tableName)
		{
			return new OracleDropTableQuery(Database, tableName);
		}
		protected override CreateIndexQuery CreateIndexQueryCore(string tableName, string indexName)
		{
			return new OracleCreateIndexQuery(Database, tableName, indexName);
		}

		protected override ExistsSchemaQuery ExistsSchemaQueryCore(string schemaName)
		{
			// Checking whether a schema exists is unsupported in the same way, and also throws
			// NotSupportedException.
			throw new NotSupportedException();
		}
		protected override ExistsTableQuery ExistsTableQueryCore(string tableName)
		{
			return new OracleExistsTableQuery(Database, tableName);
		}
		protected override TableSizeQuery TableSizeQueryCore(string tableName)
		{
			return new OracleTableSizeQuery(Database, tableName);
		}

		public override ExistsSchemaItemQuery ExistsItemQuery(SchemaItems type, string name)
		{
			// Every SchemaItems type is handed to a single Oracle query class, which receives the
			// type along with the name.
			return new OracleExistsSchemaItemQuery(Database, type, name);
		}
		public override SchemaInfoQuery InfoQuery()
		{
			return new OracleSchemaInfoQuery(Database);
		}

		protected override DropViewQuery DropViewQueryCore(string tableName)
		{
			return new OracleDropViewQuery(Database, tableName);
		}
		protected override ExistsViewQuery ExistsViewQueryCore(string viewName)
		{
			return new OracleExistsViewQuery(Database, viewName);
		}
	}
}
