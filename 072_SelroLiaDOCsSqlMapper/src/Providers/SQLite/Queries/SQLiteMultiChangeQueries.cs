/*
 * Builds SQLite statements that delete or update many rows from value sets held by the query. Both
 * classes split the rows into packets and write one statement per packet, joined with ";" and
 * blank lines into a single text. Each statement carries its packet's rows as a VALUES list from
 * QueryParts.BuildValues.
 */
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	/// <summary>
	/// Удаление строк, совпадающих по всем полям с одной из строк набора:
	/// DELETE FROM таблица WHERE (поля) IN (VALUES ...), по оператору на пакет.
	/// </summary>
	internal sealed class SQLiteMultiDeleteQuery : MultiDeleteQuery
	{
		public SQLiteMultiDeleteQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		/// <summary>
		/// With rowCount 7, packetSize 3 and packetCount 2, the blocks cover rows 0-2, 3-5 and 6.
		/// The final block always gets rowCount - startIndex rows.
		/// </summary>
		protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
		{
			int startIndex = 0;
			for (int i = 0; i < packetCount; i++)
			{
				BuildBlock(builder, context, startIndex, packetSize, tableName);
				builder.Append(";\r\n\r\n");
				startIndex += packetSize;
			}

			BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
		}

		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			AppendQueryName(builder);
			// A set row matches only when every listed field is equal, and a set row containing
			// NULL never matches.
			builder.Append("DELETE FROM ").Append(TableName).Append("\r\nWHERE (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(") IN (\r\n");
			QueryParts.BuildValues(builder, Database, _fields, startIndex, packetSize);
			builder.Append(')');
		}
	}

	/// <summary>
	/// Изменение строк по набору значений: WITH d (поля) AS (VALUES ...) UPDATE таблица AS t SET
	/// поле = d.поле FROM d WHERE t.ключ = d.ключ (UPDATE ... FROM - SQLite 3.33 и выше), по оператору
	/// на пакет.
	/// </summary>
	internal sealed class SQLiteMultiUpdateQuery : MultiUpdateQuery
	{
		public SQLiteMultiUpdateQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
		{
			int startIndex = 0;
			for (int i = 0; i < packetCount; i++)
			{
				BuildBlock(builder, context, startIndex, packetSize, tableName);
				builder.Append(";\r\n\r\n");
				startIndex += packetSize;
			}

			BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
		}

		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			// PrepareFields runs again for every packet with the table alias. It yields the SET
			// pairs and the key condition that is later passed to BuildWhereBlock.
			var (updateFields, where) = PrepareFields(Alias);

			AppendQueryName(builder);
			builder.Append("WITH ").Append(DataAlias).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(") AS (\r\n");
			QueryParts.BuildValues(builder, Database, _fields, startIndex, packetSize);
			builder.Append("\r\n)\r\nUPDATE ").Append(TableName).Append(" AS ").Append(Alias).Append("\r\n    SET ");

			bool first = true;
			foreach (var pair in updateFields)
			{
				if (!first)
					builder.Append(", ");
				first = false;
				// Each pair writes its Value on the left and the CTE column named by its Key on
				// the right, taken from DataAlias, which holds the packet's rows.
				builder.Append(pair.Value).Append(" = ").Append(DataAlias).Append('.').Append(pair.Key);
			}

			// FROM the CTE joins the packet's rows to the table, and the key equality that pairs
			// them comes from the where part.
			builder.Append("\r\nFROM ").Append(DataAlias);
			BuildWhereBlock(builder, context, where);
		}
	}
}
