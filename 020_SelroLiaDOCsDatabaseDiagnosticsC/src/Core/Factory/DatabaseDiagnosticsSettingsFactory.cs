/*
 * Builds, loads and saves the settings for one database diagnostics session. Create returns a bare
 * settings object, and the other builders start from it: CreateTemplate fills it with placeholder
 * texts and one entry per diagnostics type, while GenerateFromDiagnosticServiceParams copies
 * connection details from a setup configuration and adds only the checks switched on there. Load
 * reads a saved file as binary or XML, clears or decrypts the credentials, and falls back to a
 * bare object when the file is absent. Save writes the object back as XML unless asked for binary.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Diagnostics;
using SelroLia.DOCs.IoC;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Factory
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	public static class DatabaseDiagnosticsSettingsFactory
	{
		public static DatabaseDiagnosticsSessionSettings Create()
		{
			return new DatabaseDiagnosticsSessionSettings();
		}

		public static DatabaseDiagnosticsSessionSettings CreateTemplate()
		{
			DatabaseDiagnosticsSessionSettings result = Create();

			result.Name = Texts.SettingsConfigurationName;
			result.TargetDatabase.DatabaseFolder = Texts.SettingsDatabaseFolder;
			result.TargetDatabase.DatabaseName = Texts.SettingsDatabaseName;
			result.TargetDatabase.DatabasePassword = Texts.SettingsDatabasePassword;
			result.TargetDatabase.Password = Texts.SettingsPassword;
			result.TargetDatabase.Platform = DatabaseServerType.SqlServer;
			// 1433 is the standard SQL Server port, matching the platform set just above.
			result.TargetDatabase.Port = 1433;
			result.TargetDatabase.Server = Texts.SettingsServer;
			result.TargetDatabase.ServerHomePath = Texts.SettingsServerHomePage;
			result.TargetDatabase.User = Texts.SettingsUserName;
			result.TargetDatabase.UseWindowsIdentity = false;

			// Every value of DatabaseDiagnosticsTypes except None gets exactly one entry, so the
			// template lists all procedures in the order AllValues yields them.
			AdvancedEnumsExtensions.EnumHelper<DatabaseDiagnosticsTypes>.AllValues.Where(x => !x.Equals(DatabaseDiagnosticsTypes.None)).ForEach(x =>
			{
				result.DiagnosticProceduresSettings.Add(new DatabaseDiagnosticsSettings
				{ Type = x });
			});

			return result;
		}

		public static DatabaseDiagnosticsSessionSettings Load(string fileName)
		{
			// The format comes from the name alone: "s.XML " (case and trailing spaces ignored) is
			// read as XML, and "s.cfg" is read as binary. Save chooses by its flag instead, so an
			// XML file reloads as XML only under a .xml name.
			bool binary = !fileName.TrimEnd().EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase);

			try
			{
				if (File.Exists(fileName))
				{
					DatabaseDiagnosticsSessionSettings result = binary ? BinarySerializerHelper.OpenBinary<DatabaseDiagnosticsSessionSettings>(fileName) : XmlHelper.DeserializeFromFile<DatabaseDiagnosticsSessionSettings>(fileName);

					// Under Windows identity the stored user and password are dropped before
					// decryption, so the decrypt call below receives null for Password.
					if (result.TargetDatabase!.UseWindowsIdentity)
					{
						result.TargetDatabase.User = null;
						result.TargetDatabase.Password = null;
					}

					// The decrypted text replaces the stored value only when it is non-empty; a
					// null or empty result leaves the loaded value as it was.
					string? decryptedPassword = AesPassManager.DecryptPassword(result.TargetDatabase.Password, false, out _);

					if (!string.IsNullOrEmpty(decryptedPassword))
					{
						result.TargetDatabase.Password = decryptedPassword;
					}

					string? decryptedDatabasePassword = AesPassManager.DecryptPassword(result.TargetDatabase.DatabasePassword, false, out _);

					if (!string.IsNullOrEmpty(decryptedDatabasePassword))
					{
						result.TargetDatabase.DatabasePassword = decryptedDatabasePassword;
					}

					result.TargetDatabase.DatabaseFolder =
						result.TargetDatabase.DatabaseFolder.PathRemoveBackslash();

					return result;
				}
			}
			catch (Exception ex)
			{
				// Read or decrypt failures are logged through the ILogger resolved from DOCsIoC
				// and then rethrown unchanged, so callers still see the original exception.
				string? outputMessage = ex.ToStringCustom();
				var _logger = DOCsIoC.GetRequired<Microsoft.Extensions.Logging.ILogger>();
				_logger.LogError(ex, outputMessage);
				throw;
			}

			// A missing file is not an error: the caller gets a bare settings object, without the
			// placeholders CreateTemplate would add.
			return Create();
		}

		/// <summary>
		/// Extension method on the settings; with the default flag the file is written as XML
		/// whatever its name.
		/// </summary>
		public static void Save(this DatabaseDiagnosticsSessionSettings settings, string fileName, bool asBinary = false)
		{
			if (asBinary)
			{
				BinarySerializerHelper.SaveBinary(fileName, settings);
			}
			else
			{
				XmlHelper.Serialize(fileName, settings);
			}
		}

		public static DatabaseDiagnosticsSessionSettings GenerateFromDiagnosticServiceParams(DiagnosticsServiceParams parameters)
		{
			DatabaseDiagnosticsSessionSettings result = Create();

			result.Name = Texts.SettingsConfigurationName;

			SetupDatabaseInfo databaseSetup = parameters.SetupConfiguration.Database;
			// Each connection field is copied as the setup holds it, passwords included, with no
			// decryption or encryption step here.
			SetupDatabaseInfo databaseDiagnostics = result.TargetDatabase!;

			databaseDiagnostics.DatabaseFolder = databaseSetup.DatabaseFolder;
			databaseDiagnostics.DatabaseName = databaseSetup.DatabaseName;
			databaseDiagnostics.DatabasePassword = databaseSetup.DatabasePassword;
			databaseDiagnostics.Password = databaseSetup.Password;
			databaseDiagnostics.Platform = databaseSetup.Platform;
			databaseDiagnostics.Port = databaseSetup.Port;
			databaseDiagnostics.Server = databaseSetup.Server;
			databaseDiagnostics.ServerHomePath = databaseSetup.ServerHomePath;
			databaseDiagnostics.User = databaseSetup.User;
			databaseDiagnostics.UseWindowsIdentity = databaseSetup.UseWindowsIdentity;

			DiagnosticsSetupParameters diagnosticParameters = parameters.SetupConfiguration.DiagnosticsSetupParametersConfig;
			var diagnosticProcedureSettings = result.DiagnosticProceduresSettings;

			// One entry is added per enabled flag, in this fixed order; with every flag off the
			// procedure list stays empty.
			if (diagnosticParameters.SystemTables)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.SystemTablesDiagnostics });
			if (diagnosticParameters.SystemColumns)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.SystemColumnsDiagnostics });
			if (diagnosticParameters.ParameterGroups)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.InitialParameterGroupsDiagnostics });
			if (diagnosticParameters.Parameters)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.InitialParametersDiagnostics });
			if (diagnosticParameters.ExistingTablesAndColumns)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.DatabaseObjectsDiagnostics });
			if (diagnosticParameters.ExistingReferenceOnTable)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.TableNamesDiagnostics });
			if (diagnosticParameters.ExistingReferenceOnColumn)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.FieldNamesDiagnostics });
			if (diagnosticParameters.NotIndexedForeingKeys)
				diagnosticProcedureSettings.Add(new DatabaseDiagnosticsSettings { Type = DatabaseDiagnosticsTypes.ForeignKeysIndexingDiagnostics });

			return result;
		}
	}
}
