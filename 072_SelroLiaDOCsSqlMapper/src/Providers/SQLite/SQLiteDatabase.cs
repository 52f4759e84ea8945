/*
 * Binds the generic Database to SQLite. Its properties return shared SQLite singletons for
 * functions, parameter naming, data types and identifier naming. Each *Core factory method returns
 * the SQLite-specific query class and passes this instance along, so the query is built with this
 * database's settings. Schema queries go through SQLiteDatabaseSchema and command execution
 * through SQLiteQueryExecutor. Both are created from the same ConnectionParameters the constructor
 * hands to the base class.
 */
using System;
using System.Data.SQLite;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    internal sealed class SQLiteDatabase : Database
    {
        public SQLiteDatabase(ConnectionParameters parameters)
            : base(parameters)
        {
        }

        public override DatabaseProviders Provider => DatabaseProviders.SQLite;

        public override DatabaseFunctions Functions => SQLiteDatabaseFunctions.Instance;
        
        internal override ParameterNaming ParameterNaming => AtParameterNaming.Instance;

        internal override DataTypesConverter DataTypes => SQLiteDataTypesConverter.Instance;

        public override Naming Naming => SquareBracketsNaming.Instance;
        

        /// <summary>
        /// The executor gets the same parameters and builds its own connection string from them
        /// through SQLiteConnectionString.Build.
        /// </summary>
        internal override QueryExecutor CreateExecutor(ConnectionParameters parameters)
        {
            return new SQLiteQueryExecutor(parameters);
        }

        /// <summary>
        /// The schema object and the escaping converter both receive this instance, which ties them
        /// to this database.
        /// </summary>
        protected override DatabaseSchema CreateSchema()
        {
            return new SQLiteDatabaseSchema(this);
        }

        protected override ValueEscapeConverter CreateEscaping()
        {
            return new SQLiteValueEscapeConverter(this);
        }

        /// <summary>
        /// The table name and alias are passed through unchanged; the SQLite select query decides
        /// how to render them.
        /// </summary>
        protected override SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias)
        {
            return new SQLiteSelectQuery<TResult>(this, tableName, alias);
        }

        protected override ConstSelectQuery ConstSelectQueryCore(string tableName)
        {
            return new SQLiteConstSelectQuery(this, tableName);
        }

        protected override InsertQuery<TResult> InsertQueryCore<TResult>(string tableName)
        {
            return new SQLiteInsertQuery<TResult>(this, tableName);
        }

        protected override MultiInsertQuery<TResult> MultiInsertQueryCore<TResult>(string tableName)
        {
            return new SQLiteMultiInsertQuery<TResult>(this, tableName);
        }

        protected override BulkInsertQuery BulkInsertQueryCore(string tableName)
        {
            return new SQLiteBulkInsertQuery(this, tableName);
        }

        protected override UpdateQuery UpdateQueryCore(string tableName)
        {
            return new SQLiteUpdateQuery(this, tableName);
        }

        protected override MultiUpdateQuery MultiUpdateQueryCore(string tableName)
        {
            return new SQLiteMultiUpdateQuery(this, tableName);
        }

        protected override DeleteQuery DeleteQueryCore(string tableName)
        {
            return new SQLiteDeleteQuery(this, tableName);
        }

        protected override MultiDeleteQuery MultiDeleteQueryCore(string tableName)
        {
            return new SQLiteMultiDeleteQuery(this, tableName);
        }

        public override RawQuery CreateSpecial(SpecialQuery specialQuery)
        {
            switch (specialQuery)
            {
                case SpecialQuery.SQLitePragmaForeignKeysOn:
                    return new SQLitePragmaForeignKeysOnQuery(this);

                default:
                    throw new NotSupportedException(specialQuery.EnumToString());
            }
        }
        
        internal override ExplainQuery CreateExplainQuery(Query owner)
        {
            return new SQLiteExplainQuery(this, owner);
        }

        /// <summary>
        /// Unlike the query factories, the join receives the owning query rather than this
        /// database.
        /// </summary>
        internal override Join CreateJoin(Query owner, string tableName, string alias)
        {
            return new SQLiteJoin(owner, tableName, alias);
        }

        /// <summary>
        /// The base class clears its own pools first. Then the static
        /// SQLiteConnection.ClearAllPools clears the provider's connection pools, which affects
        /// every SQLiteConnection pool in the process, not only this database's.
        /// </summary>
        public override void ClearAllPools()
        {
            base.ClearAllPools();
            SQLiteConnection.ClearAllPools();
        }
    }
}
