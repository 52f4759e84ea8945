/*
 * Keeps a database-side access-rights cache in step with changes to objects, references, stages
 * and users. Object, reference and user operations hand their sets of ids to
 * AccessRightsCacheGatewayQueries. Stage operations resolve a stored procedure name for the server
 * type and write generation, then go through ExecuteWithTaskParams. That method runs the procedure
 * on a background thread with a cloned database, as a scheduled AccessRightsTask, or inline, and
 * each route ends in Execute. Settings live in static properties shared by every caller and are
 * set by ReloadAppConfiguration. Per-user refreshes are throttled through a shared map of
 * timestamps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Tasks;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class AccessRightsCacheGateway : Gateway
	{
		/// <summary>
		/// When false, Execute and ExecuteWithTaskParams return at once. ReloadAppConfiguration
		/// sets it to the inverse of DisableAccessRightsCache.
		/// </summary>
		public static bool Enabled { get; set; } = true;
		public static int AccessRightsCacheTimeout { get; set; } = Timeouts.LongSetupOperationTimeout;
		public static int ReadCacheGeneration { get; set; } = _defaultReadCacheGeneration;
		/// <summary>
		/// A value above 1 adds a "V{n}" key to stage procedure names through
		/// GetWriteCachePartialKey.
		/// </summary>
		public static int WriteCacheGeneration { get; set; } = _defaultWriteCacheGeneration;

		/// <summary>
		/// These have private setters and change only in ReloadAppConfiguration, so they keep false
		/// or 0 until it runs.
		/// </summary>
		public static bool UseAccessRightsCacheFullRefresh { get; private set; }
		public static bool CleanUpAccessRightsCacheDuplicates { get; private set; }
		public static int AccessRightsCacheRefreshOnLockAttempts { get; private set; }
		public static int AccessRightsCacheRefreshLockTimeout { get; private set; }
		public static bool EnableCacheResetLog { get; private set; }

		public AccessRightsCacheGateway(Gateway gateway)
			: base(gateway)
		{
		}

		public AccessRightsCacheGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		/// <summary>
		/// With disposeDatabase true the method owns the database and disposes it in the finally
		/// block. That also happens on the disabled return, the missing-procedure return and a
		/// rethrown failure. A null database returns before the try, so nothing is disposed.
		/// </summary>
		public static void Execute(
			DatabaseGateway database,
			bool disposeDatabase,
			bool checkExists,
			string procName,
			params object[] arguments)
		{
			if (database == null)
			{
				return;
			}

			try
			{
				if (!Enabled)
				{
					return;
				}

				// The task and async paths hand over a clone of the caller's database (the
				// scheduler's, or one made for the call), whose connection only a session opens.
				using var session = new DatabaseSession(database);

				// The existence check is skipped on Db2. A missing procedure only logs a warning
				// and returns, without throwing.
				if (checkExists && database.DatabaseServer != DatabaseServerType.Db2 && !ItemExistsQuery.ItemExists(procName, database, RDBMSItemType.IsProcedure))
				{
					_logger.Warn($"[{nameof(AccessRightsCacheGateway)}.{nameof(Execute)}] Procedure '{procName}' not found");
					return;
				}

				// The SQL starts empty and is filled in once the parameters exist and their names
				// can be placed into the procedure call.
				var procQuery = new RawQuery(database, string.Empty, true)
				{
					CommandTimeout = AccessRightsCacheTimeout
				};
				var queryParamRam = procQuery.Parameters;

				var procArguments = new object[arguments.Length];
				var i = 0;
				foreach (var argument in arguments)
				{
					// Strings become NVarChar parameters and everything else becomes Int. For
					// example, DeleteStage passes (ObjectRead as int, stageId), which gives two
					// Int parameters.
					var parameterTypeId = argument is string ? ParameterTypeId.NVarChar : ParameterTypeId.Int;
					var param = database.ValuesManager.CreateParameter(parameterTypeId, -1, argument, false, parameterTypeId, false);
					queryParamRam.Add(param);
					// On Db2, a parameter whose value is a DataTable is handed to GetProcedure as
					// the parameter object itself rather than by its name.
					if (database.DatabaseServer == DatabaseServerType.Db2 &&
						param.Value is System.Data.DataTable)
					{
						procArguments[i++] = param;
						continue;
					}

					procArguments[i++] = param.ParameterName;
				}

				var timer = DateTime.Now;
				try
				{
					// The procedure call runs inside a FixValue scope built from the database, the
					// property name "CommandTimeout" and AccessRightsCacheTimeout. The same
					// timeout is also set on the query itself.
					using (new FixValue<int>(database, "CommandTimeout", AccessRightsCacheTimeout))
					{
						procQuery.RawSql = database.Naming.GetProcedure(procName, procArguments);

						_logger.Debug(Environment.NewLine);
						// Retry only by deadlock
						ServerRequest.Execute(() => procQuery.ExecuteNonQuery(), RequestHandler.Retry(database, 4));
						// disposeDatabase is true only on the Task.Run path in
						// ExecuteWithTaskParams, so that path is labelled AsyncExecute in the log.
						_logger.Debug($"[{nameof(AccessRightsCacheGateway)}.{ (disposeDatabase ? "AsyncExecute" : nameof(Execute))}] {procQuery} # {timer} # {(DateTime.Now - timer).TotalSeconds} sec (timeout: {AccessRightsCacheTimeout} sec)");
					}
				}
				catch (Exception e)
				{
					_logger.Error($"[{nameof(AccessRightsCacheGateway)}.{ (disposeDatabase ? "AsyncExecute" : nameof(Execute))}] {procQuery} # {timer} # {(DateTime.Now - timer).TotalSeconds} sec (timeout: {AccessRightsCacheTimeout} sec)");
					_logger.Error($"{e.Message}{Environment.NewLine}{e.StackTrace}");
					if (e.InnerException != null)
					{
						_logger.Error($"{e.InnerException.Message}{Environment.NewLine}{e.InnerException.StackTrace}");
					}

					// The failure is logged with its inner exception and then rethrown, so the
					// caller still sees it. The outer finally still runs.
					throw;
				}
			}
			finally
			{
				if (disposeDatabase)
				{
					database.Dispose();
				}
			}
		}

		/// <summary>
		/// The caller picks the route. async wins over taskParams, and the inline call is used only
		/// when both are absent.
		/// </summary>
		public static void ExecuteWithTaskParams(
			DatabaseGateway database,
			bool async,
			bool checkExists,
			string procName,
			AccessRightsTaskParams taskParams,
			params object[] arguments)
		{
			if (!Enabled)
			{
				return;
			}

			// The scheduler is initialized on first use with the caller's database, and the
			// access-rights merge service is registered at the same time.
			if (!ServerTasksScheduler.Initialized)
			{
				ServerTasksScheduler.Initialize(database);
				ServerTasksScheduler.RegisterMerge(AccessRightsServerTasksMerge.Service);
			}

			_logger.Trace($"{nameof(AccessRightsCacheGateway)}.{nameof(Execute)}{(async ? "Async" : "")}('{procName}', '{taskParams?.ToString() ?? string.Empty}')");

			if (async)
			{
				// The background call gets a clone and passes disposeDatabase true, so Execute
				// disposes the clone and the caller's database stays untouched.
				Task.Run(() => Execute(database.Clone(), true, checkExists, procName, arguments));
			}
			else if (taskParams != null)
			{
				// A database carried in taskParams replaces the given one. It is passed with
				// disposeDatabase false, so Execute leaves it open.
				ServerTasksScheduler.ExecuteTask(
					new AccessRightsTask(
						taskParams,
						() => Execute(
							taskParams?.Database != null ? taskParams.Database : database,
							false,
							checkExists,
							procName,
							arguments)));
			}
			else
			{
				Execute(database, false, checkExists, procName, arguments);
			}
		}

		public static void DeleteObject(
			DatabaseGateway database,
			AccessCommandId commandId,
			int referenceId,
			HashSet<int> objectIds,
			IEnumerable<int> userIds)
		{
			AccessRightsCacheGatewayQueries.ExecuteDeleteObject(database, commandId, referenceId, objectIds, userIds);
		}

		public static void DeleteObjects(
			DatabaseGateway database,
			int referenceId,
			IEnumerable<int> objectIds,
			IEnumerable<int> userIds = null)
		{
			// The object ids are copied into a new set, so duplicates collapse before the delete.
			DeleteObject(database, AccessCommandId.ObjectRead, referenceId, new HashSet<int>(objectIds), userIds);
		}

		public static void DeleteReference(DatabaseGateway database, int referenceId)
		{
			// The reference is deleted with {-1} for both the object ids and the user ids.
			DeleteObject(database, AccessCommandId.ObjectRead, referenceId, new HashSet<int> { -1 }, new[] { -1 });
		}

		public static void DeleteStage(
			DatabaseGateway database,
			int stageId,
			bool async = false,
			bool checkExists = false)
		{
			// Stage deletes always get MoreThanNormal priority. The procedure takes the command id
			// first and the stage id second.
			var taskParams = new AccessRightsTaskParams(Priorities.MoreThanNormal)
			{
				TaskKind = AccessRightsTaskKind.DeleteStage,
				StageID = stageId
			};
			ExecuteWithTaskParams(
				database,
				async,
				checkExists,
				StoredProcedures.accessCache_DeleteStage.GetPlatformAlias(database.DatabaseServer, GetWriteCachePartialKey()),
				taskParams,
				(int)AccessCommandId.ObjectRead,
				stageId);
		}

		public static void DeleteUser(DatabaseGateway database, int userId)
		{
			// The reference id is 0 and the object set is {-1}, with only this user in the user
			// list.
			DeleteObject(database, AccessCommandId.ObjectRead, 0, new HashSet<int> { -1 }, new[] { userId });
		}

		public static void RefreshCache(DatabaseGateway database, bool async = false, bool checkExists = false)
		{
			// Passing {-1} as the object set with reference 0 keeps RefreshObject's guard from
			// throwing.
			RefreshObject(database, AccessCommandId.ObjectRead, 0, new HashSet<int> { -1 }, new[] { -1 }, async, checkExists);
		}

		public static void RefreshObjects(
			DatabaseGateway database,
			AccessCommandId commandId,
			int referenceId,
			IEnumerable<int> accessObjectIds,
			int[] userIds = null,
			bool async = false,
			bool checkExists = false)
		{
			// No users given: every user's rows (the queries leave out the user filter for an empty list).
			RefreshObject(database, commandId, referenceId, new HashSet<int>(accessObjectIds), userIds ?? new int[0], async, checkExists);
		}

		/// <summary>
		/// async and checkExists are only written to the reset log here. The refresh itself always
		/// goes through TryExecuteRefreshObject.
		/// </summary>
		private static void RefreshObject(
			DatabaseGateway database,
			AccessCommandId commandId,
			int referenceId,
			HashSet<int> objectIds,
			IEnumerable<int> userIds,
			bool async = false,
			bool checkExists = false)
		{
			if (EnableCacheResetLog)
			{
				// A null userIds is logged as an empty list.
				var sics = $"commandID={commandId}; referenceID={referenceId}; objectIds=[{string.Join(",",objectIds)}]; userIds=[{string.Join(",", userIds ?? Enumerable.Empty<int>())}]; async={async}; checkExists={checkExists}";
				var trace = Environment.StackTrace;
				GatewayLogger.Info($"Execute RefreshObject with [{sics}]{Environment.NewLine}StackTrace:{Environment.NewLine}{trace}");
			}

			// With referenceId 0, at least one object id must be 0 or below. For example, {5, 7}
			// throws while {-1} or {5, -1} passes. An empty set also throws, because All is true
			// for an empty sequence.
			if (referenceId == 0 && objectIds.All(x => x > 0))
			{
				throw new ArgumentException($"{nameof(referenceId)}");
			}

			AccessRightsCacheGatewayQueries.TryExecuteRefreshObject(database, commandId, referenceId, objectIds, userIds);
		}

		public static void RefreshReference(
			DatabaseGateway database,
			AccessCommandId commandId,
			int referenceId,
			int[] userIds = null,
			bool async = false,
			bool checkExists = false)
		{
			RefreshObject(database, commandId, referenceId, new HashSet<int> { -1 }, userIds, async, checkExists);
		}

		public static void RefreshLink(
			DatabaseGateway database,
			AccessCommandId commandId,
			int linkId,
			int[] userIds,
			bool async = false)
		{
			// A link id is passed on as the reference id, and checkExists keeps its default of
			// false.
			RefreshReference(database, commandId, linkId, userIds, async);
		}

		public static void RefreshStage(
			DatabaseGateway database,
			AccessCommandId commandId,
			int stageId,
			bool async = false,
			bool checkExists = false)
		{
			// stageId 0, which RefreshStages passes, runs at Normal priority. Any specific stage
			// runs at MoreThanNormal.
			var taskParams = new AccessRightsTaskParams(stageId == 0 ? Priorities.Normal : Priorities.MoreThanNormal)
			{
				TaskKind = AccessRightsTaskKind.RefreshStage,
				CommandID = commandId,
				StageID = stageId
			};
			ExecuteWithTaskParams(
				database,
				async,
				checkExists,
				StoredProcedures.accessCache_RefreshStage.GetPlatformAlias(database.DatabaseServer, GetWriteCachePartialKey()),
				taskParams,
				(int)commandId,
				stageId
			);
		}

		public static void RefreshStages(DatabaseGateway database, AccessCommandId commandId, bool async = false, bool checkExists = false)
		{
			RefreshStage(database, commandId, 0, async, checkExists);
		}

		private static readonly Logger _logger = GatewayLogger;
		private const int _defaultReadCacheGeneration = 2;
		private const int _defaultWriteCacheGeneration = 1;
		private static readonly int _defaultAccessRightsCacheTimeout = Timeouts.LongSetupOperationTimeout;
		public const int MaxAccessObjectsToRefresh = 25;
		/// <summary>
		/// Created with concurrency level 16 and initial capacity 256. Keys are user ids, and no
		/// code in this file removes entries.
		/// </summary>
		private static readonly ConcurrentDictionary<int, DateTime> _usersRefreshDateTime = new ConcurrentDictionary<int, DateTime>(16, 256);
		private static readonly TimeSpan _minUserRefreshInterval = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Returns true only if the item has a timestamp younger than the interval. For example, a
		/// user refreshed 10 s ago against a 30 s interval is skipped, but one refreshed 31 s ago
		/// is refreshed again.
		/// </summary>
		private static bool CanIgnoreRefreshItem(ConcurrentDictionary<int, DateTime> itemsLastRefreshTimeCache, TimeSpan refreshInterval, int itemId)
		{
			return itemsLastRefreshTimeCache.TryGetValue(itemId, out var lastTime)
				   && DateTime.Now - lastTime < refreshInterval;
		}

		public static void RefreshUserOrGroup(
			DatabaseGateway database,
			AccessCommandId commandId,
			int userId,
			bool isGroup,
			bool async = false,
			bool checkExists = false,
			bool forcedUpdate = false)
		{
			// Group refreshes happen only when forced.
			if (isGroup && !forcedUpdate)
			{
				return;
			}

			var itemsLastRefreshTimeCache = _usersRefreshDateTime;
			var refreshInterval = _minUserRefreshInterval;
			if (!forcedUpdate && CanIgnoreRefreshItem(itemsLastRefreshTimeCache, refreshInterval, userId))
			{
				return;
			}
			// The timestamp is stored before the refresh runs, so calls for the same user within
			// 30 s are skipped even while the refresh is still running or if it throws.
			itemsLastRefreshTimeCache[userId] = DateTime.Now;

			RefreshObject(database, commandId, 0, new HashSet<int> { -1 }, new[] { userId },
				async, checkExists);
		}

		public static void RefreshUserObjects(
			DatabaseGateway database,
			AccessCommandId commandId,
			int referenceId,
			IEnumerable<int> userIds,
			bool async = false,
			bool checkExists = false)
		{
			RefreshObject(database, commandId, referenceId, new HashSet<int> { -1 }, userIds, async, checkExists);
		}

		public static void ReloadAppConfiguration(System.Reflection.Assembly assembly = null)
		{
			var appSettingsReader = new ConfigurationManagerHelper(assembly);

			Enabled = !appSettingsReader.GetBoolSetting("DisableAccessRightsCache", false);
			// Values outside 1 to 2 are clamped, so 5 becomes 2.
			ReadCacheGeneration = appSettingsReader.GetInt32Setting("AccessRightsCacheGeneration", _defaultReadCacheGeneration).Clamp(1, 2);
			// Both bounds are 1, so after a reload the write generation is 1 and
			// GetWriteCachePartialKey returns null.
			WriteCacheGeneration = appSettingsReader.GetInt32Setting("AccessRightsCacheWriteGeneration", _defaultWriteCacheGeneration).Clamp(_defaultWriteCacheGeneration, 1);
			// The upper bound is 86,400 seconds, which is one day, matching the "sec" unit used in
			// Execute's log lines.
			AccessRightsCacheTimeout = appSettingsReader.GetInt32Setting("AccessRightsCacheTimeout", _defaultAccessRightsCacheTimeout).Clamp(Timeouts.MinimalTimeout, 24 * 60 * 60);
			UseAccessRightsCacheFullRefresh = appSettingsReader.GetBoolSetting("UseAccessRightsCacheFullRefresh", true);
			CleanUpAccessRightsCacheDuplicates = appSettingsReader.GetBoolSetting("CleanUpAccessRightsCacheDuplicates", true);
			AccessRightsCacheRefreshOnLockAttempts = appSettingsReader.GetInt32Setting("AccessRightsCacheRefreshOnLockAttempts", 10);
			AccessRightsCacheRefreshLockTimeout = appSettingsReader.GetInt32Setting("AccessRightsCacheRefreshLockTimeout", -1);
			EnableCacheResetLog = appSettingsReader.GetBoolSetting("EnableCacheResetLog");
			// The query helper reads its own settings from the same reader.
			AccessRightsCacheGatewayQueries.SetConfiguration(appSettingsReader);
		}

		/// <summary>
		/// Returns null for generation 1 or lower, and "V2" for generation 2.
		/// </summary>
		private static string GetWriteCachePartialKey()
		{
			if (WriteCacheGeneration <= 1)
			{
				return null;
			}

			return $"V{WriteCacheGeneration}";
		}
	}
}
