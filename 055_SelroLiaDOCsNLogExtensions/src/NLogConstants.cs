/*
 * String constants for NLog setup: names of config variables, loggers, targets, event log sources
 * and application folders, plus layout and file-name strings in NLog's ${...} syntax. Every date
 * renderer is built from the private _dateTimeNow prefix, so all timestamps are rendered in UTC.
 * NLogHelper.ConfigureNLogServerNameFolder looks for LogFolders.ProgramData at the start of file
 * target names and replaces it with an absolute folder. LogTargets.System is the default target
 * for NLogHelper.SetEventLogTargetSource. Most Loggers names are wrapped by ServerLoggers, and
 * they only take effect when a rule's logger-name pattern equals them, ignoring case.
 */
using System;

namespace SelroLia.DOCs.NLog.Extensions
{
	public static class NLogConstants
	{
		public const string AppName = "appName";
		public const string Config = "config";
		public const string Debug = "Debug";
		public const string LogDir = "logDir";
		public const string Tests = "Tests";
		public const string Uid = "UID";
		public const string UnknownApp = "UnknownApp";
		public const string Value = "value";
		public const string Variable = "variable";

		public const string Ns = "nlg";
		public const string NsDef = "http://www.nlog-project.org/schemas/NLog.xsd";
		public const string NsXsiDef = "http://www.w3.org/2001/XMLSchema-instance";

		public const string NsDefKey = "@$NsDef$@";
		public const string NsXsiDefKey = "@$NsXsiDef$@";

		/// <summary>
		/// Put in front of each format option so the date renders in UTC; the trailing colon
		/// separates it from the option that follows.
		/// </summary>
		private const string _dateTimeNow = "universalTime=true:";

		public static class EventLogSources
		{
            /// <summary>
            /// Settable, unlike the constants around it, and starts with the same text as Server;
            /// SetEventLogTargetSource defaults to the Server constant, not to this property.
            /// </summary>
            public static string SourceName { get; set; } = "SelroLia DOCs Server";

            public const string ServerSetup = "SelroLia DOCs Server Setup";
			public const string ServerProfiler = "SelroLia DOCs Server Profiler";
			public const string Server = "SelroLia DOCs Server";
			public const string EventService = "SelroLia EventService";
			public const string FileService = "SelroLia FileService";
			public const string CachingFileServer = "SelroLia CachingFileServer";
			public const string DocsDbConverter = "SelroLia DOCs Database Converter";
			public const string DatabaseDiagnostics = "SelroLia DOCs Database Diagnostics";
			public const string Application = "Application";
			public const string DocsStressTests = "DocsStressTests";
			/// <summary>
			/// static readonly rather than const, so it can't be a default parameter value or part
			/// of another constant.
			/// </summary>
			public static readonly string FileConversionService = "SelroLia File Conversion Service";
		}

		public static class ApplicationFolders
		{
			public const string DocsServerSetup = "ServerSetup";
			/// <summary>
			/// Evaluates to "ServerSetup.Console".
			/// </summary>
			public const string DocsServerSetupConsole = DocsServerSetup + ".Console";
			
			public const string DocsServerProfiler = "ServerProfiler";
			public const string DocsServer = "Server";

			public const string EventService = "EventService";
			public const string FileServer = "FileServer";
			public const string CachingFileServer = "CachingFileServer";

			public const string DocsDbConverter = "DocsDbConverter";
			public const string DatabaseDiagnostics = "DatabaseDiagnostics";
			public const string DocsStressTests = "DocsStressTests";

			public const string FileConversionService = "FileConversionService";
		}

		public static class LogFileNames
		{
			/// <summary>
			/// Expands to "[${date:universalTime=true:format=yyyy-MM-dd}] short.log". The date is
			/// part of the name, so each UTC day writes to a new file.
			/// </summary>
			public const string ShortLog = "[${date:" + _dateTimeNow + "format=yyyy-MM-dd}] short.log";
			public const string FullLog = "[${date:" + _dateTimeNow + "format=yyyy-MM-dd}] full.log";
		}

		public static class LogFolders
		{
			public const string Local = "Logs";
			/// <summary>
			/// Evaluates to "./Logs/"; this exact prefix is what gets matched and replaced when
			/// file targets are redirected to an absolute folder.
			/// </summary>
			public const string ProgramData = @"./" + Local + @"/";
			public const string ProgramDataWithAppName = ProgramData + @"${appName}/";
			/// <summary>
			/// Month stamp such as yyyy-MM in UTC, for use as a folder level.
			/// </summary>
			public const string CurrentMonth = "${date:" + _dateTimeNow + "format=yyyy-MM}";
		}

		public static class LogLayouts
		{
			/// <summary>
			/// The C# "\\:" yields "\:", escaping the colons in the time format so NLog's layout
			/// parser doesn't read them as option separators.
			/// </summary>
			public const string Short =
				"${date:" + _dateTimeNow + "format=dd.MM.yyyy HH\\:mm\\:ss} : ${message}";

			/// <summary>
			/// Adds the upper-cased level and the exception's full ToString text after the message.
			/// </summary>
			public const string Full = "${date:" + _dateTimeNow + "format=dd.MM.yyyy HH\\:mm\\:ss} (${level:uppercase=true}): ${message} ${exception:format=ToString}";
			public const string Console = "${date:" + _dateTimeNow + "format=HH\\:mm\\:ss}: ${message}";
			public const string EventLog = "${date:" + _dateTimeNow + "format=dd.MM.yyyy HH\\:mm\\:ss} : ${message} ${exception:format=ToString}";
		}

		public static class LogTargets
		{
			/// <summary>
			/// Target names used as keys when NLogHelper looks up targets.
			/// </summary>
			public const string Short = "shortLog";
			public const string Full = "fullLog";
			public const string Console = "consoleLog";
			public const string System = "systemLog";
		}

		public static class Loggers
		{
			public const string DefaultLoggerName = "NLogHelper";

			/// <summary>
			/// Logger names; a logger is only active when a rule's logger-name pattern equals one
			/// of these.
			/// </summary>
			public const string AppServerMethodSession = "appServerMethodSessionLogger";
			public const string SqlQueryExecute = "sqlQueryExecuteLogger";
			public const string xRefHelper = "xRefHelpersLogger";
			public const string SqlSlowQueries = "sqlSlowQueriesLogger";

			public const string OneProblemSolutionLogger = "oneProblemSolutionLogger";

			public const string SystemEventLogger = "systemEventLogger";
			public const string ApplicationsEventLogger = "applicationsEventLogger";
		}
	}
}
