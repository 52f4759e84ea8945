/*
 * Checks a diagnostics session's settings and its target database before diagnostics run, and
 * reports every failure by throwing, so a normal return means the check passed. CheckSettings
 * accepts only DatabaseDiagnosticsSessionSettings, passes the target database to the inherited
 * CheckDatabase, then rejects platforms outside DatabaseServerType and duplicate procedure types.
 * CheckDatabaseInfo runs the shared checks first and then sends the gateway to a check for its
 * server type. Each of those checks loads the server's system variables on demand through a
 * short-lived session before testing them. CheckDiagnosticsPossibility compares the database
 * version against one supported value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	public class ChecksHelper : ConsoleCommons.Helpers.ChecksHelper
	{
		/// <summary>
		/// The only database version accepted unless AllowVersionMismatch is set; it is compared by
		/// exact equality, so any other value, higher or lower, fails.
		/// </summary>
		private const int SupportedDatabaseVersion = 180003000;

		public override void CheckSettings(object settings)
		{
			// The type pattern fails for null as well as for any other type, so a null settings
			// object also reaches this throw.
			if (!(settings is DatabaseDiagnosticsSessionSettings castedSettings))
			{
				throw new ArgumentNullException(nameof(settings), string.Format(Resources.SettingsObjectIsNotTypeOf, typeof(DatabaseDiagnosticsSessionSettings)));
			}

			CheckDatabase(castedSettings.TargetDatabase);

			// Array.IndexOf over the defined enum values catches a number cast to
			// DatabaseServerType that matches no named member: such a value gives -1 and is
			// rejected.
			if (Array.IndexOf(Enum.GetValues(typeof(DatabaseServerType)), castedSettings.TargetDatabase.Platform) < 0)
			{
				throw new PlatformNotSupportedException(string.Format(Resources.PlatformNotSupportedInCurrentAppVersion, castedSettings.TargetDatabase.Platform));
			}

			// The duplicate check on procedures runs only after the database and platform checks
			// have passed.
			CheckDiagnosticProcedures(castedSettings.DiagnosticProceduresSettings);
		}

		public override void CheckDatabaseInfo(DatabaseInfo databaseInfo, bool checkIsDocsDatabase = true)
		{
			// The shared checks run first, so the dispatch below never sees a null info object or
			// a null gateway.
			CheckCommonDatabaseInfo(databaseInfo);

			if (databaseInfo.DatabaseServer == DatabaseServerType.SqlServer)
			{
				CheckSqlServerDatabase(databaseInfo.Database);
			}
			else if (databaseInfo.DatabaseServer == DatabaseServerType.Oracle)
			{
				CheckOracleDatabase(databaseInfo.Database);
			}
			else if (databaseInfo.DatabaseServer == DatabaseServerType.PostgreSql)
			{
				CheckPostgreSqlDatabase(databaseInfo.Database);
			}
			else
			{
				// Any server type other than the three handled above ends here.
				throw new PlatformNotSupportedException(databaseInfo.DatabaseServer.EnumToString());
			}
		}

		/// <summary>
		/// Checks run in a fixed order: null info, null gateway, database existence, then the DOCs
		/// flag. The first failure throws. In the null-gateway message, a missing server or user is
		/// replaced by a placeholder text.
		/// </summary>
		private static void CheckCommonDatabaseInfo(DatabaseInfo databaseInfo)
		{
			if (databaseInfo is null)
			{
				throw new ArgumentNullException(nameof(databaseInfo), string.Format(Resources.NoDatabaseInfo, typeof(DatabaseDiagnosticsSessionSettings)));
			}

			if (databaseInfo.Database is null)
			{
				throw new ArgumentNullException(nameof(Database), string.Format(Resources.FormatDatabaseNotAvailableOrNotFound, Resources.DatabaseServerNotAvailable, databaseInfo.Server ?? Resources.PlaceholderServer, databaseInfo.Port, databaseInfo.User ?? Resources.PlaceholderUser));
			}

			if (!databaseInfo.Exists)
			{
				throw new ArgumentException(string.Format(Resources.FormatProblemWithDatabase, Resources.DatabaseNotAvaliableOrNotFound, databaseInfo.DatabaseName, databaseInfo.Server, databaseInfo.Port, databaseInfo.User));
			}

			if (!databaseInfo.IsDOCsDatabase)
			{
				throw new ArgumentException(string.Format(Resources.FormatProblemWithDatabase, Resources.SelroLiaDOCsDatabaseOnly, databaseInfo.DatabaseName, databaseInfo.Server, databaseInfo.Port, databaseInfo.User));
			}
		}

		private static void CheckSqlServerDatabase(DatabaseGateway databaseGateway)
		{
			if (!(databaseGateway is SqlDatabaseGateway gateway))
			{
				throw new PlatformNotSupportedException(Resources.SqlServerNotFound);
			}

			// System variables are loaded only when absent, inside a session that the using block
			// disposes right after the reload. Variables that are already loaded are reused.
			if (gateway.Features.SystemVariables is null)
			{
				using (gateway.CreateSession())
				{
					gateway.Features.ReloadDatabaseVariables(databaseGateway.DatabaseName);
				}
			}

			// This check passes only when the variables are SqlSystemVariables and their
			// ClrVersion is at least the version parsed from Resources.ValueVersion. A missing
			// ClrVersion fails, and the message then shows no found version.
			if (!(gateway.Features.SystemVariables is SqlSystemVariables variables) 
				|| variables.ClrVersion is null || variables.ClrVersion < new Version(Resources.ValueVersion))
			{
				throw new PlatformNotSupportedException(string.Format(Resources.FormatSqlServerNeedSupportNETFramework4, Resources.SqlServerNeedSupportNETFramework4, Environment.NewLine, Resources.AvaliableVersion, (gateway.Features.SystemVariables as SqlSystemVariables)?.ClrVersion));
			}
		}

		private static void CheckOracleDatabase(DatabaseGateway databaseGateway)
		{
			if (!(databaseGateway is OracleDatabaseGateway gateway))
			{
				throw new PlatformNotSupportedException(Resources.OracleNotFound);
			}

			if (gateway.Features.SystemVariables is null)
			{
				using (gateway.CreateSession())
				{
					gateway.Features.ReloadDatabaseVariables(databaseGateway.DatabaseName);
				}
			}

			// Unlike SQL Server, no version threshold applies here; the variables only need to be
			// of the Oracle type once loaded.
			if (!(gateway.Features.SystemVariables is OracleSystemVariables))
			{
				throw new PlatformNotSupportedException(Resources.OracleVersionNotDefined);
			}
		}

		private static void CheckPostgreSqlDatabase(DatabaseGateway databaseGateway)
		{
			if (!(databaseGateway is PostgreSqlDatabaseGateway gateway))
			{
				throw new PlatformNotSupportedException(Resources.PostgreSqlNotFound);
			}

			if (gateway.Features.SystemVariables is null)
			{
				using (gateway.CreateSession())
				{
					gateway.Features.ReloadDatabaseVariables(databaseGateway.DatabaseName);
				}
			}

			if (!(gateway.Features.SystemVariables is PostgreSqlSystemVariables))
			{
				throw new PlatformNotSupportedException(Resources.PostgreSqlVersionNotDefined);
			}
		}

		public static void CheckDiagnosticsPossibility(DatabaseInfo targetDatabaseInfo, DatabaseDiagnosticsSessionSettings settings)
		{
			// Проверка поддерживаемости версии базы - самая нужная проверка
			CheckSupportedDBVersion(targetDatabaseInfo, settings);
		}

		private static void CheckSupportedDBVersion(DatabaseInfo targetDatabaseInfo, DatabaseDiagnosticsSessionSettings settings)
		{
			// AllowVersionMismatch skips the comparison entirely; otherwise the version must equal
			// SupportedDatabaseVersion.
			if (settings.AllowVersionMismatch || targetDatabaseInfo.DatabaseVersion == SupportedDatabaseVersion)
			{
				return;
			}

			throw new InvalidOperationException(
				string.Format(Resources.DatabaseIncompatibleVersion, targetDatabaseInfo.DatabaseVersion, SupportedDatabaseVersion, Environment.NewLine));
		}

		public static void CheckDiagnosticProcedures(List<DatabaseDiagnosticsSettings> diagnosticProceduresSettings)
		{
			// Проверка на продублированные задания диагностики
			var alldiagnoses = diagnosticProceduresSettings.Select(x => x.Type);
			// Grouping by Type finds any type listed more than once: two entries with the same
			// Type form a group of count 2, which throws. An empty list passes, and a null list
			// makes the LINQ Select throw ArgumentNullException.
			if(alldiagnoses
				.GroupBy(a=> a)
				.Where(rt => rt.Count() > 1)
				.Select(r => r).Any())
			{
				throw new InvalidOperationException(Resources.DoublingDiagnosticProcedures);
			}
		}
	}
}
