/*
 * Reads a table's column names and data types from the server catalog: INFORMATION_SCHEMA.COLUMNS
 * on SQL Server, ALL_TAB_COLUMNS owned by the connected user on Oracle, and
 * information_schema.columns in the gateway's schema on PostgreSQL. The constructor is private, so
 * the query is only run through the static helpers. One helper formats rows as "name: type" lines,
 * one collects the names, and CheckFieldStringType searches the formatted text. Single quotes in
 * the table name are doubled before it is placed in the SQL literal.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    public class TableDescriptionQuery : Query
    {
        readonly string _tableName;

        TableDescriptionQuery(string tableName, DatabaseGateway database) : base(database) => this._tableName = tableName;
        public static bool CheckFieldStringType(string tableName, string fieldName, DatabaseGateway database)
        {
            // The description and field name are both uppercased, so the check is
            // case-insensitive. Example: a row name/nvarchar gives the line "NAME: NVARCHAR",
            // which matches field "name". PostgreSQL "character varying" matches through
            // CHARACTER, and Oracle NVARCHAR2 matches as well; plain VARCHAR does not match.
            var tableDescription = GetTableDescription(tableName, database).ToUpper();
            return tableDescription.Contains(fieldName.ToUpper() + ": NVARCHAR") ||
                   tableDescription.Contains(fieldName.ToUpper() + ": NVARCHAR2") ||
                   tableDescription.Contains(fieldName.ToUpper() + ": CHARACTER");
        }

        public static string GetTableDescription(string tableName, DatabaseGateway database)
        {
            var result = new StringBuilder();
            // Column 0 holds the column name and column 1 the data type, in all three dialects.
            using (DbDataReader reader = new TableDescriptionQuery(tableName, database).ExecuteReader())
            {
                while (reader.Read())
                    result.AppendLine($"{reader[0]}: {reader[1]}");
            }

            return result.ToString();
        }
        
        public static List<string> GetTableColumnsNames(string tableName, DatabaseGateway database)
        {
            var result = new List<string>();
            using (DbDataReader reader = new TableDescriptionQuery(tableName, database).ExecuteReader())
            {
                while (reader.Read())
                    result.Add(reader[0].ToString());
            }

            return result;
        }

        public override bool ReturnRecordset => true;

        /// <summary>
        /// Doubling each single quote keeps the name inside its SQL literal; a null value stays
        /// null.
        /// </summary>
        private static string EscapeLiteral(string value) => value?.Replace("'", "''");

        public override void GetSqlText(StringBuilder builder)
        {
            builder.AppendFormat
                       (@"
                SELECT cols.COLUMN_NAME AS columnName ,cols.DATA_TYPE AS DataType
                FROM INFORMATION_SCHEMA.COLUMNS cols
                WHERE TABLE_NAME = '{0}'",
                        EscapeLiteral(_tableName));
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // Both the owner and the table name are uppercased because Oracle stores unquoted
            // identifiers in upper case in its catalog.
            builder.AppendFormat
                (@"
                SELECT cols.COLUMN_NAME as COLUMNNAME, cols.DATA_TYPE as DATATYPE
                FROM ALL_TAB_COLUMNS cols
                WHERE cols.OWNER = '{0}' AND cols.TABLE_NAME = '{1}'",
                Database.UserName.ToUpper(CultureInfo.CurrentCulture),
                EscapeLiteral(_tableName.ToUpper(CultureInfo.CurrentCulture)));
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            // Both sides are lowered, so schema and table names match regardless of case.
            builder.AppendFormat(
                @"
                SELECT cols.column_name as columnName, cols.data_type as DataType
                FROM information_schema.columns cols
                WHERE lower(cols.table_schema) = lower('{0}') AND lower(cols.table_name) = lower('{1}');",
                Database.Schema, 
                EscapeLiteral(_tableName));
        }
    }
}
