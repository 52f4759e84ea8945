/*
 * Query that rebuilds the indexes of one table from an SQL script kept in the repository. The
 * PostgreSQL text reuses the SQL Server path, which picks the script by the gateway's server type.
 * Oracle execution returns 0, and asking for Oracle text throws.
 */
namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    using System.Text;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.DatabaseObjects.Gateways;

    /// <summary />
    public class RebuildIndexesQuery : Query
    {
        /// <summary />
        public RebuildIndexesQuery(string tableName, DatabaseGateway database)
            : base(database)
        {
            TableName = tableName;
        }

        /// <summary />
        public string TableName { get; set; }

        /// <summary />
        public override void GetSqlText(StringBuilder builder)
        {
            // Example: on SQL Server the key is Resources.RebuildIndexes, and on any other server
            // it is Resources.PostgreSql.RebuildIndexes. The table name goes to the repository as
            // the script argument, and the gateway's preprocessor then rewrites the text.
            string databaseFolder = Database.DatabaseServer == DatabaseServerType.SqlServer ? @"" : @"PostgreSql.";

            string query = Repository.GetQuery(@"Resources." + databaseFolder + "RebuildIndexes", TableName);
            query = Database.Preprocessor.PreprocessSql(query);

            builder.Append(query);
        }

        /// <summary />
		public override void GetPostgreSqlText(StringBuilder builder)
        {
            this.GetSqlText(builder);
        }

        /// <summary />
        public override object ExecuteOracle(ExecuteType type)
        {
            return 0;
        }

        /// <summary />
        public override void GetOracleText(StringBuilder builder)
        {
            throw new System.NotSupportedException();
        }
    }
}
