/*
 * Builds a DROP VIEW statement in each supported engine's dialect, always working from the bare
 * view name returned by the naming service. SQL Server emits DROP VIEW IF EXISTS when the gateway
 * reports support for it, and otherwise puts a generated existence check before the drop.
 * PostgreSQL always drops IF EXISTS with CASCADE on the schema-qualified name. Oracle works
 * differently: ExecuteOracle queries all_objects for the view first and runs the text from
 * GetOracleText only if one is found.
 */
using System.Linq;
using System.Text;
using SelroLia.DOCs.Database.Oracle;
using SelroLia.DOCs.Database.PostgreSql;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.SqlServer;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
    public class DropViewQueryBuilder : StructureQuery
    {
        public DropViewQueryBuilder( DatabaseGateway database, string viewName )
            : base( database )
        {
            ViewName = viewName;
        }

        public string ViewName
        {
            get;
            set;
        }

        public override string ShortDescription
        {
            get
            {
                return "DROP VIEW " + ViewName;
            }
        }

        public override void GetSqlText( StringBuilder builder )
        {
            // Only the bare name is kept, so the brackets enclose that part alone and the
            // existence check receives the same unquoted name.
            string viewName = Database.Naming.GetTableNameOnly( ViewName );
            var tableNameWithBrackets = MsSqlExtensions.AddBracketsForced( viewName );

            // When Database is not a SqlDatabaseGateway the cast yields null and the
            // existence-check branch is used.
            var gateway = Database as SqlDatabaseGateway;
            if ( gateway != null && gateway.Features.IsSupported_DropIfExists )
            {
                builder.Append( "DROP VIEW IF EXISTS " + tableNameWithBrackets );
            }
            else
            {
                // Не в одну строку, тк при удалении view проверяет корректность этой вьюшки,
                // а они обновляются не всегда корректно!
                var checkView = SqlServerExistQueryBuilders.GetIfViewExistsQuery( Database, viewName, true ).ToString();
                builder.Append( checkView );
                builder.Append( "DROP VIEW " + tableNameWithBrackets );
            }           
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            // The bare name is quoted first and only then prefixed with Database.Schema, so schema
            // and view are quoted separately.
            var tableNameWithBrackets = PostgreSqlExtensions.AddBracketsForced( Database.Naming.GetTableNameOnly( ViewName ) );
            var tableNameWithSchema = PostgreSqlExtensions.AddSchema( Database.Schema, tableNameWithBrackets );
            // CASCADE also drops objects that depend on the view, such as views built on top of
            // it.
            builder.AppendFormat( "DROP VIEW IF EXISTS " + tableNameWithSchema + " CASCADE" );
        }

        public override object ExecuteOracle( ExecuteType type )
        {
            // Upper-cased to match all_objects, where Oracle keeps unquoted identifiers in upper
            // case.
            string viewName = Database.Naming.GetTableNameOnly( ViewName ).ToUpper();

            // A view counts as existing whatever its status, so an invalid view is dropped as well;
            // 0 is returned when no view is found.
            var existsQuery = new RawQuery( Database, $"SELECT 1 AS \"EXISTS\" FROM all_objects WHERE object_type = 'VIEW' AND object_name = '{viewName}'", true );

            var counter = existsQuery.ExecuteInt( false );

            if(counter > 0)
            {
                var oracleText = new StringBuilder();
                GetOracleText( oracleText );
                return Database.ExecuteNonQuery( oracleText.ToString() );
            }
                return 0;            
        }

        public override void GetOracleText( StringBuilder builder )
        {
            // Unlike the existence check, this uses GetTableName rather than the bare name.
            // CASCADE CONSTRAINTS also removes constraints that refer to the view.
            var viewName = Database.Naming.GetTableName( ViewName );
            builder.AppendFormat( "DROP VIEW {0} CASCADE CONSTRAINTS", viewName );
        }
    }
}
