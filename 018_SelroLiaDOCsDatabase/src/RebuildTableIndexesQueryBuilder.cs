/*
 * Builds a statement that rebuilds every index of one table, with text for each platform: an
 * Oracle PL/SQL block that loops over the catalog's indexes, PostgreSQL REINDEX TABLE, and SQL
 * Server ALTER INDEX ALL. Each Create overload keeps two names: TableName, as Table gives it and
 * as the PostgreSQL and SQL Server texts use it, and PlainTableName, which the Oracle text matches
 * against the catalog.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Перестроить все индексы таблицы.
    /// </summary>
    public class RebuildTableIndexesQueryBuilder : Query
    {
        /// <summary>
        /// Protected, so instances are made through the Create overloads, which set both names.
        /// </summary>
        protected RebuildTableIndexesQueryBuilder(DatabaseGateway database)
            : base(database)
        {
        }

        public static RebuildTableIndexesQueryBuilder Create(string tableName, DatabaseGateway database)
        {
            var query = new RebuildTableIndexesQueryBuilder(database);
            query.TableName = query.Table(tableName);
            query.PlainTableName = tableName;
            return query;
        }

        public static RebuildTableIndexesQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
        {
            var query = new RebuildTableIndexesQueryBuilder(database);
            query.TableName = query.Table<TEnum>(tableName);
            // An enum's ToString gives its member name, which serves as the plain table name.
            query.PlainTableName = tableName.ToString();
            return query;
        }

        public string TableName { get; set; }

        /// <summary>
        /// The Oracle text trims quotes and square brackets from this name and compares it in upper
        /// case with the catalog's table_name.
        /// </summary>
        private string PlainTableName { get; set; }

        public override bool ReturnRecordset
        {
            get { return false; }
        }

        public override string ShortDescription
        {
            get { return "REBUILD INDEXES " + TableName; }
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // Oracle rebuilds one index per statement: every index of the table (LOB indexes are
            // rebuilt with their segments and are skipped).
            builder.Append("BEGIN FOR i IN (SELECT index_name FROM user_indexes WHERE table_name = UPPER(")
                .Append(Escape(PlainTableName.Trim('"', '[', ']')))
                .Append(") AND index_type <> 'LOB') LOOP EXECUTE IMMEDIATE 'ALTER INDEX \"' || i.index_name || '\" REBUILD'; END LOOP; END;");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.Append("REINDEX TABLE " + TableName);
        }

        public override void GetSqlText(StringBuilder builder)
        {
            builder.Append("ALTER INDEX ALL ON " + TableName + " REBUILD");
        }
    }
}
