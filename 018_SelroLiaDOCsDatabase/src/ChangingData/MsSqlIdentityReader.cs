/*
 * Produces SQL Server text that reads a table's new key. When the table has a primary-key
 * sequence, the text reads the sequence's current_value from sys.sequences; otherwise it uses
 * SCOPE_IDENTITY(). The sequence is looked up by the table's bare name on every call. Only batch
 * text is produced; the direct-execution and PostgreSQL methods throw NotSupportedException.
 */
using System.Text;
using System.Data.Common;
using SelroLia.DOCs.Database.Sequences;

namespace SelroLia.DOCs.Database.ChangingData
{
	internal class MsSqlIdentityReader : IdentityReader
	{
		private const string _mssqlGetCurrentSequenceValue = "SELECT current_value FROM sys.sequences WHERE name = '{0}' ;";
		private const string _mssqlGetCurrentSequenceValueVar = "SELECT {0} = CONVERT(bigint, current_value) FROM sys.sequences WHERE name = '{1}' ;";

		internal override void AppendSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			Sequence sequence = SequencesInfoReader.GetTablePrimaryKeySequence(database, database.Naming.GetTableNameOnly(table));
			if (sequence == null)
			{
				// SCOPE_IDENTITY() returns the last identity value inserted in the current scope,
				// so this must follow the insert in the same batch.
				builder.Append("SELECT SCOPE_IDENTITY();");
			}
			else
			{
				builder.AppendFormat(_mssqlGetCurrentSequenceValue, sequence.Name);
			}
		}

		internal override void AppendSetSqlVariableText(StringBuilder builder, string variable, string table, DatabaseGateway database)
		{
			Sequence sequence = SequencesInfoReader.GetTablePrimaryKeySequence(database, database.Naming.GetTableNameOnly(table));
			if (sequence == null)
			{
				builder.AppendFormat("SET {0} = SCOPE_IDENTITY();", variable);
			}
			else
			{
				// The variable form converts current_value to bigint before assigning it.
				builder.AppendFormat(_mssqlGetCurrentSequenceValueVar, variable, sequence.Name);
			}
		}

		internal override object ExecuteOracle(ExecuteType type, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override object ExecutePostgreSql(ExecuteType type, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override void AppendPostgreSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}
	}
}
