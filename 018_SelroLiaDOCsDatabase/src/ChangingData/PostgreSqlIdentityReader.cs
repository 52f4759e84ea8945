/*
 * Reads the new key on PostgreSQL with lastval(), either executed at once or appended to a batch;
 * the table argument is not used.
 */
using System.Text;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Database.Sequences;

namespace SelroLia.DOCs.Database.ChangingData
{
	internal class PostgreSqlIdentityReader : IdentityReader
	{
		internal override object ExecutePostgreSql(ExecuteType type, string table, DatabaseGateway database)
		{
			// lastval() returns the value last obtained by nextval in this session from any
			// sequence, so it must run right after the insert on the same connection.
			return database.Execute(
					type,
					"SELECT lastval();",
					null,
					CommandType.Text,
					-1,
					string.Empty,
					1);
		}

		internal override void AppendPostgreSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			builder.Append("SELECT lastval();");
		}

		internal override object ExecuteOracle(ExecuteType type, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override void AppendSqlBatchText(StringBuilder builder, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}

		internal override void AppendSetSqlVariableText(StringBuilder builder, string variable, string table, DatabaseGateway database)
		{
			throw new System.NotSupportedException();
		}
	}
}
