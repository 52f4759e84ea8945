/*
 * Builds a TRUNCATE TABLE statement for one table. Create resolves the name through Table, from
 * either a string or an enum value, and stores it. Each platform method then appends its own form
 * of the statement.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database.ChangingData
{
    /// <summary>
    /// Очистить таблицу (без отката).
    /// </summary>
    public class TruncateQueryBuilder : Query
    {
        protected TruncateQueryBuilder(DatabaseGateway database)
            : base(database)
        {
        }

        public static TruncateQueryBuilder Create(string tableName, DatabaseGateway database)
        {
            var query = new TruncateQueryBuilder(database);
            query.TableName = query.Table(tableName);
            return query;
        }

        /// <summary>
        /// Same as the string overload, except the name comes from an enum member through the
        /// generic Table method.
        /// </summary>
        public static TruncateQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
        {
            var query = new TruncateQueryBuilder(database);
            query.TableName = query.Table<TEnum>(tableName);
            return query;
        }

        public string TableName { get; set; }

        /// <summary>
        /// Truncation yields no rows, so execution does not expect a result set.
        /// </summary>
        public override bool ReturnRecordset
        {
            get { return false; }
        }

        public override string ShortDescription
        {
            get { return "TRUNCATE TABLE " + TableName; }
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // On Oracle, PURGE MATERIALIZED VIEW LOG also clears the table's materialized view
            // log.
            builder.Append("TRUNCATE TABLE " + TableName + " PURGE MATERIALIZED VIEW LOG");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            // On PostgreSQL, RESTART IDENTITY resets sequences owned by the table's columns.
            // CASCADE also truncates tables whose foreign keys reference this one.
            builder.Append("TRUNCATE TABLE " + TableName + " RESTART IDENTITY CASCADE");
        }

        public override void GetSqlText(StringBuilder builder)
        {
            builder.Append("TRUNCATE TABLE " + TableName);
        }
    }
}
