/*
 * Defines how the key of a just-inserted row is obtained. ExecuteOracle and ExecutePostgreSql run
 * a query at once and return its result, the two batch methods append a statement to SQL text, and
 * AppendSetSqlVariableText writes an assignment to a SQL Server variable. Each platform reader
 * implements only the part its platform uses and throws NotSupportedException for the rest.
 */
using System.Text;
using System.Data.Common;
using SelroLia.DOCs.Database.Sequences;

namespace SelroLia.DOCs.Database.ChangingData
{
    public abstract class IdentityReader
    {
        internal abstract object ExecuteOracle(ExecuteType type, string table, DatabaseGateway database);
        internal abstract object ExecutePostgreSql(ExecuteType type, string table, DatabaseGateway database);

        internal abstract void AppendPostgreSqlBatchText(StringBuilder builder, string table, DatabaseGateway database);
        internal abstract void AppendSqlBatchText(StringBuilder builder, string table, DatabaseGateway database);
        internal abstract void AppendSetSqlVariableText(StringBuilder builder, string variable, string table, DatabaseGateway database);
    }

    internal class FixedValueIdentityReader : IdentityReader
    {
        private readonly object _value;

        /// <summary>
        /// A null value is replaced by EscapedValue.DbNull. The stored value is written into SQL
        /// through its string form, and both Execute methods return it with no database call.
        /// </summary>
        public FixedValueIdentityReader(object value)
        {
            _value = value ?? EscapedValue.DbNull;
        }

        internal override void AppendSetSqlVariableText(StringBuilder builder, string variable, string table, DatabaseGateway database)
        {
            builder.AppendFormat("SET {0} = {1};", variable, _value);
        }

        internal override void AppendSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
        {
            builder.AppendFormat("SELECT {0};", _value);
        }

        /// <summary>
        /// Appends nothing, so a PostgreSQL batch gets no extra statement from this reader.
        /// </summary>
        internal override void AppendPostgreSqlBatchText(StringBuilder builder, string table, DatabaseGateway database) { }

        internal override object ExecuteOracle(ExecuteType type, string table, DatabaseGateway database)
        {
			return _value;
        }

		internal override object ExecutePostgreSql(ExecuteType type, string table, DatabaseGateway database)
        {
            return _value;
        }
    }
}
