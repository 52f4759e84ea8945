/*
 * Reads the new key on Oracle by running a query right away rather than producing batch text. The
 * text-producing methods and PostgreSQL execution throw NotSupportedException.
 */
using System.Text;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Database.Sequences;

namespace SelroLia.DOCs.Database.ChangingData
{
	internal class OracleIdentityReader : IdentityReader
	{
		internal override object ExecuteOracle(ExecuteType type, string table, DatabaseGateway database)
		{
            Sequence sequence = SequencesInfoReader.GetTablePrimaryKeySequence(database, database.Naming.GetTableNameOnly(table));
            if (sequence != null)
            {
                // CURRVAL gives the value last produced by NEXTVAL of that sequence in the same
                // session, so the insert must already have drawn from it on this connection.
                // Oracle raises an error otherwise.
                return database.Execute(
                        type,
                        "SELECT " + sequence.Name + ".CURRVAL FROM DUAL",
                        null,
                        CommandType.Text,
                        -1,
                        string.Empty,
                        1);
            }

            // A table without a primary-key sequence yields the boxed int 0.
            return 0;
		}

		internal override void AppendPostgreSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override void AppendSetSqlVariableText(StringBuilder builder, string variable, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override void AppendSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override object ExecutePostgreSql(ExecuteType type, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}
	}
}
