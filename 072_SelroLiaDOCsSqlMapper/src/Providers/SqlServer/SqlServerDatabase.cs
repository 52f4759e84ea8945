/*
 * Serves as the SQL Server entry point of the mapper, with each override handing back the SQL
 * Server variant of a component the Database base class asks for. These cover the executor, schema
 * operations, value escaping, every query kind, transactions, explain plans and joins. The schema
 * name from the connection parameters is fixed at construction and decides which square-bracket
 * naming quotes identifiers. The dialect objects, parameter naming, function set and type
 * converter are shared singletons. Query objects, the schema, the escaper and transactions are
 * created fresh and given this database.
 */
namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    using System;
    using System.Data.SqlClient;

    using SelroLia.DOCs.SqlMapper.Databases;
    using SelroLia.DOCs.SqlMapper.Internal;
    using SelroLia.DOCs.SqlMapper.Namings;
    using SelroLia.DOCs.SqlMapper.Parameters;
    using SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries;
    using SelroLia.DOCs.SqlMapper.Queries;

    internal sealed class SqlServerDatabase : Database
    {
        private readonly Naming _naming;

        public SqlServerDatabase(ConnectionParameters parameters)
            : base(parameters)
        {
            // A blank schema or "dbo" (any case) uses the shared dbo naming. Any other schema gets
            // its own naming instance holding that name.
            this._naming = string.IsNullOrWhiteSpace(parameters.SchemaName) || parameters.SchemaName.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? DboSquareBracketsNaming.Instance : new NamedSquareBracketsNaming(parameters.SchemaName);
        }
        public override DatabaseProviders Provider => DatabaseProviders.SqlServer;
        public override DatabaseFunctions Functions => SqlServerDatabaseFunctions.Instance;
        /// <summary>
        /// Parameters get the "@" style naming that SqlClient commands expect.
        /// </summary>
        internal override ParameterNaming ParameterNaming => AtParameterNaming.Instance;
        internal override DataTypesConverter DataTypes => SqlServerDataTypesConverter.Instance;
        public override Naming Naming => this._naming;

        /// <summary>
        /// Each call builds a new executor from the parameters passed in, not from the ones given
        /// to the constructor.
        /// </summary>
        internal override QueryExecutor CreateExecutor(ConnectionParameters parameters)
        {
            return new SqlServerQueryExecutor(parameters);
        }

        protected override DatabaseSchema CreateSchema()
        {
            return new SqlServerDatabaseSchema(this);
        }

        protected override ValueEscapeConverter CreateEscaping()
        {
            return new SqlServerValueEscapeConverter(this);
        }

        /// <summary>
        /// The query factories below all pass this database in, so the queries pick up its naming,
        /// escaping and type converter. The base class decides when each Core method is called.
        /// </summary>
        protected override SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias)
        {
            return new SqlServerSelectQuery<TResult>(this, tableName, alias);
        }

        protected override ConstSelectQuery ConstSelectQueryCore(string tableName)
        {
            return new SqlServerConstSelectQuery(this, tableName);
        }

        protected override InsertQuery<TResult> InsertQueryCore<TResult>(string tableName)
        {
            return new SqlServerInsertQuery<TResult>(this, tableName);
        }

        protected override MultiInsertQuery<TResult> MultiInsertQueryCore<TResult>(string tableName)
        {
            return new SqlServerMultiInsertQuery<TResult>(this, tableName);
        }

        protected override BulkInsertQuery BulkInsertQueryCore(string tableName)
        {
            return new SqlServerBulkInsertQuery(this, tableName);
        }

        protected override UpdateQuery UpdateQueryCore(string tableName)
        {
            return new SqlServerUpdateQuery(this, tableName);
        }

        protected override MultiUpdateQuery MultiUpdateQueryCore(string tableName)
        {
            return new SqlServerMultiUpdateQuery(this, tableName);
        }

        protected override DeleteQuery DeleteQueryCore(string tableName)
        {
            return new SqlServerDeleteQuery(this, tableName);
        }

        protected override MultiDeleteQuery MultiDeleteQueryCore(string tableName)
        {
            return new SqlServerMultiDeleteQuery(this, tableName);
        }

        internal override DatabaseTransaction CreateTransaction(string transactionName)
        {
            return new SqlServerDatabaseTransaction(this, transactionName);
        }

        internal override ExplainQuery CreateExplainQuery(Query owner)
        {
            return new SqlServerExplainQuery(this, owner);
        }

        /// <summary>
        /// Joins are tied to the query that owns them, not to the database directly.
        /// </summary>
        internal override Join CreateJoin(Query owner, string tableName, string alias)
        {
            return new SqlServerJoin(owner, tableName, alias);
        }

        /// <summary>
        /// The base pools are cleared first, then every SqlClient connection pool in the process is
        /// emptied.
        /// </summary>
        public override void ClearAllPools()
        {
            base.ClearAllPools();
            SqlConnection.ClearAllPools();
        }
    }
}
