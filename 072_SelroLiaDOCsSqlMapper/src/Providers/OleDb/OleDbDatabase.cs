/*
 * OLE DB flavour of Database: it supplies shared singletons for functions, parameter naming, type
 * conversion and square-bracket identifiers. It also creates the OLE DB executor, schema,
 * escaping, select/insert/update/delete queries and joins, each bound to this instance. Multi-row
 * insert, update and delete, bulk insert, constant select and explain have no OLE DB form here and
 * throw NotSupportedException. ClearAllPools clears the base pools and then the OLE DB provider
 * pool.
 */
using System;
using System.Data.OleDb;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
	internal class OleDbDatabase : Database
	{
		public OleDbDatabase(ConnectionParameters parameters)
			: base(parameters)
		{
		}

		public override DatabaseProviders Provider => DatabaseProviders.OleDb;

		public override DatabaseFunctions Functions => OleDbDatabaseFunctions.Instance;

		internal override ParameterNaming ParameterNaming => CleanParameterNaming.Instance;

		internal override DataTypesConverter DataTypes => OleDbDataTypesConverter.Instance;

		/// <summary>
		/// Identifiers are quoted in square brackets, for example [Order Date].
		/// </summary>
		public override Naming Naming => SquareBracketsNaming.Instance;

		internal override QueryExecutor CreateExecutor(ConnectionParameters parameters)
		{
			return new OleDbQueryExecutor(parameters);
		}

		protected override DatabaseSchema CreateSchema()
		{
			return new OleDbDatabaseSchema(this);
		}

		protected override ValueEscapeConverter CreateEscaping()
		{
			return new OleDbValueEscapeConverter(this);
		}

		protected override SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias)
		{
			return new OleDbSelectQuery<TResult>(this, tableName, alias);
		}

		protected override ConstSelectQuery ConstSelectQueryCore(string tableName)
		{
			throw new NotSupportedException();
		}

		protected override InsertQuery<TResult> InsertQueryCore<TResult>(string tableName)
		{
			return new OleDbInsertQuery<TResult>(this, tableName);
		}

		protected override MultiInsertQuery<TResult> MultiInsertQueryCore<TResult>(string tableName)
		{
			throw new NotSupportedException();
		}

		protected override BulkInsertQuery BulkInsertQueryCore(string tableName)
		{
			throw new NotSupportedException();
		}

		protected override UpdateQuery UpdateQueryCore(string tableName)
		{
			return new OleDbUpdateQuery(this, tableName);
		}

		protected override MultiUpdateQuery MultiUpdateQueryCore(string tableName)
		{
			throw new NotSupportedException();
		}

		protected override DeleteQuery DeleteQueryCore(string tableName)
		{
			return new OleDbDeleteQuery(this, tableName);
		}

		protected override MultiDeleteQuery MultiDeleteQueryCore(string tableName)
		{
			throw new NotSupportedException();
		}

		internal override ExplainQuery CreateExplainQuery(Query owner)
		{
			throw new NotSupportedException();
		}

		internal override Join CreateJoin(Query owner, string tableName, string alias)
		{
			return new OleDbJoin(owner, tableName, alias);
		}

		public override void ClearAllPools()
		{
			base.ClearAllPools();

			// This runs after the base clear, so OLE DB is also asked to release its own provider
			// object pool.
			OleDbConnection.ReleaseObjectPool();
		}
	}
}
