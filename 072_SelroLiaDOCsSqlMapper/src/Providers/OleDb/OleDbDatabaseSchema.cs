/*
 * Maps schema operations to OLE DB query classes, each built on the same Database. Tables can be
 * created, altered, dropped, indexed, sized and checked for existence, and views can be dropped.
 * Creating a schema, checking whether a schema exists and checking whether a view exists all throw
 * NotSupportedException. The schema name in OleDbDatabaseDetails is null, so schema-level creation
 * and existence checks have no target. ExistsItemQuery and InfoQuery are public overrides that
 * return new query objects directly.
 */
using System;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
	internal class OleDbDatabaseSchema : DatabaseSchema
	{
		public OleDbDatabaseSchema(Database database)
			: base(database)
		{
		}

		protected override CreateSchemaQuery CreateSchemaQueryCore(string schemaName)
		{
			throw new NotSupportedException();
		}

		protected override CreateTableQuery CreateTableQueryCore(string tableName)
		{
			return new OleDbCreateTableQuery(Database, tableName);
		}

		protected override AlterTableQuery AlterTableQueryCore(string tableName)
		{
			return new OleDbAlterTableQuery(Database, tableName);
		}

		protected override DropTableQuery DropTableQueryCore(string tableName)
		{
			return new OleDbDropTableQuery(Database, tableName);
		}

		protected override CreateIndexQuery CreateIndexQueryCore(string tableName, string indexName)
		{
			return new OleDbCreateIndexQuery(Database, tableName, indexName);
		}

		protected override ExistsSchemaQuery ExistsSchemaQueryCore(string schemaName)
		{
			throw new NotSupportedException();
		}

		protected override ExistsTableQuery ExistsTableQueryCore(string tableName)
		{
			return new OleDbExistsTableQuery(Database, tableName);
		}

		protected override TableSizeQuery TableSizeQueryCore(string tableName)
		{
			return new OleDbTableSizeQuery(Database, tableName);
		}

		public override ExistsSchemaItemQuery ExistsItemQuery(SchemaItems type, string name)
		{
			return new OleDbExistsSchemaItemQuery(Database, type, name);
		}

		public override SchemaInfoQuery InfoQuery()
		{
			return new OleDbSchemaInfoQuery(Database);
		}

		protected override DropViewQuery DropViewQueryCore(string tableName)
		{
			return new OleDbDropViewQuery(Database, tableName);
		}

		protected override ExistsViewQuery ExistsViewQueryCore(string viewName)
		{
			// Views can be dropped through OleDbDropViewQuery, but checking whether one exists is
			// not supported.
			throw new NotSupportedException();
		}
	}
}
