/*
 * Returns the identity value that an insert most recently generated, using a different query for
 * each server. For Oracle it reads the current value of the table's sequence, for PostgreSQL it
 * calls lastval(), and for SQL Server batches it uses SCOPE_IDENTITY(). The Execute methods run
 * the query through the gateway, while the Append methods only add text to a batch being built.
 */
using System;
using System.Text;
using System.Data;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Structure;
using DatabaseGateway = SelroLia.DOCs.Database.DatabaseGateway;



namespace SelroLia.DOCs.Database.ChangingData
{
    class DefaultIdentityReader : IdentityReader
    {
        internal override System.Object ExecuteOracle(ExecuteType type, String table, DatabaseGateway database)
        {
            String sequenceName = CreateTableQueryBuilder.OraGenerateSequenceName(database, table);
            // CURRVAL only has a value once NEXTVAL has been called in the same session, so this
            // must run on the session that did the insert.
            return database.Execute(type, String.Format("SELECT {0}.CURRVAL FROM DUAL", sequenceName), null, System.Data.CommandType.Text);
        }

        internal override void AppendSqlBatchText(StringBuilder builder, String table, DatabaseGateway database)
        {
            builder.Append("SELECT SCOPE_IDENTITY();");
        }

        internal override System.Object ExecutePostgreSql(ExecuteType type, String table, DatabaseGateway database)
        {
            // lastval() ignores the table and returns the last sequence value drawn in this
            // session from any table.
            return database.Execute(type, "SELECT lastval();", null, System.Data.CommandType.Text);
        }

        internal override void AppendPostgreSqlBatchText(StringBuilder builder, String table, DatabaseGateway database)
        {
            builder.Append("SELECT lastval();");
        }

        internal override void AppendSetSqlVariableText(StringBuilder builder, String variable, String table, DatabaseGateway database)
        {
            // The variable name is inserted into the text as given, so it must already be a valid
            // SQL variable such as @id.
            builder.AppendFormat("SET {0} = SCOPE_IDENTITY();", variable);
        }
    }
}
