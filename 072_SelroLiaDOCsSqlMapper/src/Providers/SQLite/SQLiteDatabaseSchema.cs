/*
 * Acts as the factory for SQLite DDL and metadata queries. Each override returns a SQLite query
 * object bound to the owning Database, which DatabaseSchema exposes as Database. Schema-level
 * requests are refused: creating a schema or testing whether one exists throws
 * NotSupportedException. Callers using this provider therefore have to work with tables, views and
 * indexes only. Table and view names are passed to the query objects unchanged, and those objects
 * render the SQL.
 */
using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    /// <summary>An implementation of a database schema object for <see cref="SQLiteDatabase"/>.</summary>
    internal sealed class SQLiteDatabaseSchema : DatabaseSchema
    {
        public SQLiteDatabaseSchema(Database database) : base(database)
        {
        }

        protected override CreateSchemaQuery CreateSchemaQueryCore(string schemaName)
        {
            // Throws for every schemaName, including null or empty, before any SQL is built.
            throw new NotSupportedException();
        }

        protected override CreateTableQuery CreateTableQueryCore(string tableName)
        {
            return new SQLiteCreateTableQuery(Database, tableName);
        }

        protected override AlterTableQuery AlterTableQueryCore(string tableName)
        {
            return new SQLiteAlterTableQuery(Database, tableName);
        }

        protected override DropTableQuery DropTableQueryCore(string tableName)
        {
            return new SQLiteDropTableQuery(Database, tableName);
        }

        protected override CreateIndexQuery CreateIndexQueryCore(string tableName, string indexName)
        {
            return new SQLiteCreateIndexQuery(Database, tableName, indexName);
        }

        protected override ExistsSchemaQuery ExistsSchemaQueryCore(string schemaName)
        {
            // Fails in the same way as creating a schema, so the existence check cannot be used as
            // a fallback test either.
            throw new NotSupportedException();
        }

        protected override ExistsTableQuery ExistsTableQueryCore(string tableName)
        {
            return new SQLiteExistsTableQuery(Database, tableName);
        }

        protected override TableSizeQuery TableSizeQueryCore(string tableName)
        {
            return new SQLiteTableSizeQuery(Database, tableName);
        }

        /// <summary>
        /// Unlike the protected *Core methods, this is public and hands the requested item kind
        /// straight to the SQLite query.
        /// </summary>
        public override ExistsSchemaItemQuery ExistsItemQuery(SchemaItems type, string name)
        {
            return new SQLiteExistsSchemaItemQuery(Database, type, name);
        }

        /// <summary>
        /// Takes no table or schema name, so the info query covers the whole database file.
        /// </summary>
        public override SchemaInfoQuery InfoQuery()
        {
            return new SQLiteSchemaInfoQuery(Database);
        }

        protected override DropViewQuery DropViewQueryCore(string tableName)
        {
            return new SQLiteDropViewQuery(Database, tableName);
        }

        protected override ExistsViewQuery ExistsViewQueryCore(string viewName)
        {
            return new SQLiteExistsViewQuery(Database, viewName);
        }
    }
}
