/*
 * Query that checks whether a column exists in a table and yields the column's name if it does.
 * GetExistingFieldName builds the query and reads its scalar as a string. SQL Server looks the
 * name up in syscolumns, and PostgreSQL uses a repository query with the gateway's schema. Oracle
 * runs an existence check on the upper-cased names and returns the name or null.
 */
namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    using System;
    using System.Text;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.DatabaseObjects.Gateways;

    /// <summary />
    public class FieldExistsQuery : Query
    {
        /// <summary />
        public FieldExistsQuery(string tableName, string fieldName, DatabaseGateway database)
            : base(database)
        {
            TableName = tableName;
            FieldName = fieldName;
        }

        /// <summary />
        public static string GetExistingFieldName(string tableName, string fieldName, DatabaseGateway database)
        {
            FieldExistsQuery query = new FieldExistsQuery(tableName, fieldName, database);
            return query.ExecuteScalar<string>();
        }

        /// <summary />
        public string TableName { get; set; }

        /// <summary />
        public string FieldName { get; set; }

        /// <summary />
        public override void GetSqlText(StringBuilder builder)
        {
            // Quotes are doubled so the names stay inside their string literals. The query returns
            // the column name, or no row when the column is absent.
            builder.AppendFormat("SELECT name FROM syscolumns WHERE id = OBJECT_ID('[dbo].[{0}]') AND name = '{1}'", EscapeLiteral(TableName), EscapeLiteral(FieldName));
        }

        private static string EscapeLiteral(string value)
        {
            // Example: O'Name becomes O''Name; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary />
        public override object ExecuteOracle(ExecuteType type)
        {
            // Both names are upper-cased before the check. On success the result is the
            // upper-cased field name with surrounding double quotes trimmed, not the name as
            // stored.
            if (!CheckOracleFieldExists(TableName.ToUpper(), FieldName.ToUpper()))
                return null;
            
            return FieldName.ToUpper().Trim('\"');
        }

        /// <summary />
        public override void GetOracleText(StringBuilder builder)
        {
            Query exFieldQuery = SelroLia.DOCs.Database.Oracle.OracleExistQueryBuilders.GetFieldExistsQuery(Database, TableName.ToUpper(), FieldName.ToUpper());
            builder.AppendLine(exFieldQuery.ToString());
        }

        /// <summary />
		public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.Append(Repository.GetQuery(Repository.ExistsQuery + "PostgreSql.FieldExistsQuery", Database.Schema, TableName, FieldName));
        }

        /// <summary />
        public override bool ReturnRecordset
        {
            get { return true; }
        }
    }
}
