/*
 * Query that disables or rebuilds one index on a table in the dbo schema. Only the SQL Server text
 * is produced. The PostgreSQL text is left empty, Oracle execution returns 0 without running
 * anything, and asking for Oracle text throws.
 */
namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    using System.Text;
    using SelroLia.DOCs.Database;

    /// <summary />
    public class DisableIndexQuery : Query
    {
        /// <summary />
        public DisableIndexQuery(string tableName, string indexName, bool isEnabled, DatabaseGateway database)
            : base(database)
        {
            TableName = tableName;
            IndexName = indexName;
            IsEnabled = isEnabled;
        }

        /// <summary />
        public string TableName { get; set; }
        
        /// <summary />
        public string IndexName { get; set; }

        /// <summary />
        public bool IsEnabled { get; set; }

        /// <summary />
        public override void GetSqlText(StringBuilder builder)
        {
            // Placeholders are ordered index, table, then action. Example: TableName "Docs",
            // IndexName "IX_A" and IsEnabled true give ALTER INDEX IX_A ON [dbo].[Docs] REBUILD,
            // and false gives DISABLE.
            builder.AppendFormat(@"ALTER INDEX {1} ON [dbo].[{0}] {2}", TableName, IndexName, IsEnabled ? "REBUILD" : "DISABLE");
        }

        /// <summary />
        public override void GetPostgreSqlText(StringBuilder builder)
        {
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
