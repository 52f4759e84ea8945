/*
 * Splits a multi-row PostgreSQL insert into several statements separated by semicolons. Each
 * statement has the begin part, a slice of rows and a RETURNING part.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет запрос вставки множества данных PostgreSql.</summary>
	internal sealed class PostgreSqlMultiInsertQuery<TResult> : MultiInsertQuery<TResult>
	{
		public PostgreSqlMultiInsertQuery(Database database, string tableName) : base(database, tableName) {}

		protected override void BuildBlock(StringBuilder builder, SqlContext context,
			int startIndex, int packetSize, string tableName)
		{
			BuildSqlBegin(builder);
			BuildSqlEnd(builder, context, startIndex, packetSize);
			BuildSqlReturning(builder);
		}

		protected override void BuildPacketBlock(StringBuilder builder, SqlContext context,
			int packetSize, int packetCount, int rowCount, string tableName)
		{
			int index = 0;

			// Example: rowCount 2500, packetSize 1000 and packetCount 2 give blocks at 0 and 1000
			// of 1000 rows each. The final block then starts at 2000 with 500 rows.
			for (int p = 0; p < packetCount; p++)
			{
				BuildBlock(builder, context, index, packetSize, tableName);
				builder.Append(";\r\n\r\n");
				index += packetSize;
			}

			BuildBlock(builder, context, index, rowCount - index, tableName);
		}
	}
}
