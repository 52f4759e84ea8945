/*
 * Builds, loads and saves DdoSettings for the console tool. CreateTemplate fills a fresh object
 * with bracketed placeholder values and preset switches, and DdoEngine writes that object out for
 * the /NEW command. Load reads a settings file through DdoSettingManager. If loading fails, Load
 * reports the error and returns a blank object from Create instead of throwing. Save is an
 * extension method that forwards to the same manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DbObfuscator.Properties;
using NLog;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorCore.Enums;

namespace SelroLia.DOCs.DbObfuscator
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DbObfuscator.Properties.Resources;

	internal static class DdoSettingsFactory
	{
		public static DdoSettings Create()
		{
			return new DdoSettings();
		}

		public static DdoSettings CreateTemplate()
		{
			DdoSettings settings = Create();

			// Bracketed strings are placeholders that the user replaces in the saved template.
			settings.Name = "[Configuration name]";
			settings.ObfuscateMode = ObfuscateMode.Default;
			settings.BackupFolder = "[Backup folder]";
			settings.DdoDatabaseName = "[Ddo_DatabaseName]";
			settings.DropBackup = false;
			settings.DropDdoDatabase = true;
			settings.UseExcluded = true;
			settings.UseIncluded = true;
			settings.IncludedReferences = new List<string>
			{
				SystemParameterGroups.Documents.ToString(),
				SystemParameterGroups.Folders.ToString(),
				SystemParameterGroups.Users.ToString()
			};
			settings.ExcludedReferences = new List<string>
			{
				SystemParameterGroups.Files.ToString()
			};
			settings.TruncateReferences = new List<string>
			{
				SystemParameterGroups.Certificates.ToString()
			};
			// The HashSet constructor copies the shared constant collection, so later edits to
			// this set leave the constant untouched.
			settings.ExcludeParameterTypes = new HashSet<ParameterTypeId>(DbObfuscatorCore.Consts.NotSupportedUniqueObfuscation);
			settings.Database.DatabaseFolder = "[Database folder]";
			settings.Database.DatabaseName = "[DatabaseName]";
			settings.Database.DatabasePassword = "[databasePassword]";
			settings.Database.Password = "[password]";
			settings.Database.Platform = DatabaseServerType.SqlServer;
			settings.Database.Port = 1433;
			settings.Database.Server = "[Server]";
			settings.Database.ServerHomePath = "[Server home path]";
			settings.Database.User = "[User]";
			settings.Database.UseWindowsIdentity = false;
			settings.SqlServerObfuscators = Path.Combine(PathHelper.AssemblyDirectory, typeof(SqlServerObfuscators.SqlServerObfuscators).Assembly.ManifestModule.ScopeName);
			settings.CreateBackup = true;
			settings.DisableAppBreaking = false;

			return settings;
		}

		public static DdoSettings Load(string fileName)
		{
			ILogger logger = DI.Container.Resolve<ILogger>();

			DdoSettings settings;
			try
			{
				settings = DdoSettingManager.Load(fileName);

				logger.Info($"* {Resources.SettingsFile}: '{fileName}'");

				if (settings.Database.UseWindowsIdentity)
				{
					logger.Info($"* {Resources.ApplyWindowsIdentity}");
				}

				return settings;
			}
			catch (Exception exc)
			{
				// Any load or parse error is printed to the console as a message tree, logged,
				// then swallowed. The caller gets the blank object from Create, never null, and
				// Program passes it on to CheckSettings.
				DI.Container.Resolve<ConsoleCommons.Helpers.OutputHelper>().WriteLn(ExceptionHelper.GetMessagesAsTree(exc));
				logger.Error(exc);
			}

			return Create();
		}

		public static void Save(this DdoSettings settings, string fileName)
		{
			DdoSettingManager.Save(settings, fileName, false);
		}
	}
}
