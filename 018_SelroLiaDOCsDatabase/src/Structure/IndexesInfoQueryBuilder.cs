/*
 * Produces the query that lists the indexes of one table, or a single index by name, from a stored
 * script named IndexesInfoScript. Instances come from the static Create overloads, and the private
 * constructor rejects an empty table name. AddIndexSize, available only on SQL Server, sets
 * preprocessor variables and an alias so that the script also returns index sizes. All three
 * servers build their text the same way, passing the schema, table, index name, the all flag and
 * the size alias to the query repository.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Database.Structure
{
    public class IndexesInfoQueryBuilder : StructureQuery
    {
        public const string IndexSizeAlias = "INDEX_SIZE";


        private readonly string _tableName;
        private readonly string _indexName;
        private readonly bool _all;
        private string _indexSizeAlias = null;

        /// <summary>
        /// Preprocessor flags handed to the query repository; AddIndexSize adds or removes the
        /// INDEX_SIZE and INDEX_SIZE_ALIAS entries.
        /// </summary>
        private readonly Dictionary<string, object> _preprocessorVariables = new Dictionary<string, object>( 10 );

        private IndexesInfoQueryBuilder( string tableName, string indexName, bool all, DatabaseGateway database )
            : base( database )
        {
            if( String.IsNullOrEmpty( tableName ) )
            {
                throw new ArgumentNullException( "tableName" );
            }

            this._tableName = tableName;
            this._indexName = indexName;
            this._all = all;
        }

        public static IndexesInfoQueryBuilder Create( string tableName, bool all, DatabaseGateway database )
        {
            return Create( tableName, null, all, database );
        }

        /// <summary>
        /// Passes a null index name, which becomes an empty string in the script arguments.
        /// </summary>
        public static IndexesInfoQueryBuilder Create<TEnum>( TEnum tableNameItem, bool all, DatabaseGateway database ) where TEnum : Enum
        {
	        return Create( tableNameItem, null, all, database );
        }

        public static IndexesInfoQueryBuilder Create( string tableName, string indexName, bool all, DatabaseGateway database )
        {
            return new IndexesInfoQueryBuilder( tableName, indexName, all, database );
        }

        public static IndexesInfoQueryBuilder Create<TEnum>( TEnum tableNameItem, string indexName, bool all, DatabaseGateway database )
            where TEnum : Enum
        {
            return new IndexesInfoQueryBuilder( tableNameItem.EnumToString(), indexName, all, database );
        }

        /// <summary>
        /// Returns the same builder so calls can be chained. Any server other than SQL Server
        /// throws NotImplementedException, whatever the value of add.
        /// </summary>
        public IndexesInfoQueryBuilder AddIndexSize(bool add = true, string alias = IndexSizeAlias)
        {
            if(this.DatabaseServer != DatabaseServerType.SqlServer)
            {
                throw new NotImplementedException( this.DatabaseServer.EnumToString() );
            }

            if(add)
            {
                // A null or empty alias falls back to INDEX_SIZE.
                this._indexSizeAlias = string.IsNullOrEmpty( alias ) ? IndexSizeAlias : alias;
                this._preprocessorVariables.Add( IndexSizeAlias, true );
                this._preprocessorVariables.Add("INDEX_SIZE_ALIAS", true);
            }
            else
            {
                this._indexSizeAlias = null;
                this._preprocessorVariables.Remove( IndexSizeAlias );
                this._preprocessorVariables.Remove( "INDEX_SIZE_ALIAS" );
            }

            return this;
        }

        public override void GetSqlText( StringBuilder builder )
        {
            BuildQueryText( builder );
        }

        public override void GetOracleText( StringBuilder builder )
        {
            BuildQueryText( builder );
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            BuildQueryText( builder );
        }

        private void BuildQueryText( StringBuilder queryTextBuilder )
        {
            // The format arguments, in order, are: the schema without parentheses, the table name,
            // the index name or an empty string, all as 1 or 0, and the size alias, which is null
            // when sizes were not requested.
            string resourceScript = QueriesRepository.GetQuery( this.Database, "IndexesInfoScript", default( SqlValidatorMode ), this._preprocessorVariables,
                new object[] { this.Database.Schema.RemoveParentheses(), this._tableName, this._indexName ?? string.Empty, this._all ? 1 : 0, this._indexSizeAlias } );

            queryTextBuilder.Append( resourceScript );
        }

        public override bool ReturnRecordset { get { return true; } }

        /// <summary>
        /// Gives a readable description naming the table, for example "GET INDEXES OF TABLE
        /// ORDERS".
        /// </summary>
        public override string ToString()
        {
            return "GET INDEXES OF TABLE " + this._tableName;
        }
    }
}
