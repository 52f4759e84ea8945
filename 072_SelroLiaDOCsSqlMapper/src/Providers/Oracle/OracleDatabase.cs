/*
 * Oracle version of the Database abstraction. It acts as a factory: each request for a query,
 * schema, escaping, transaction, join or explain object gets the Oracle-specific class, built
 * around this instance. Names are quoted through a naming object tied to the schema chosen at
 * construction, and parameters use colon naming. Bulk insert is refused with
 * NotSupportedException. ClearAllPools clears the base pools and then the driver's pools.
 */
using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
	/// <summary>База данных Oracle.</summary>
	internal sealed class OracleDatabase : Database
	{
		/// <summary>
		/// Created once in the constructor and tied to a single schema for the life of this
		/// instance.
		/// </summary>
		readonly Naming _naming;

		public OracleDatabase(ConnectionParameters parameters) : base(parameters)
		{
			// An empty or null SchemaName falls back to DatabaseName.
			// OracleDatabaseDetailsBuilder.Create applies the same rule, so naming and details
			// agree on the schema.
			string schemaName = string.IsNullOrEmpty(parameters.SchemaName) ? parameters.DatabaseName : parameters.SchemaName;
			_naming = new NamedQuotesBracketsNaming(schemaName);
		}

		public override DatabaseProviders Provider { get { return DatabaseProviders.Oracle; } }
		/// <summary>
		/// Functions, parameter naming and type conversion come from singletons that every Oracle
		/// database instance shares.
		/// </summary>
		public override DatabaseFunctions Functions { get { return OracleDatabaseFunctions.Instance; } }
		internal override ParameterNaming ParameterNaming { get { return ColonParameterNaming.Instance; } }
		internal override DataTypesConverter DataTypes { get { return OracleDataTypesConverter.Instance; } }
		public override Naming Naming { get { return _naming; } }

		internal override QueryExecutor CreateExecutor(ConnectionParameters parameters)
		{
			// The executor is built from the parameters passed to this call, not from a stored
			// copy.
			return new OracleQueryExecutor(parameters);
		}
		protected override DatabaseSchema CreateSchema()
		{
			return new OracleDatabaseSchema(this);
		}
		protected override ValueEscapeConverter CreateEscaping()
		{
			return new OracleValueEscapeConverter(this);
		}

		protected override SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias)
		{
			return new OracleSelectQuery<TResult>(this, tableName, alias);
		}
		protected override ConstSelectQuery ConstSelectQueryCore(string tableName)
		{
			return new OracleConstSelectQuery(this, tableName);
		}
		protected override InsertQuery<TResult> InsertQueryCore<TResult>(string tableName)
		{
			return new OracleInsertQuery<TResult>(this, tableName);
		}
		protected override MultiInsertQuery<TResult> MultiInsertQueryCore<TResult>(string tableName)
		{
			return new OracleMultiInsertQuery<TResult>(this, tableName);
		}
		protected override BulkInsertQuery BulkInsertQueryCore(string tableName)
		{
			// Bulk insert has no Oracle query class here. Any request for one ends in
			// NotSupportedException.
			throw new NotSupportedException();
		}
		protected override UpdateQuery UpdateQueryCore(string tableName)
		{
			return new OracleUpdateQuery(this, tableName);
		}
		protected override MultiUpdateQuery MultiUpdateQueryCore(string tableName)
		{
			return new OracleMultiUpdateQuery(this, tableName);
		}
		protected override DeleteQuery DeleteQueryCore(string tableName)
		{
			return new OracleDeleteQuery(this, tableName);
		}
		protected override MultiDeleteQuery MultiDeleteQueryCore(string tableName)
		{
			return new OracleMultiDeleteQuery(this, tableName);
		}
		internal override DatabaseTransaction CreateTransaction(string transactionName)
		{
			return new OracleDatabaseTransaction(this, transactionName);
		}

		internal override ExplainQuery CreateExplainQuery(Query owner)
		{
			return new OracleExplainQuery(this, owner);
		}
		internal override Join CreateJoin(Query owner, string tableName, string alias)
		{
			return new OracleJoin(owner, tableName, alias);
		}

		public override void ClearAllPools()
		{
			// Base pools are cleared first. OracleConnection.ClearAllPools then empties every pool
			// the managed driver holds in the process.
			base.ClearAllPools();

			global::Oracle.ManagedDataAccess.Client.OracleConnection.ClearAllPools();
		}
	}
}
