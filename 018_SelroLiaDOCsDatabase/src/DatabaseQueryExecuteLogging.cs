/*
 * Decides whether to log SQL queries that ran too long, and at what detail. The logger level flags
 * are cached in nullable statics. A time-guarded reload, run at most once every 60 seconds,
 * rereads the slow-query threshold from the entry assembly's configuration and clears those caches
 * so the next read recomputes them. LogSlowQuery triggers that reload first, then returns unless a
 * slow-query level is enabled and the duration reaches the threshold. Otherwise it writes the
 * masked full query text at Trace and a short line at Debug.
 */
using System;
using System.Data.Common;
using System.Reflection;
using NLog;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database
{
	internal sealed class DatabaseQueryExecuteLogging
	{
		#region Поля

		public static readonly Logger SqlExecuteLogger = SelroliaSqlQueryExecuteLogger.Logger;

		public static readonly Logger SqlSlowQueriesLogger = SelroliaSqlSlowQueriesLogger.Logger;

		private static readonly TimeSpan _logParametersLifetime = TimeSpan.FromSeconds(60);
		/// <summary>
		/// MinValue makes the first staleness check fail, so the first LogSlowQuery call always
		/// loads the configuration.
		/// </summary>
		private static DateTime _logParametersLastUpdate = DateTime.MinValue;

		private static readonly object _logParametersLock = new object();

		#endregion

		#region Поля

		/// <summary>
		/// Milliseconds, compared with TotalMilliseconds; it stays 0 until the first reload sets
		/// it.
		/// </summary>
		private static int _logSlowQueriesTimeout;
		private static bool? _sqlExecuteIsIsDebugEnabled;
		private static bool? _sqlExecuteIsTraceEnabled;
		private static bool? _sqlSlowQueriesIsDebugEnabled;
		private static bool? _sqlSlowQueriesIsTraceEnabled;

		private readonly DatabaseGateway _databaseGateway;

		#endregion

		/// <summary>
		/// Computed once and then cached. Within this class the cache is cleared only by
		/// ReloadLogParameters, which only LogSlowQuery calls, so a change in logger level appears
		/// only after a reload.
		/// </summary>
		public static bool SqlExecuteIsIsDebugEnabled
		{
			get
			{
				if (_sqlExecuteIsIsDebugEnabled != null)
				{
					return (bool)_sqlExecuteIsIsDebugEnabled;
				}

				_sqlExecuteIsIsDebugEnabled = SelroliaSqlQueryExecuteLogger.Enabled && SqlExecuteLogger.IsDebugEnabled;
				return (bool)_sqlExecuteIsIsDebugEnabled;
			}
		}

		public static bool SqlExecuteIsTraceEnabled
		{
			get
			{
				if (_sqlExecuteIsTraceEnabled != null)
				{
					return (bool)_sqlExecuteIsTraceEnabled;
				}

				_sqlExecuteIsTraceEnabled = SelroliaSqlQueryExecuteLogger.Enabled && SqlExecuteLogger.IsTraceEnabled;
				return (bool)_sqlExecuteIsTraceEnabled;
			}
		}

		public static bool SqlSlowQueriesIsDebugEnabled
		{
			get
			{
				if (_sqlSlowQueriesIsDebugEnabled != null)
				{
					return (bool)_sqlSlowQueriesIsDebugEnabled;
				}

				_sqlSlowQueriesIsDebugEnabled = SelroliaSqlSlowQueriesLogger.Enabled
													&& SqlSlowQueriesLogger.IsDebugEnabled;
				return (bool)_sqlSlowQueriesIsDebugEnabled;
			}
		}

		public static bool SqlSlowQueriesIsTraceEnabled
		{
			get
			{
				if (_sqlSlowQueriesIsTraceEnabled != null)
				{
					return (bool)_sqlSlowQueriesIsTraceEnabled;
				}

				_sqlSlowQueriesIsTraceEnabled = SelroliaSqlSlowQueriesLogger.Enabled
													&& SqlSlowQueriesLogger.IsTraceEnabled;
				return (bool)_sqlSlowQueriesIsTraceEnabled;
			}
		}

		private static SelroLiaLogger SelroliaSqlQueryExecuteLogger => ServerLoggers.SqlQueryExecuteLogger;

		private static SelroLiaLogger SelroliaSqlSlowQueriesLogger => ServerLoggers.SqlSlowQueriesLogger;

		#region .ctor

		internal DatabaseQueryExecuteLogging(DatabaseGateway databaseGateway)
		{
			this._databaseGateway = databaseGateway;
		}

		#endregion

		#region Методы

		public static void ReloadAppConfiguration(Assembly assembly = null)
		{
			// A missing setting yields 0. The clamp then keeps the value between 10 and 3600000
			// ms, so 0 becomes 10 and 5000000 becomes 3600000.
			_logSlowQueriesTimeout = new ConfigurationManagerHelper(assembly).GetInt32Setting(
					"LogSlowQueriesTimeout",
					0);
			_logSlowQueriesTimeout = IntHelper.Clamp(_logSlowQueriesTimeout, 10, 3600000);
		}

		internal void LogSlowQuery(
			long thisQueryId,
			TimeSpan executeDuration,
			string query,
			DbParameter[] parameters,
			string shortDescription,
			bool commandTypeIsProcedure)
		{
			// Must run before the checks below so the threshold and the level flags are refreshed
			// when they are older than the lifetime.
			ReloadLogParameters();
			// With a 500 ms threshold, a 499 ms query returns here and a 500 ms query goes on to
			// be logged.
			if ((SqlSlowQueriesIsTraceEnabled || SqlSlowQueriesIsDebugEnabled) == false
				|| executeDuration.TotalMilliseconds < _logSlowQueriesTimeout)
			{
				return;
			}

			if (SqlSlowQueriesIsTraceEnabled)
			{
				// The query is masked first, and the logged text is then built from the masked
				// text and the parameter array.
				string maskedQueryText = Encryptor.MaskSQL(query);

				string sqlQueryForCopy = this._databaseGateway.ValuesManager.ReplaceParameters(
						maskedQueryText,
						parameters,
						commandTypeIsProcedure,
						true);

				SqlSlowQueriesLogger.Trace(
						"SQL query executed for a long time: ID={executeId}; Duration: {executeDuration}; Query text=" + Environment.NewLine
						+ "{queryText}",
						thisQueryId,
						executeDuration,
						sqlQueryForCopy);

				GC.Collect();
				GC.WaitForPendingFinalizers();
			}

			if (SqlSlowQueriesIsDebugEnabled)
			{
				// A null or empty description selects the shorter message without a Description
				// part.
				if (string.IsNullOrEmpty(shortDescription))
				{
					SqlSlowQueriesLogger.Debug("SQL query executed for a long time: ID={executeId}; Duration={executeDuration}", thisQueryId, executeDuration);
				}
				else
				{
					SqlSlowQueriesLogger.Debug("SQL query executed for a long time: ID={executeId}; Duration={executeDuration}; Description: {shortDescription}", thisQueryId, executeDuration, shortDescription);
				}
			}
		}

		private static void ReloadLogParameters()
		{
			bool LogParametersActual()
			{
				// Fresh while no more than 60 seconds have passed since the last reload.
				return DateTime.Now - _logParametersLastUpdate <= _logParametersLifetime;
			}

			if (LogParametersActual())
			{
				return;
			}

			lock (_logParametersLock)
			{
				// Checked again inside the lock so that threads which waited on it do not repeat a
				// reload another thread just finished.
				if (LogParametersActual())
				{
					return;
				}

				ReloadAppConfiguration(Assembly.GetEntryAssembly());
				_sqlExecuteIsIsDebugEnabled = null;
				_sqlExecuteIsTraceEnabled = null;
				_sqlSlowQueriesIsDebugEnabled = null;
				_sqlSlowQueriesIsTraceEnabled = null;

				// Stamped only after the threshold is reread and the caches are cleared, so the
				// unlocked check cannot report fresh values before they exist.
				_logParametersLastUpdate = DateTime.Now;
			}
		}

		#endregion
	}
}
