/*
 * Plugs FoxPro into the OleDb provider by supplying FoxPro versions of the executor, the schema
 * and select queries, with quote-bracket naming. All other behaviour comes from OleDbDatabase.
 * CreateJoin always throws, so no join can be created for this database.
 */
using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro
{
    /// <summary>
    /// Implementation of a DataAccessLogic for OleDbFoxPro database.
    /// </summary>
    internal sealed class OleDbFoxProDatabase : OleDbDatabase
    {
        public OleDbFoxProDatabase(ConnectionParameters parameters) : base(parameters)
        {
        }

        public override DatabaseProviders Provider => DatabaseProviders.OleDbFoxPro;

        /// <summary>
        /// Identifiers are named through the shared QuotesBracketsNaming instance.
        /// </summary>
        public override Namings.Naming Naming => QuotesBracketsNaming.Instance;

        internal override QueryExecutor CreateExecutor(ConnectionParameters parameters)
        {
            return new OleDbFoxProQueryExecutor(parameters);
        }

        protected override DatabaseSchema CreateSchema()
        {
            return new OleDbFoxProDatabaseSchema(this);
        }

        /// <summary>
        /// Select queries use the FoxPro variant, which turns Top and Offset into RECNO()
        /// conditions.
        /// </summary>
        protected override SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias)
        {
            return new OleDbFoxProSelectQuery<TResult>(this, tableName, alias);
        }

        internal override Join CreateJoin(Query owner, string tableName, string alias)
        {
            // Always throws NotSupportedException, so no join can be created for a FoxPro
            // database.
            throw new NotSupportedException();
        }
    }
}
