/*
 * Chooses the session class for the platform named in settings.TargetDatabase.Platform and
 * delegates construction to that class's Create. The database info, settings, logger and informer
 * are passed on unchanged. SQL Server, Oracle and PostgreSQL are handled; any other platform
 * throws PlatformNotSupportedException. The two overloads differ only in whether a cancellation
 * token is passed on to the session.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms;
using SelroLia.DOCs.DatabaseToolkit;
using System;
using System.Threading;
using SelroLia.DOCs.Database;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Factory
{
	public static class DatabaseDiagnosticsSessionFactory
	{
		public static DatabaseDiagnosticsSession Create(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer)
		{
			DatabaseDiagnosticsSession result;

			switch (settings.TargetDatabase.Platform)
			{
				case DatabaseServerType.SqlServer:
					result = SqlServerDiagnosticsSession.Create(databaseInfo, settings, logger, informer);
					break;
				case DatabaseServerType.Oracle:
					result = OracleDiagnosticsSession.Create(databaseInfo, settings, logger, informer);
					break;
				case DatabaseServerType.PostgreSql:
					result = PostgreSqlDiagnosticsSession.Create(databaseInfo, settings, logger, informer);
					break;
				default:
					// The switch reads the platform from the settings, while the exception text is
					// built from databaseInfo.DatabaseServer.
					throw new PlatformNotSupportedException(databaseInfo.DatabaseServer.EnumToString());
			}

			return result;
		}

		/// <summary>
		/// Same dispatch as the overload above, with the token handed to the chosen session's
		/// Create, so both overloads must list the same platforms.
		/// </summary>
		public static DatabaseDiagnosticsSession Create(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken)
		{
			DatabaseDiagnosticsSession result;

			switch (settings.TargetDatabase.Platform)
			{
				case DatabaseServerType.SqlServer:
					result = SqlServerDiagnosticsSession.Create(databaseInfo, settings, logger, informer, cancellationToken);
					break;
				case DatabaseServerType.Oracle:
					result = OracleDiagnosticsSession.Create(databaseInfo, settings, logger, informer, cancellationToken);
					break;
				case DatabaseServerType.PostgreSql:
					result = PostgreSqlDiagnosticsSession.Create(databaseInfo, settings, logger, informer, cancellationToken);
					break;
				default:
					throw new PlatformNotSupportedException(databaseInfo.DatabaseServer.EnumToString());
			}

			return result;
		}
	}
}
