using System.Threading;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.DataRead;
using SelroLia.DOCs.Server;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Database.Profiler
{
	/// <summary>
	/// Collects query timing and text for one server method call. Dispose hands RequestInfo to
	/// DatabaseProfiler.
	/// </summary>
	public class DatabaseMethodSession : IDisposable
	{
		public const int LogSizeLimitChars = 32 * 1024; // 32 К символов

		public static readonly string Separator = string.Empty.PadRight(80, '-');
		private static readonly string _profilerCompleteState = ServerResources.Strings.Texts.ProfilerCompleteState;
		private static readonly string _profilerCompleteStateLong = ServerResources.Strings.Texts.ProfilerCompleteStateLong;
		private static readonly string _profilerQueryInfo = ServerResources.Strings.Texts.ProfilerQueryInfo;
		public static readonly SelroLiaLogger SelroliaMethodSessionLogger = NLog.Extensions.ServerLoggers.AppServerMethodSessionLogger;
		public static readonly Logger MethodSessionLogger = SelroliaMethodSessionLogger.Logger;

		public static bool MethodSessionShortLogging
		{
			// Short logging is written at Debug and detail logging at Trace. Both need the wrapper
			// to be enabled.
			get { return (SelroliaMethodSessionLogger.Enabled) && MethodSessionLogger.IsDebugEnabled; }
		}

		public static bool MethodSessionDetailLogging
		{
			get { return (SelroliaMethodSessionLogger.Enabled) && MethodSessionLogger.IsTraceEnabled; }
		}

		public RequestInfo RequestInfo { get; }

		public long CurrentRequestId { get; }
		public string AppServerMethodName { get; }

		public virtual DatabaseGateway Database
		{
			get
			{
				return _database;
			}

			set
			{
				// Detach from the previous gateway first, so its events no longer reach this
				// session.
				if (_database != null)
					UnsubscribeDbEvents();

				_database = value;

				if (_database != null)
					SubscribeDbEvents();
			}
		}

		public DatabaseServerType DatabaseServerType
		{
			get { return Database?.DatabaseServer ?? DatabaseServerType.Unknown; }
		}

		private DatabaseGateway _database;
		
		private static long _requestIdGenerator;

		public StringBuilder Diagnostics { get; } = new StringBuilder();

		public double SqlExecutionSeconds { get; private set; }

		/// <summary>
		/// Признак достижения предела длины журнала сессии: 
		/// далее логирование останавливается.
		/// </summary>
		public bool DiagnosticsSizeLimitReached { get; private set; }

		public virtual bool CanPushRequestsInfo
		{
			get { return true; }
		}

		public bool CheckForSecretQueries { get; set; } = true;

		public DatabaseMethodSession(DatabaseGateway database, int clientViewId, string appServerMethodName, params object[] parameters)
		{
			Database = database;

			AppServerMethodName = appServerMethodName;

			// Interlocked keeps ids unique across concurrent sessions. The first id in a process
			// is 1.
			CurrentRequestId = Interlocked.Increment(ref _requestIdGenerator);

			// Parameters are converted to text only when some logging is on. Otherwise null is
			// passed and both Start methods return early.
			var convertedParameters = MethodSessionDetailLogging || MethodSessionShortLogging
				? parameters.Select(parameter => ObjectToStringConverter.Convert(parameter)).ToList()
				: null;

			RequestInfo = new RequestInfo(AppServerMethodName, clientViewId)
			{
				DatabaseServerType = Database?.DatabaseServer ?? DatabaseServerType.Unknown,
				RequestId = CurrentRequestId.ToString(),

				MethodName = appServerMethodName,
				Name = AppServerMethodName + "#" + CurrentRequestId,
			};

			StartDetailLog(AppServerMethodName, convertedParameters);

			StartShortLog(AppServerMethodName, convertedParameters);
		}

		private void StartShortLog(string appServerMethodName, List<string> convertedParameters)
		{
			if (!MethodSessionShortLogging)
				return;

			MethodSessionLogger.Debug("{appServerMethodName}#{_currentRequestId}({convertedParameters})", appServerMethodName, CurrentRequestId, convertedParameters);
		}

		public virtual void SetProfilerRequestData(MethodParameters request)
		{
			RequestInfo.ReferenceInfo = new ServerReferenceInfo();

			if (request.ReferenceId.HasValue)
				RequestInfo.ReferenceInfo = new ServerReferenceInfo(request.ReferenceId.Value);

			if (RequestInfo.ReferenceInfo != null)
			{
				if (request.ParameterGroupIds != null && request.ParameterGroupIds.Length > 0)
				{
					RequestInfo.ReferenceInfo.ParameterGroups =
						request
						.ParameterGroupIds
						.Select(x => new ServerItemInfo(x))
						.ToArray();
				}

				if (request.Parameters != null && request.Parameters.Length > 0)
				{
					RequestInfo.ReferenceInfo.Parameters =
						request
						.Parameters
						.Select(x => new ServerItemInfo(x))
						.ToList();
				}

				if (request.Settings != null)
				{
					RequestInfo.ReferenceInfo.Filter = request.Settings.Filter?.Terms?.ToString();
					RequestInfo.ReferenceInfo.Columns.AddRange
						(
						  request
						  .Settings
						  .Parameters
						  ?.Select
						  (
						    x => new ServerItemInfo(x.ParameterId)
						   ) ?? Array.Empty<ServerItemInfo>()
						);
				}
			}
		}

		private void StartDetailLog(string appServerMethodName, List<string> convertedParameters)
		{
			if (!MethodSessionDetailLogging)
				return;

			// The begin line is padded with '-' to the 80-char Separator width.
			string separator = string.Format("-- {0:G}: {1}#{2} begin ", RequestInfo.StartTime, appServerMethodName, CurrentRequestId).PadRight(Separator.Length, '-');
			Diagnostics.AppendLine(separator);

			if (!convertedParameters.IsNullOrEmpty())
			{
				string parameters = string.Format("-- Parameters: ({0})", String.Join(", ", convertedParameters));
				Diagnostics.AppendLine(parameters);
			}

			Diagnostics.AppendLine();
		}

		private void WriteStopLoggingInfo()
		{
			// The flag makes the size-exceeded message appear at most once per session.
			if (DiagnosticsSizeLimitReached)
				return;

			// LogSizeLimitChars / 1024 gives 32, so the message states the limit in K.
			Diagnostics.AppendLine().AppendFormat(ServerResources.Strings.Texts.ProfilerProtocolSizeExceeded, LogSizeLimitChars / 1024).AppendLine();
			DiagnosticsSizeLimitReached = true;
		}

		#region Implementation of IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			// Unsubscribes before EndTime is set and RequestInfo is enqueued, so no later query
			// events change data the profiler already holds.
			if (_database != null)
				UnsubscribeDbEvents();

			// EndTime must be set before Enqueue so the profiler sees the final duration.
			RequestInfo.EndTime = DateTime.Now;

			DatabaseProfiler.Enqueue(RequestInfo);

			double requestExecutionTimeSeconds = (RequestInfo.EndTime - RequestInfo.StartTime).TotalSeconds;

			if (MethodSessionShortLogging)
			{
				// Calls of 1 second or more get the "long" state text.
				string executeState = requestExecutionTimeSeconds < 1 ? _profilerCompleteState : _profilerCompleteStateLong;

				MethodSessionLogger.Debug("{appServerMethodName}#{currentRequestId} - {executeState} (Total:{totalExecutionTimeSeconds:N3}; SQL:{sqlExecutionTimeSeconds:N3})\r\n", AppServerMethodName, CurrentRequestId, executeState, requestExecutionTimeSeconds, SqlExecutionSeconds);
			}

			if (MethodSessionDetailLogging)
			{
				string sessionLog = Diagnostics.ToString();

				MethodSessionLogger.Trace("{appServerMethodName}#{currentRequestId} execution time ({totalExecutionTimeSeconds:N3} s)", AppServerMethodName, CurrentRequestId, requestExecutionTimeSeconds);
				MethodSessionLogger.Trace("{appServerMethodName}#{currentRequestId} use queries:\r\n{methodQueries}", AppServerMethodName, CurrentRequestId, sessionLog);

				GC.Collect();
				GC.WaitForPendingFinalizers();
			}

			// Clears the buffer even when nothing was logged.
			Diagnostics.Clear();
		}
		#endregion

		private void SubscribeDbEvents()
		{
			Database.QueryExecuted += OnQueryExecuted;
			Database.ErrorOccured += OnQueryErrorOccured;
			Database.DbDataReaderClosed += OnDbDataReaderClosed;
		}

		private void UnsubscribeDbEvents()
		{
			Database.QueryExecuted -= OnQueryExecuted;
			Database.ErrorOccured -= OnQueryErrorOccured;
			Database.DbDataReaderClosed -= OnDbDataReaderClosed;
		}

		private void OnQueryExecuted(QueryExecuteEventArgs e)
		{
			double queryExecutionSeconds = (e.EndTime - e.StartTime).TotalSeconds;
			SqlExecutionSeconds += queryExecutionSeconds;

			// This returns only when both detail logging and pushing are off. The SQL time above
			// is added in every case.
			if (!MethodSessionDetailLogging && !CanPushRequestsInfo)
				return;

			// Secret queries still add to SqlExecutionSeconds, but they are neither recorded nor
			// logged.
			if (this.CheckForSecretQueries && QueryInfo.IsQuerySecret(e.Query, DatabaseServerType))
				return;

			string query = Database.ValuesManager.ReplaceParameters(e.Query, e.Parameters, e.Procedure, true);

			var queriesCountZero = RequestInfo.Queries.Count == 0;

			// Only the first recorded query gets the gateway banner.
			RequestInfo.Queries.Add(new QueryInfo
			{
				Text = queriesCountZero ? DatabaseGateway.Banner + query : query,
				StartTime = e.StartTime,
				EndTime = e.EndTime,
				LifeTimeSpan = e.LifeTimeSpan ?? TimeSpan.Zero,
				ReadTimeSpan = e.ReadTimeSpan ?? TimeSpan.Zero,

				ParametersCount = e.Parameters?.Length ?? 0,
				SubQueriesCount = e.SubQueriesCount,

				CommandTimeout = e.CommandTimeout,

				IsSecret = false
			});


			// The limit only stops the text log: the query is already in RequestInfo, so the
			// profiler still gets every query. The check runs before appending, so the log can
			// pass 32 K by the last query's text.
			if (Diagnostics.Length > LogSizeLimitChars)
			{
				WriteStopLoggingInfo();
				return;
			}

			var queryInfo = string.Format(_profilerQueryInfo, queryExecutionSeconds, e.CommandTimeout);

			Diagnostics
				.AppendLine(queryInfo)
				.Append(query)
				.AppendLine(";");
		}

		private void OnQueryErrorOccured(QueryExecuteEventArgs e)
		{
			// Rewrites Query on the object returned by Clone, not on the instance passed in by the
			// gateway.
			e = e.Clone(false);

			e.Query = string.Format(ServerResources.Strings.Texts.TagsProfilerQueryError, e.Exception.Message, e.Query);

			OnQueryExecuted(e);
		}

		private void OnDbDataReaderClosed(DbDataReaderClosedEventArgs e)
		{
			// A closed reader goes through the same handler, so it is timed, added to SQL time and
			// logged like an executed query.
			OnQueryExecuted(e.ToQueryEventArgs());
		}
	}
}
