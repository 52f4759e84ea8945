/*
 * Builds the statement that drops a named foreign key from a table, skipping the drop when the key
 * does not exist. SQL Server checks for the key inside the generated batch itself. PostgreSQL and
 * Oracle first call FindExistingForeignKeyName to get the stored constraint name. On PostgreSQL a
 * missing key turns the statement into a no-op SELECT 0; on Oracle, ExecuteOracle returns 0
 * without running anything.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Oracle;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Database.PostgreSql;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
    public sealed class DropForeignKeyQueryBuilder : StructureQuery
    {
        private readonly string _tableName;
        private readonly string _foreignKeyName;

        public DropForeignKeyQueryBuilder( string tableName, string fkName, DatabaseGateway database )
            : base( database )
        {
            // The table name goes through Table(), while the key name is reduced by the naming
            // helper to the bare object name.
            _tableName = Table( tableName );
            _foreignKeyName = database.Naming.GetTableNameOnly( fkName );
        }

        public override string ShortDescription
        {
            get { return "ALTER TABLE " + _tableName + " DROP *FKEY* CONSTRAINT " + _foreignKeyName; }
        }

        public override void GetSqlText( StringBuilder builder )
        {
            // {0} is the table name as stored, {1} its bare name for OBJECT_ID, and {2} the key
            // name; the drop runs only when that key exists on that table.
            builder.AppendFormat( @"
IF EXISTS (SELECT 1 FROM SYS.FOREIGN_KEYS WHERE PARENT_OBJECT_ID = OBJECT_ID('{1}') AND OBJECT_ID = OBJECT_ID('{2}', 'F'))
BEGIN
  ALTER TABLE {0} DROP CONSTRAINT {2};
END;", _tableName, Database.Naming.GetTableNameOnly( _tableName ), _foreignKeyName );
        }

        public override void GetOracleText( StringBuilder builder )
        {
            builder.AppendFormat( "ALTER TABLE {0} DROP CONSTRAINT {1}", _tableName, _foreignKeyName );
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            // Generating the PostgreSQL text already runs database queries, because the stored
            // constraint name is looked up at this point.
            var fkConstraintName = FindExistingForeignKeyName();
            if ( !string.IsNullOrEmpty( fkConstraintName ) )
            {
                builder.AppendFormat( "ALTER TABLE {0} DROP CONSTRAINT IF EXISTS {1} CASCADE;", _tableName, fkConstraintName );
            }
            else
            {
                builder.Append( "SELECT 0" );
            }
        }

        public override object ExecuteOracle( ExecuteType type )
        {
            if ( string.IsNullOrEmpty( FindExistingForeignKeyName() ) )
            {
                return 0;
            }

            var oracleText = new StringBuilder();
            GetOracleText( oracleText );
            return Database.ExecuteNonQuery( oracleText.ToString() );
        }

        /// <summary>
        /// Returns an empty string when the constraint does not exist; otherwise it asks the server
        /// for the constraint's actual name. Only Oracle and PostgreSQL are handled; on any other
        /// server an existing constraint leads to NotSupportedException.
        /// </summary>
        private string FindExistingForeignKeyName()
        {
            var indexInfoQuery = DatabaseObjectExistQueries.CheckConstraintExists( Database, _tableName, _foreignKeyName );
            if ( !indexInfoQuery )
            {
                return string.Empty;
            }

            Query checkQuery;
            switch ( DatabaseServer )
            {
                case DatabaseServerType.Oracle:
                    checkQuery = OracleExistQueryBuilders.GetConstraintNameQuery( Database, _tableName, _foreignKeyName );
                    break;
                case DatabaseServerType.PostgreSql:
                    checkQuery = PostgreSqlExistQueryBuilders.GetConstraintNameQuery( Database, _tableName, _foreignKeyName );
                    break;
                default:
                    throw new NotSupportedException();
            }
            return checkQuery.ExecuteScalar<string>( false );
        }
    }
}
