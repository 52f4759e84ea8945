/*
 * Ends Oracle sessions by issuing one ALTER SYSTEM KILL SESSION per session.
 */
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit.Oracle
{
	internal static class OracleSessionKiller
	{
		public static void KillSessions(DatabaseGateway systemDatabase, System.Collections.Generic.List<OracleSession> sessions)
		{
			// All kills run inside one DatabaseSession; an empty list opens it and issues nothing.
			using (new DatabaseSession(systemDatabase))
			{
				foreach (var session in sessions)
				{
					KillSession(systemDatabase, session);
				}
			}
		}

		private static void KillSession(DatabaseGateway systemDatabase, OracleSession session)
		{
			// SID and serial form the session key, e.g. Sid 12 and Serial 345 give '12,345'.
			var cmdText = $" ALTER SYSTEM KILL SESSION '{session.Sid},{session.Serial}'";
			systemDatabase.ExecuteNonQuery(cmdText);
		}
	}
}
