/*
 * ItemExistsQuery specialised for tables, defaulting to user tables, and adding Oracle support.
 * TableExists runs the query and treats any positive integer as existing. Oracle execution checks
 * the upper-cased name and returns 1 or 0. The SQL Server and PostgreSQL texts come from the base
 * query.
 */
namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    using System;
    using System.Text;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Objects;

    /// <summary />
    public class TableExistsQuery : ItemExistsQuery
    {
        /// <summary />
        public TableExistsQuery(string tableName, DatabaseGateway database)
            : base(tableName, database, RDBMSItemType.IsUserTable)
        {
        }

        /// <summary />
        public TableExistsQuery(string tableName, DatabaseGateway database, RDBMSItemType tableType)
            : base(tableName, database, tableType)
        {
        }

        /// <summary />
        public static bool TableExists(string tableName, DatabaseGateway database, RDBMSItemType tableType = RDBMSItemType.IsUserTable)
        {
            TableExistsQuery query = new TableExistsQuery(tableName, database, tableType);
            // The integer is held in a double but compared the same way: 1 gives true, 0 gives
            // false.
            double exists = query.ExecuteInt();
            return exists > 0;
        }

        /// <summary />
        public override object ExecuteOracle(ExecuteType type)
        {
            if (!CheckOracleTableExists(ItemName.ToUpper()))
                    return 0;
                
            return 1;
        }

        /// <summary />
        public override void GetOracleText(StringBuilder builder)
        {
            Query exTableQuery = SelroLia.DOCs.Database.Oracle.OracleExistQueryBuilders.GetTableExistsQuery(Database, ItemName.ToUpper());
            builder.AppendLine(exTableQuery.ToString());
        }

        /// <summary />
        public override bool ReturnRecordset
        {
            get { return true; }
        }
    }
}
