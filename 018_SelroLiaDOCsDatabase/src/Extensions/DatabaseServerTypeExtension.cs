/*
 * Maps a DatabaseServerType to the DatabaseEngine value for that server.
 */
using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Extensions
{
	public static class DatabaseServerTypeExtension
	{
		public static DatabaseEngine GetDatabaseEngine( this DatabaseServerType platform )
		{
			switch ( platform )
			{
				case DatabaseServerType.SqlServer:
					return DatabaseEngine.MSSQL2008R2_Plus;
				case DatabaseServerType.PostgreSql:
					return DatabaseEngine.PostgreSql;

				case DatabaseServerType.Oracle:
					return DatabaseEngine.Oracle11g_Plus;
			}

			// Any value other than SqlServer, PostgreSql or Oracle throws ArgumentException naming
			// it.
			throw new ArgumentException( $"Platform: {platform}" );
		}
	}
}
