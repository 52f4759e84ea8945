/*
 * Provides the PostgreSQL implementation of Database as a set of factory overrides. The base class
 * calls these to get PostgreSQL-specific query builders, schema, escaping, executor, transactions,
 * explain queries and joins. Most factories receive this instance, while joins receive their owner
 * query instead. The only state of its own is the table naming, chosen once from the schema name.
 * Functions, parameter naming and data types come from shared singletons, so every instance uses
 * the same objects.
 */
using System;

using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	#region Class PostgreSqlDatabase

	internal sealed class PostgreSqlDatabase : Database
	{
		#region Fields

		/// <summary>
		/// Set once in the constructor, so the Naming property returns the same object for the
		/// whole life of the instance.
		/// </summary>
		private readonly Naming _naming;
		#endregion

		#region Constructors

		public PostgreSqlDatabase(ConnectionParameters parameters)
			: base(parameters)
		{
			// An empty or whitespace schema, or "dbo" in any case, uses the shared
			// DboQuotesBracketsNaming instance; any other name gets its own
			// NamedQuotesBracketsNaming. The cast gives both branches the common type Naming.
			_naming = string.IsNullOrWhiteSpace(parameters.SchemaName) || parameters.SchemaName.Equals("dbo", StringComparison.OrdinalIgnoreCase)
				? (Naming)DboQuotesBracketsNaming.Instance
				: new NamedQuotesBracketsNaming(parameters.SchemaName);
		}

		#endregion
		#region Override Properties

		public override DatabaseProviders Provider => DatabaseProviders.PostgreSql;

		public override DatabaseFunctions Functions => PostgreSqlDatabaseFunctions.Instance;

		internal override ParameterNaming ParameterNaming => AtParameterNaming.Instance;

		internal override DataTypesConverter DataTypes => PostgreSqlDataTypesConverter.Instance;

		public override Naming Naming => _naming;
		#endregion

		#region Override Methods

		/// <summary>
		/// Uses the parameters passed in here, not necessarily those given to the constructor.
		/// </summary>
		internal override QueryExecutor CreateExecutor(ConnectionParameters parameters)
		{
			return new PostgreSqlQueryExecutor(parameters);
		}

		protected override DatabaseSchema CreateSchema()
		{
			return new PostgreSqlDatabaseSchema(this);
		}

		protected override ValueEscapeConverter CreateEscaping()
		{
			return new PostgreSqlValueEscapeConverter(this);
		}

		protected override SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias)
		{
			return new PostgreSqlSelectQuery<TResult>(this, tableName, alias);
		}

		protected override ConstSelectQuery ConstSelectQueryCore(string tableName)
		{
			return new PostgreSqlConstSelectQuery(this, tableName);
		}

		protected override InsertQuery<TResult> InsertQueryCore<TResult>(string tableName)
		{
			return new PostgreSqlInsertQuery<TResult>(this, tableName);
		}

		protected override MultiInsertQuery<TResult> MultiInsertQueryCore<TResult>(string tableName)
		{
			return new PostgreSqlMultiInsertQuery<TResult>(this, tableName);
		}

		protected override BulkInsertQuery BulkInsertQueryCore(string tableName)
		{
			return new PostgreSqlBulkInsertQuery(this, tableName);
		}

		protected override UpdateQuery UpdateQueryCore(string tableName)
		{
			return new PostgreSqlUpdateQuery(this, tableName);
		}

		protected override MultiUpdateQuery MultiUpdateQueryCore(string tableName)
		{
			return new PostgreSqlMultiUpdateQuery(this, tableName);
		}

		protected override DeleteQuery DeleteQueryCore(string tableName)
		{
			return new PostgreSqlDeleteQuery(this, tableName);
		}

		protected override MultiDeleteQuery MultiDeleteQueryCore(string tableName)
		{
			return new PostgreSqlMultiDeleteQuery(this, tableName);
		}

		internal override DatabaseTransaction CreateTransaction(string transactionName)
		{
			return new PostgreSqlDatabaseTransaction(this, transactionName);
		}

		internal override ExplainQuery CreateExplainQuery(Query owner)
		{
			return new PostgreSqlExplainQuery(this, owner);
		}

		/// <summary>
		/// The join is tied to the query that owns it rather than to this database.
		/// </summary>
		internal override Join CreateJoin(Query owner, string tableName, string alias)
		{
			return new PostgreSqlJoin(owner, tableName, alias);
		}

		/// <summary>
		/// The base pools are cleared first, then every Npgsql pool in the process, including pools
		/// opened by other Database instances.
		/// </summary>
		public override void ClearAllPools()
		{
			base.ClearAllPools();
			NpgsqlConnection.ClearAllPools();
		}
		#endregion
	}

	#endregion
}
