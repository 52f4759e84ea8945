/*
 * Drops one column from a table, guarded so that a missing column is not an error, and keeps the
 * column-existence cache consistent. SQL Server and PostgreSQL use conditional statement text.
 * Oracle has no text form: it checks the cache, runs the statement itself and records the column
 * as absent.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Caches;

namespace SelroLia.DOCs.Database.Structure
{
    public class DropFieldQueryBuilder : StructureQuery
    {
        public DropFieldQueryBuilder(string tableName, string fieldName, DatabaseGateway database) : base(database)
        {
            TableName = tableName;
            FieldName = fieldName;
        }

        public string TableName { get; }

        public string FieldName { get; }

        public override string ShortDescription => $"DROP COLUMN {TableName}.{FieldName}";

        /// <summary>
        /// Only SQL Server clears the cached entry before execution. Both this removal and the one
        /// after execution register the same removal for rollback, so no cached state for the
        /// column survives a rollback.
        /// </summary>
        internal override void ChecksBeforeExecution()
        {
            if (Database.DatabaseServer != DatabaseServerType.SqlServer)
                return;

            // Pre-emptively remove a cached value.
            TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName));
        }

        internal override void AfterExecution(object executeResult)
        {
            TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName));
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // The existence check takes the table name as given and the field name without its
            // surrounding brackets, each with single quotes doubled for the N'' literals.
            builder
                .AppendFormat("IF EXISTS (SELECT [name] FROM sys.columns WHERE [object_id] = OBJECT_ID(N'{0}') AND [name] = N'{1}')",
                    TableName?.Replace("'", "''"), FieldName.Trim('[', ']').Replace("'", "''"))
                .AppendLine()
                .AppendFormat("ALTER TABLE {0} DROP COLUMN {1}", Table(TableName), Field(FieldName));
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.AppendFormat("ALTER TABLE IF EXISTS {0} DROP COLUMN IF EXISTS {1};", Table(TableName), Field(FieldName));
        }

        public override object ExecuteOracle(ExecuteType type)
        {
            // When the cache reports no such column, 0 is returned and nothing is executed.
            if (!TableColumnsExistCache.Instance.CheckColumnExists(Database, TableName, FieldName, true))
                return 0;

            var query = string.Format("ALTER TABLE {0} DROP COLUMN {1}", Table(TableName), Field(FieldName));
            object result = Database.ExecuteNonQuery(query);

            // After the drop the column is cached as absent, and a rollback removes that entry.
            TableColumnsExistCache.Instance.SetColumnExists(Database, TableName, FieldName, false);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName));

            return result;
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // No Oracle text is produced; ExecuteOracle is overridden to run the statement
            // directly.
            throw new NotSupportedException();
        }
    }
}
