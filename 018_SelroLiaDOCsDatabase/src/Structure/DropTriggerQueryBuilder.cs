/*
 * Builds a statement that drops a trigger only when it exists, with one form per dialect. For SQL
 * Server the existence check comes first and is joined directly to the DROP. PostgreSQL relies on
 * IF EXISTS. Oracle first looks up the trigger's stored name, then wraps a count and a dynamic
 * drop in a PL/SQL block.
 */
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.Database.Structure
{
    public class DropTriggerQueryBuilder : TriggerQueryBuilder
    {
        public DropTriggerQueryBuilder(DatabaseGateway database, string triggerName, TriggerType triggerType)
            : base(database, triggerName, null)
        {
            TriggerType = triggerType;
        }

        public TriggerType TriggerType { get; set; }

        public override string ShortDescription
        {
            get
            {
                return $"DROP TRIGGER {this.TriggerName} ({this.TriggerType.EnumToString()})";
            }
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // Non-DML triggers are database-level, so they are found in sys.triggers with
            // parent_class 0 rather than through OBJECT_ID, and their drop needs ON DATABASE.
            // Quotes are doubled only inside the check's literal; the DROP name is appended as
            // given.
            string query = this.TriggerType == TriggerType.DML
                ? "IF OBJECT_ID ('{0}', 'TR') IS NOT NULL "
                : "IF EXISTS (SELECT * FROM sys.triggers WHERE parent_class = 0 AND name = '{0}') ";
            builder.AppendFormat(query, this.TriggerName?.Replace("'", "''"));
            builder.AppendFormat("DROP TRIGGER {0}", this.TriggerName);
            if (this.TriggerType != TriggerType.DML)
                builder.Append(" ON DATABASE");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.AppendFormat(
                "DROP TRIGGER IF EXISTS {0} ;",
                TriggerName
            );
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // This runs a query against the database while the text is being built, so producing
            // Oracle text needs a working connection.
            string oraTriggerName = GetOracleTriggerName(this.Database, this.TriggerName);

            // The count and the drop both use the name as the catalog stores it, the drop
            // quoting it so that its case is kept.
            string queryText =
                "declare l_count integer; " +
                "begin " +
                    " select count(*) into l_count " +
                    "  from user_triggers " +
                    "  where trigger_name = '" + oraTriggerName?.Replace("'", "''") + "'; " +
                    " if l_count > 0 then " +
                        " execute immediate 'drop trigger \"" + oraTriggerName?.Replace("'", "''") + "\"'; " +
                    " end if; " +
                "end; ";

            builder.Append(queryText);
        }

        private static string GetOracleTriggerName(DatabaseGateway database, string triggerName)
        {
            // The schema prefix is removed and both sides are upper-cased, so "MyTrig" matches a
            // stored MYTRIG and returns the name as the catalog spells it.
            triggerName = database.Naming.GetTableNameOnly(triggerName);
            string query =
                " select trigger_name" +
                "   from user_triggers " +
                "   where UPPER(trigger_name) = UPPER('" + triggerName?.Replace("'", "''") + "')";

            var q = new Select.RawQuery(database, query);
            return q.ExecuteScalar<string>(false);
        }
    }
}
