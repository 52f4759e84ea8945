/*
 * Acts as the SQL Server factory for schema and DDL queries. Each override returns a SQL Server
 * query object built with the database handed to the constructor, so naming and escaping follow
 * that database. The protected Core methods are called by the DatabaseSchema base. ExistsItemQuery
 * and InfoQuery are public overrides that callers use directly. Every call creates a new query
 * object, and none is cached.
 */
namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    using SelroLia.DOCs.SqlMapper.Databases;
    using SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries;
    using SelroLia.DOCs.SqlMapper.Queries;

    internal sealed class SqlServerDatabaseSchema : DatabaseSchema
    {
        public SqlServerDatabaseSchema(Database database) : base(database)
        {
        }

        /// <summary>
        /// Every query here gets this.Database, the instance given to the constructor, not a new
        /// connection.
        /// </summary>
        protected override CreateSchemaQuery CreateSchemaQueryCore(string schemaName)
        {
            return new SqlServerCreateSchemaQuery(this.Database, schemaName);
        }

        protected override CreateTableQuery CreateTableQueryCore(string tableName)
        {
            return new SqlServerCreateTableQuery(this.Database, tableName);
        }

        protected override AlterTableQuery AlterTableQueryCore(string tableName)
        {
            return new SqlServerAlterTableQuery(this.Database, tableName);
        }

        protected override DropTableQuery DropTableQueryCore(string tableName)
        {
            return new SqlServerDropTableQuery(this.Database, tableName);
        }

        protected override CreateIndexQuery CreateIndexQueryCore(string tableName, string indexName)
        {
            return new SqlServerCreateIndexQuery(this.Database, tableName, indexName);
        }

        protected override ExistsSchemaQuery ExistsSchemaQueryCore(string schemaName)
        {
            return new SqlServerExistsSchemaQuery(this.Database, schemaName);
        }

        protected override ExistsTableQuery ExistsTableQueryCore(string tableName)
        {
            return new SqlServerExistsTableQuery(this.Database, tableName);
        }

        protected override TableSizeQuery TableSizeQueryCore(string tableName)
        {
            return new SqlServerTableSizeQuery(this.Database, tableName);
        }

        /// <summary>
        /// The item kind is passed through, so one query class covers every SchemaItems value.
        /// </summary>
        public override ExistsSchemaItemQuery ExistsItemQuery(SchemaItems type, string name)
        {
            return new SqlServerExistsSchemaItemQuery(this.Database, type, name);
        }

        /// <summary>
        /// Takes no name, because the query describes the schema of the whole database.
        /// </summary>
        public override SchemaInfoQuery InfoQuery()
        {
            return new SqlServerSchemaInfoQuery(this.Database);
        }
        
        /// <summary>
        /// The parameter is named tableName but is passed on as the view's name.
        /// </summary>
        protected override DropViewQuery DropViewQueryCore(string tableName)
        {
            return new SqlServerDropViewQuery(this.Database, tableName);
        }

        protected override ExistsViewQuery ExistsViewQueryCore(string viewName)
        {
            return new SqlServerExistsViewQuery(this.Database, viewName);
        }

    }
}
