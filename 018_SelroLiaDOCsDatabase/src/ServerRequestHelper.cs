using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Implements a helper class to create service requests to the database.
	/// </summary>
	public static class ServerRequestHelper
	{
		public static RawQuery CreateSetLockTimeoutQuery(DatabaseGateway database, int timeout)
		{
			// -1 means no lock timeout statement is needed, so null is returned.
			if (timeout == -1)
			{
				return null;
			}

			// Only SQL Server gets a statement; other servers get null, so callers must check for
			// null before running it.
			return database.DatabaseServer == DatabaseServerType.SqlServer
				? new RawQuery(database, $"SET LOCK_TIMEOUT {timeout}", true)
				: null;
		}
	}
}
