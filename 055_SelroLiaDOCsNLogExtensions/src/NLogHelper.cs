/*
 * Adjusts the running NLog configuration: it finds targets by name, switches log levels on the
 * rules that write to a target, snapshots and restores those levels, and points file targets at a
 * computed logs folder. The static properties hold the chosen logs folder and product folder name
 * across calls. ConfigureNLogServerNameFolder and ReconfigureLoggers each compute a folder and
 * rewrite FileTarget paths. Both end with ReconfigExistingLoggers so that loggers already created
 * use the new settings. A dictionary from SaveTargetLevels can be passed to RestoreTargetLevels to
 * undo changes made by EnableLogLevel or DisableLogLevel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using NLog.Targets;
using NLog.Config;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.NLog.Extensions
{
	/// <summary>
	/// Класс реализует обработку логирования.
	/// </summary>
	public static class NLogHelper
	{
		/// <summary>
		/// Задаёт источник для цели записи в системный журнал событий.
		/// </summary>
		/// <param name="targetName">Имя цели.</param>
		/// <param name="sourceName">Имя источника.</param>
		/// <returns>Если значение истина - операция прошла успешно. Если значение ложь - операция закончилась не успехом.</returns>
		public static bool SetEventLogTargetSource( string targetName = NLogConstants.LogTargets.System, string sourceName = NLogConstants.EventLogSources.Server )
		{
			// The as cast gives null both when no target has the name and when the target is not
			// an EventLogTarget, and both cases return false.
			EventLogTarget target = FindTarget( targetName ) as EventLogTarget;

			if( target != null )
			{
				target.Source = sourceName;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Ищет цель по имени.
		/// </summary>
		/// <param name="targetName">Имя цели.</param>
		/// <returns>The target.</returns>
		public static Target FindTarget( string targetName )
		{
			// The name match is exact and case-sensitive, and the first match wins. The result is
			// null when nothing matches.
			return LogManager.Configuration.AllTargets.FirstOrDefault( t => t.Name == targetName );
		}

		/// <summary>
		/// Enables the log level.
		/// </summary>
		/// <param name="targetName">Имя цели.</param>
		/// <param name="level">The level.</param>
		public static void EnableLogLevel( string targetName, LogLevel level )
		{
			Target target = LogManager.Configuration.AllTargets.FirstOrDefault( t => t.Name == targetName );

			if( target == null )
				return;

			foreach( LoggingRule rule in LogManager.Configuration.LoggingRules )
			{
				// Only rules that write to the target and lack the level are changed. The level is
				// switched on for the whole rule, so other targets on the same rule are affected
				// too.
				if( rule.IsLoggingEnabledForLevel( level ) || !rule.Targets.Contains( target ) )
					continue;

				rule.EnableLoggingForLevel( level );
			}
		}

		/// <summary>
		/// Disables the log level.
		/// </summary>
		/// <param name="targetName">Имя цели.</param>
		/// <param name="level">The level.</param>
		public static void DisableLogLevel( string targetName, LogLevel level )
		{
			Target target = LogManager.Configuration.AllTargets.FirstOrDefault( t => t.Name == targetName );

			if( target == null )
				return;

			foreach( LoggingRule rule in LogManager.Configuration.LoggingRules )
			{
				// This mirrors EnableLogLevel: rules that already lack the level, or that do not
				// write to the target, are left alone.
				if( !rule.IsLoggingEnabledForLevel( level ) || !rule.Targets.Contains( target ) )
					continue;

				rule.DisableLoggingForLevel( level );
			}
		}

		/// <summary>
		/// Сохраняет текущее состояние всех уровней для <see cref="LoggingRule"/>. Связанных с целью с именем <param name="targetName" />.
		/// </summary>
		/// <param name="targetName">Имя цели.</param>
		/// <returns>Информация о текущем состоянии уровня для <see cref="LoggingRule"/>.</returns>
		public static Dictionary<LoggingRule, List<LogLevel>> SaveTargetLevels( string targetName )
		{
			Dictionary<LoggingRule, List<LogLevel>> result = new Dictionary<LoggingRule, List<LogLevel>>();
			Target target = LogManager.Configuration.AllTargets.FirstOrDefault( t => t.Name == targetName );

			if( target == null )
				return result;

			foreach( LoggingRule rule in LogManager.Configuration.LoggingRules )
			{
				if( !rule.Targets.Contains( target ) )
					continue;

				// The levels are copied into a new list, so later changes to the rule do not alter
				// the snapshot.
				result[ rule ] = new List<LogLevel>( rule.Levels );
			}

			return result;
		}

		/// <summary>
		/// Восстанавливает состояние уровней для всех <see cref="LoggingRule"/>. Связанных с целью с именем <param name="targetName" />. 
		/// Состояние содержится в <param name="levels" />.
		/// </summary>
		/// <param name="targetName">Имя цели.</param>
		/// <param name="levels">The levels.</param>
		public static void RestoreTargetLevels( string targetName, Dictionary<LoggingRule, List<LogLevel>> levels )
		{
			Target target = LogManager.Configuration.AllTargets.FirstOrDefault( t => t.Name == targetName );

			// A missing target, a null snapshot or an empty snapshot all leave every rule
			// unchanged.
			if( target == null || levels == null || levels.Count == 0 )
				return;

			foreach( LoggingRule rule in LogManager.Configuration.LoggingRules )
			{
				// Rules are found by dictionary key lookup, so only the rule instances captured by
				// SaveTargetLevels are restored.
				if( !levels.ContainsKey( rule ) || !rule.Targets.Contains( target ) )
					continue;

				// Every level is cleared first, so levels absent from the snapshot end up off. For
				// example, with a snapshot of {Info, Warn} and Debug enabled afterwards, Debug is
				// switched off again.
				foreach( LogLevel level in LogLevel.AllLoggingLevels )
				{
					rule.DisableLoggingForLevel( level );
				}

				foreach( LogLevel level in levels[ rule ] )
				{
					rule.EnableLoggingForLevel( level );
				}
			}
		}

		public static string AppNamelogFolder { get; set; } = NLogConstants.ApplicationFolders.DocsServer;

		public static string ServerLogsFolder
		{
			get { return _serverLogsFolder; }
			set { _serverLogsFolder = value; }
		}

		public static bool IsSetServerLogsFolder => !string.IsNullOrWhiteSpace( _serverLogsFolder );

		/// <summary>
		/// An empty value means no folder has been set, and IsSetServerLogsFolder reports false.
		/// </summary>
		private static string _serverLogsFolder = string.Empty;

		public static void ConfigureGlobalDiagnosticsContext()
		{
			GlobalDiagnosticsContext.Set( "productVersion", "18.0.3.0" );
			DateTime utcNow = DateTime.UtcNow;
			// The start time is written only if it is absent, so repeated calls keep the first
			// timestamp. The version value is overwritten on every call.
			if( !GlobalDiagnosticsContext.Contains( "startTime" ) )
				GlobalDiagnosticsContext.Set( "startTime", utcNow.ToString( "yyyy-MM-dd_HH-mm-ss" ) );
		}

		public static string ServerNameFolder { get; private set; } = @"Example Vendor\T-FLEX DOCs Server 14";

		public static void ConfigureNLogServerNameFolder( string productKey )
		{
			// On non-Linux systems the product key becomes the folder segment under
			// CommonApplicationData.
			ServerNameFolder = productKey;
			ConfigureGlobalDiagnosticsContext();

			string dirName = Path.GetDirectoryName( typeof( NLogHelper ).Assembly.Location );

			// On Linux the logs go into a Logs folder beside the assembly. Otherwise they go under
			// CommonApplicationData, then the product key, then Logs.
			if( CurrentOperatingSystem.IsLinux() )
			{
				ServerLogsFolder = Path.Combine( dirName, "Logs" );
			}
			else
			{
				ServerLogsFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), ServerNameFolder, "Logs" );
			}

			// A null configuration and a configuration with zero named targets both fall through
			// to the default configuration.
			if( LogManager.Configuration?.ConfiguredNamedTargets?.Count > 0 )
			{
				string absFileName = ServerLogsFolder + Path.DirectorySeparatorChar;

				foreach( var target in LogManager.Configuration.ConfiguredNamedTargets.OfType<FileTarget>() )
				{
					string fileName = target.FileName.ToString();
					// Only file targets whose path text starts with the ProgramData placeholder
					// are rewritten.
					if( !fileName.StartsWith( NLogConstants.LogFolders.ProgramData ) )
						continue;

					// The placeholder is replaced by the logs folder plus a trailing separator.
					// Single quotes are then trimmed from both ends, and forward slashes become
					// the platform separator.
					fileName = fileName.Replace( NLogConstants.LogFolders.ProgramData, absFileName );
					fileName = fileName.Trim( new[] { '\'' } );
					fileName = fileName.Replace( "/", Path.DirectorySeparatorChar.ToString() );
					target.FileName = fileName;
				}
			}
			else
			{
				NLogDefaultConfig.CreateConfig();
			}

			// This applies the changed targets to loggers that already exist.
			LogManager.ReconfigExistingLoggers();
		}

		public static void EndWork()
		{
			// Buffered events are flushed before shutdown, so they are written and not dropped.
			LogManager.Flush();
			LogManager.Shutdown();
		}

		public static Logger Log { get; } = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Определяет наличие правила логгирования для имени заданного в параметре.
		/// </summary>
		/// <param name="ruleName">Имя правила.</param>
		/// <returns>Если значение истина - правило НАЙДЕН. Если значение ложь - правило НЕ НАЙДЕН.</returns>
		public static bool RuleExists( string ruleName )
		{
			if( LogManager.Configuration == null )
				return false;

			// The lambda parameter is a rule. Its logger name pattern is compared
			// case-insensitively under the current culture.
			return LogManager.Configuration.LoggingRules.Any( target => target.LoggerNamePattern.Equals( ruleName, StringComparison.CurrentCultureIgnoreCase ) );
		}

		public static void ReconfigureLoggers( LoggingSettings settings )
		{
			var executingAssembly = new FileInfo( Assembly.GetExecutingAssembly().Location );

			string configFile = settings.ConfigFile;

			// A config path that is not found as given is resolved against the executing
			// assembly's directory. If it is still missing, the path becomes empty.
			if( !File.Exists( configFile ) )
			{
				configFile = Path.Combine( executingAssembly.Directory.FullName, configFile );
				if( !File.Exists( configFile ) )
					configFile = string.Empty;
			}

			// Without a config file the current configuration is kept and only reapplied to
			// existing loggers.
			if( string.IsNullOrEmpty( configFile ) || !File.Exists( configFile ) )
			{
				LogManager.ReconfigExistingLoggers();
				return;
			}

			// Errors in the XML configuration are not thrown while it loads.
			LogManager.ThrowConfigExceptions = false;
			LogManager.Configuration = new XmlLoggingConfiguration( configFile );

			string folder = settings.Folder;

			if( settings.IsNetworkResource )
			{
				// This builds a UNC path. For example, server "srv" and folder "logs" give
				// \\srv\logs on Windows.
				folder = @"\\" + Path.Combine( settings.ImpersonationSettings.Server, settings.Folder );

				// The impersonation is created once and stored on settings, so later calls reuse
				// it. It is skipped when no user is given.
				if( settings.Impersonation == null && !string.IsNullOrEmpty( settings.ImpersonationSettings.User ) )
				{
					settings.Impersonation = new Impersonation( settings.ImpersonationSettings.Server, settings.ImpersonationSettings.User, settings.ImpersonationSettings.Password );
					settings.Impersonation.Impersonate();
				}
			}
			else
			{
				// A folder without a colon is combined with the assembly directory. For example,
				// "Logs" becomes the assembly directory plus Logs. A rooted path such as /var/log
				// passes through unchanged, because Path.Combine returns a rooted second argument
				// as it is.
				if( !folder.Contains( ":" ) )
					folder = Path.Combine( executingAssembly.Directory.FullName, settings.Folder );
			}

			ServerLogsFolder = folder;

			foreach( var loggerTarget in LogManager.Configuration.ConfiguredNamedTargets )
			{
				var target = loggerTarget as FileTarget;
				if( target == null )
					continue;

				string fileName = target.FileName.ToString().Trim( new[] { '\'' } );
				fileName = fileName.Replace( "/", Path.DirectorySeparatorChar + "" );

				// Only the file name is kept, so any directories in the original path are dropped.
				// For example, old/dir/app.log becomes folder plus app.log.
				target.FileName = folder + Path.DirectorySeparatorChar + Path.GetFileName( fileName );

				// The rewritten path is marked absolute. Its directories are created on demand,
				// and the file is kept open between writes.
				target.FileNameKind = FilePathKind.Absolute;
				target.KeepFileOpen = true;
				target.CreateDirs = true;
			}

			LogManager.ReconfigExistingLoggers();
		}
	}
}
