/*
 * Builds the text of a CREATE or ALTER TRIGGER statement for SQL Server and PostgreSQL, while
 * Oracle is rejected with NotSupportedException. Both dialect entry points go through
 * GenerateQueryText, which writes the header and "name ON table", then the timing and event clause
 * from GetTriggerRules, then " AS ", the body query rendered in the current server's dialect, and
 * finally a server-specific terminator. Generating text has one side effect: a zero DMLType is
 * replaced by Insert on the instance.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Представляет запрос к БД на создание новый/заменить существующий триггер</summary>
    public class CreateTriggerQueryBuilder : TriggerQueryBuilder
    {
        #region Construction

        /// <summary>Инициализирует новый экземпляр класса <see cref="CreateTriggerQueryBuilder"/>.</summary>
        public CreateTriggerQueryBuilder(
            DatabaseGateway database,
            [NotNull] string tableName,
            [NotNull] string triggerName,
            bool creationMode,
            [CanBeNull] Query triggerBody,
            TriggerExecutionOrder order,
            TriggerDMLType dmlType,
            params Query[] dependentQueries)
            : base(database, triggerName, triggerBody, dependentQueries)
        {
            this.TableName = tableName;
            this.CreationMode = creationMode;
            this.Order = order;
            this.DMLType = dmlType;
        }

        #endregion

        #region Public properties

        [NotNull]
        public string TableName { get; set; }

        /// <summary>
        /// Chooses the leading keyword both in ShortDescription and in the generated statement.
        /// </summary>
        public bool CreationMode { get; set; } // if true -> create else alter
        public TriggerExecutionOrder Order { get; set; }
        /// <summary>
        /// A flags value, so one trigger can fire on several events; zero is treated as Insert when
        /// the text is built.
        /// </summary>
        public TriggerDMLType DMLType { get; set; }

        public override string ShortDescription
        {
            get
            {
                string prefix = this.CreationMode ? "CREATE" : "ALTER";
                // For table "T", trigger "TR" and CreationMode false this yields "ALTER TRIGGER
                // T.TR".
                return $"{prefix} TRIGGER {TableName}.{TriggerName}";
            }
        }

        #endregion

        public override void GetSqlText(StringBuilder builder)
            => this.GenerateQueryText(builder);

        public override void GetPostgreSqlText(StringBuilder builder)
            => this.GenerateQueryText(builder);

        public override void GetOracleText(StringBuilder builder)
            => throw new NotSupportedException();

        private void GenerateQueryText(StringBuilder builder)
        {
            builder.Append(CreationMode ? "CREATE TRIGGER " : "ALTER TRIGGER ");

            // The trigger and table names go into the statement exactly as stored, without quoting
            // or escaping.
            builder.AppendFormat("{0} ON {1} ",
                this.TriggerName,
                this.TableName
            );

            // The rules string is passed as the format string itself; it is built only from fixed
            // keywords with no braces, so it comes through unchanged.
            builder.AppendFormat(this.GetTriggerRules());
            builder.Append(" AS ");
            // With no body, nothing follows " AS " except the terminator.
            if (TriggerBody != null)
            {
                // The body is rendered in the dialect of this query's server, so it must support
                // the same server as the trigger.
                if (this.DatabaseServer == DatabaseServerType.PostgreSql)
                    TriggerBody.GetPostgreSqlText(builder);
                else
                    TriggerBody.GetSqlText(builder);
            }

            // SQL Server gets " RETURN;", PostgreSQL gets " ; ", and any other server gets no
            // terminator.
            switch (this.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    builder.Append(" RETURN;");
                    break;
                case DatabaseServerType.PostgreSql:
                    builder.Append(" ; ");
                    break;
            }
        }

        private string GetTriggerRules()
        {
            var sb = new StringBuilder();
            // An Order value other than these three writes no timing keyword at all.
            switch (Order)
            {
                case TriggerExecutionOrder.For:
                    sb.Append(" FOR ");
                    break;
                case TriggerExecutionOrder.After:
                    sb.Append(" AFTER ");
                    break;
                case TriggerExecutionOrder.InsteadOf:
                    sb.Append(" INSTEAD OF ");
                    break;
            }

            // Writes Insert back to the property, so after the first text generation the instance
            // reports Insert instead of zero.
            if (DMLType == 0)
                DMLType = TriggerDMLType.Insert;

            // Tracks whether an event has already been written, so a comma goes only between
            // events; Insert|Delete with Order After gives " AFTER  INSERT ,  DELETE ".
            bool hasAnyType = false;
            if (DMLType.HasFlag(TriggerDMLType.Insert))
            {
                sb.Append(" INSERT ");
                hasAnyType = true;
            }

            if (DMLType.HasFlag(TriggerDMLType.Update))
            {
                if (hasAnyType)
                    sb.Append(", ");

                sb.Append(" UPDATE ");
                // On PostgreSQL the UPDATE event is followed by "OF ".
                if (DatabaseServer == DatabaseServerType.PostgreSql)
                    sb.Append("OF ");

                hasAnyType = true;
            }

            // Delete is written last, so it doesn't need to set hasAnyType.
            if (DMLType.HasFlag(TriggerDMLType.Delete))
            {
                if (hasAnyType)
                    sb.Append(", ");

                sb.Append(" DELETE ");
            }

            return sb.ToString();
        }
    }
}
