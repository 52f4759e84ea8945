/*
 * Reads V$SESSION rows whose USERNAME equals the given name and returns them as OracleSession
 * objects in reader order.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit.Oracle
{
	internal static class OracleSessionReader
	{
		public static List<OracleSession> GetDatabaseSessions(DatabaseGateway systemDatabase, string databaseName)
		{
			var sessions = new List<OracleSession>();

			using (var databaseSession = new DatabaseSession(systemDatabase))
			{
				// A null name becomes empty, and single quotes are doubled for the SQL literal,
				// e.g. O'Neil becomes O''Neil.
				var escapedName = (databaseName ?? string.Empty).Replace("'", "''");
				var queryStr = "SELECT SID, SERIAL#, STATUS, USERNAME "
					+ " FROM V$SESSION WHERE USERNAME = '" + escapedName + "'";

				using (var reader = databaseSession.Database.ExecuteReader(queryStr))
				{
					while (reader.Read())
					{
						// Columns are read by position, matching the SELECT order SID, SERIAL#,
						// STATUS, USERNAME.
						var sid = reader.GetInt32(0);
						var serial = reader.GetInt32(1);
						var status = reader.GetNullableStringAsEmpty(2);
						var userName = reader.GetNullableStringAsEmpty(3);

						var session = new OracleSession(sid, serial, status, userName);
						sessions.Add(session);
					}
				}
			}

			return sessions;
		}
	}
}
