using System;
using System.Collections.Generic;
using System.Data.Common;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Sequences
{
	/// <summary>
	/// Takes values from a database sequence: the SQL comes from the builder of the server's
	/// platform (SequencesMsSql, SequencesOracle, SequencesPostgreSql), which also rejects servers
	/// without sequence support.
	/// </summary>
	public static class Sequences
	{
		/// <summary>
		/// The next value of the sequence.
		/// </summary>
		public static long GetNextSequenceValue(DatabaseGateway database, string sequenceName)
		{
			string sql = GetPlatformSql(database,
				() => SequencesMsSql.GetNextSequenceValueSql(database, sequenceName),
				() => SequencesOracle.GetNextSequenceValueSql(database, sequenceName),
				() => SequencesPostgreSql.GetNextSequenceValueSql(database, sequenceName));

			return Convert.ToInt64(database.ExecuteScalar(sql));
		}

		/// <summary>
		/// <paramref name="itemsToGenerate"/> next values of the sequence, one a row of the query.
		/// </summary>
		public static IEnumerable<long> GetSequenceValuesRange(DatabaseGateway database, string sequenceName, int itemsToGenerate)
		{
			string sql = GetPlatformSql(database,
				() => SequencesMsSql.GetReadSequenceValuesRangeSql(database, sequenceName, itemsToGenerate),
				() => SequencesOracle.GetReadSequenceValuesRangeSql(database, sequenceName, itemsToGenerate),
				() => SequencesPostgreSql.GetReadSequenceValuesRangeSql(database, sequenceName, itemsToGenerate));

			var values = new List<long>(itemsToGenerate);
			using (DbDataReader reader = database.ExecuteReader(sql))
			{
				while (reader.Read())
					values.Add(Convert.ToInt64(reader.GetValue(0)));
			}

			return values;
		}

		private static string GetPlatformSql(DatabaseGateway database, Func<string> msSql, Func<string> oracle, Func<string> postgreSql)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return msSql();
				case DatabaseServerType.Oracle:
					return oracle();
				case DatabaseServerType.PostgreSql:
					return postgreSql();
				default:
					throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");
			}
		}
	}
}
