using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// Holds access-group details, the allowed and denied groups per command, and computed access
	/// rights keyed by reference, object, stage, access type, user groups and options. Each kind of
	/// rights entry gets its own lifetime.
	/// </summary>
	internal class AccessCache
	{
		public static AccessCacheFactory Factory { get; set; } = AccessCacheFactory.Instance;

		/// <summary>
		/// Built through Factory when the type is first used. If database defaults are not ready
		/// yet, the instance stays empty with IsValid false until Initialize is called with
		/// forceInitialize.
		/// </summary>
		public static AccessCache Instance { get; set; } = Factory.CreateAccessCache();

		public bool IsValid { get; private set; }

		public bool IsEmptyAccessGroupsInfo => _accessGroupsInfo.IsEmpty;

		public IReadOnlyDictionary<int, AccessGroup> AccessGroupsInfo => _accessGroupsInfo;

		#region Ключи

		public class AccessRightsKey
		{
			public int ReferenceId { get; }

			public int ObjectId { get; }

			public int StageId { get; }

			public AccessTypeID AccessTypeId { get; }

			public string UserGroupsKey { get; }

			public bool GetParentObjectId { get; }

			public AccessRightsLoadOptions Options { get; }

			public AccessRightsKey(
				int referenceId,
				int objectId,
				int stageId,
				AccessTypeID accessTypeId,
				string userGroupsKey,
				AccessRightsLoadOptions options)
				: this(referenceId, objectId, stageId, accessTypeId, userGroupsKey, false, options)
			{
			}

			public AccessRightsKey(
				int referenceId,
				int objectId,
				int stageId,
				AccessTypeID accessTypeId,
				string userGroupsKey,
				bool getParentObjectId,
				AccessRightsLoadOptions options)
			{
				ReferenceId = referenceId;
				ObjectId = objectId;
				StageId = stageId;
				AccessTypeId = accessTypeId;
				UserGroupsKey = userGroupsKey;
				GetParentObjectId = getParentObjectId;
				Options = options;
			}

			/// <summary>
			/// UserGroupsKey is compared ordinally, so two keys match only when their group lists
			/// were built through GetUserGroupsKey, which sorts them.
			/// </summary>
			public override bool Equals(object obj) =>
				obj is AccessRightsKey key && ReferenceId == key.ReferenceId && ObjectId == key.ObjectId && StageId == key.StageId &&
				AccessTypeId == key.AccessTypeId && string.CompareOrdinal(UserGroupsKey, key.UserGroupsKey) == 0 &&
				GetParentObjectId == key.GetParentObjectId && Options == key.Options;

			/// <summary>
			/// Shifted fields overlap and can collide, which only costs lookup speed because Equals
			/// decides. UserGroupsKey must not be null here; GetUserGroupsKey never returns null.
			/// </summary>
			public override int GetHashCode() =>
				(ReferenceId.GetHashCode() << 24)
				^ (ObjectId.GetHashCode() << 20)
				^ (StageId.GetHashCode() << 18)
				^ (AccessTypeId.GetHashCode() << 16)
				^ (GetParentObjectId.GetHashCode() << 12)
				^ (Options.GetHashCode() << 8)
				^ UserGroupsKey.GetHashCode();
		}

		internal class CachedAccessRights
		{
			public CachedAccessRights(AccessCache owner, AccessRights accessRights, AccessTypeID accessTypeID)
			{
				Owner = owner;
				AddedAt = DateTime.UtcNow;
				AccessRights = accessRights ?? throw new ArgumentNullException(nameof(accessRights));
				AccessTypeID = accessTypeID;
			}

			public AccessCache Owner { get; }

			public DateTime AddedAt { get; }

			/// <summary>
			/// The lifetime is in seconds, because IsAlive compares it with TotalSeconds. Any
			/// AccessTypeID not listed, such as Folder, falls back to CachedAccessRightsLifeTime.
			/// </summary>
			internal int LifeTime
			{
				get
				{
					switch(AccessTypeID)
					{
						case AccessTypeID.System:
							return Owner.CachedSystemAccessRightsLifeTime;

						case AccessTypeID.Reference:
							return Owner.CachedReferenceAccessRightsLifeTime;

						case AccessTypeID.Object:
							return Owner.CachedReferenceObjectAccessRightsLifeTime;

						case AccessTypeID.Stage:
							return Owner.CachedStageAccessRightsLifeTime;

						default:
							return Owner.CachedAccessRightsLifeTime;
					}
				}
			}

			/// <summary>
			/// The lifetime is read from Owner on every check, so changing a lifetime property also
			/// affects entries already cached.
			/// </summary>
			public bool IsAlive => (DateTime.UtcNow - AddedAt).TotalSeconds < LifeTime;

			public AccessRights AccessRights { get; }

			public AccessTypeID AccessTypeID { get; }
		}

		/// <summary>
		/// Builds a stable key from the group IDs: sorted ascending and joined by dots, so {9, 2,
		/// 5} gives "2.5.9". When there is no list, or no session when currentUser is true, the key
		/// falls back to AllUsersGroupId and gives "0". Duplicate IDs are kept, so {2, 2} gives
		/// "2.2".
		/// </summary>
		internal static string GetUserGroupsKey(ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds = null)
		{
			IEnumerable<int> userGroupIds =
				!currentUser
				? userOrGroupIds
				: session?.Access?.UserGroupIDs;

			userGroupIds ??= AllUsersGroupId;

			return string.Join(@".", userGroupIds.OrderBy(item => item));
		}
		#endregion

		#region Группы для команд
		public bool IsEmptyCommandGroups(int commandID, bool enabled)
		{
			if (!CommandGroups.TryGetValue(commandID, out var groups))
			{
				return true;
			}

			// Item1 holds the allowed groups and Item2 the denied groups. An unknown command
			// counts as empty for both.
			return !enabled ? groups.Item2.Rows.Count == 0 : groups.Item1.Rows.Count == 0;
		}

		public DataTable GetCommandGroups(int commandID, bool enabled)
		{
			if (!CommandGroups.TryGetValue(commandID, out var groups))
			{
				// Returns the shared EmptyGroups table, so callers must not add rows to it.
				return EmptyGroups;
			}

			return !enabled ? groups.Item2 : groups.Item1;
		}

		public List<int> GetCommandEnabledGroups(int commandID)
		{
			return GetCommandGroupIDs(commandID, true);
		}

		public List<int> GetCommandDisabledGroups(int commandID)
		{
			return GetCommandGroupIDs(commandID, false);
		}

		public List<int> GetCommandGroupIDs(int commandID, bool enabled)
		{
			var groups = GetCommandGroups(commandID, enabled);
			int count = groups.Rows.Count;

			if (count == 0)
			{
				// Returns the shared EmptyCommands list, so callers must not modify it.
				return EmptyCommands;
			}

			var result = new List<int>(count);

			foreach (DataRow group in groups.Rows)
			{
				// Column 0 holds the group ID. A null cell gives 0.
				result.Add(ValuesHelper.GetInt32Value(group, 0, 0));
			}

			return result;
		}
		#endregion

		#region Права доступа
		/// <summary>
		/// A null key or null rights does nothing and throws nothing. An existing entry is
		/// overwritten and its AddedAt restarts.
		/// </summary>
		public void AddOrReplaceAccessRights(AccessRightsKey key, AccessRights accessRights)
		{
			if (key == null || accessRights == null)
			{
				return;
			}

			var cachedAccessRights = new CachedAccessRights(this, accessRights, key.AccessTypeId);
			AccessRights.AddOrUpdate(key, cachedAccessRights, (keyGroups, groups) => cachedAccessRights);
		}

		public void AddOrReplaceSystemAccessRights(ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options, AccessRights accessRights)
		{
			// In every key built here, 0 and -1 mean "not applicable". The Get methods below must
			// use the same values, or lookups will miss.
			AddOrReplaceAccessRights(new AccessRightsKey(0, 0, -1, AccessTypeID.System, GetUserGroupsKey(session, currentUser, userOrGroupIds), options), accessRights);
		}

		public void AddOrReplaceAllReferenceAccessRights(int referenceId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options, AccessRights accessRights)
		{
			AddOrReplaceAccessRights(new AccessRightsKey(referenceId, 0, -1, AccessTypeID.Folder, GetUserGroupsKey(session, currentUser, userOrGroupIds), options), accessRights);
		}

		public void AddOrReplaceReferenceAccessRights(int referenceId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options, AccessRights accessRights)
		{
			AddOrReplaceAccessRights(new AccessRightsKey(referenceId, 0, -1, AccessTypeID.Reference, GetUserGroupsKey(session, currentUser, userOrGroupIds), options), accessRights);
		}

		public void AddOrReplaceReferenceObjectsAccessRights(int referenceId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options, AccessRights accessRights)
		{
			AddOrReplaceAccessRights(new AccessRightsKey(referenceId, 0, -1, AccessTypeID.Object, GetUserGroupsKey(session, currentUser, userOrGroupIds), options), accessRights);
		}

		public void AddOrReplaceReferenceObjectAccessRights(int referenceId, int objectId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options, AccessRights accessRights)
		{
			// Uses the same AccessTypeID.Object as the reference-wide entry, so only objectId
			// tells the two kinds of entry apart.
			AddOrReplaceAccessRights(new AccessRightsKey(referenceId, objectId, -1, AccessTypeID.Object, GetUserGroupsKey(session, currentUser, userOrGroupIds), options), accessRights);
		}

		public void AddOrReplaceStageAccessRights(int stageId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options, AccessRights accessRights)
		{
			AddOrReplaceAccessRights(new AccessRightsKey(0, 0, stageId, AccessTypeID.LifeCycleStage, GetUserGroupsKey(session, currentUser, userOrGroupIds), options), accessRights);
		}

		public AccessRights GetSystemAccessRights(ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options)
		{
			return GetAccessRights(new AccessRightsKey(0, 0, -1, AccessTypeID.System, GetUserGroupsKey(session, currentUser, userOrGroupIds), options));
		}

		public AccessRights GetAllReferenceAccessRights(int referenceId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options)
		{
			return GetAccessRights(new AccessRightsKey(referenceId, 0, -1, AccessTypeID.Folder, GetUserGroupsKey(session, currentUser, userOrGroupIds), options));
		}

		public AccessRights GetReferenceAccessRights(int referenceId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options)
		{
			return GetAccessRights(new AccessRightsKey(referenceId, 0, -1, AccessTypeID.Reference, GetUserGroupsKey(session, currentUser, userOrGroupIds), options));
		}

		public AccessRights GetReferenceObjectsAccessRights(int referenceId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options)
		{
			return GetAccessRights(new AccessRightsKey(referenceId, 0, -1, AccessTypeID.Object, GetUserGroupsKey(session, currentUser, userOrGroupIds), options));
		}

		public AccessRights GetReferenceObjectAccessRights(int referenceId, int objectId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options)
		{
			return GetAccessRights(new AccessRightsKey(referenceId, objectId, -1, AccessTypeID.Object, GetUserGroupsKey(session, currentUser, userOrGroupIds), options));
		}

		public AccessRights GetStageAccessRights(int stageId, ClientSessionData session, bool currentUser, IEnumerable<int> userOrGroupIds, AccessRightsLoadOptions options)
		{
			return GetAccessRights(new AccessRightsKey(0, 0, stageId, AccessTypeID.LifeCycleStage, GetUserGroupsKey(session, currentUser, userOrGroupIds), options));
		}

		/// <summary>
		/// Expired entries are removed only when they are read. Until then they stay in memory.
		/// null means either missing or expired.
		/// </summary>
		public AccessRights GetAccessRights(AccessRightsKey key)
		{
			if (key == null || AccessRights.IsEmpty)
			{
				return null;
			}

			if (!AccessRights.TryGetValue(key, out var result))
			{
				return null;
			}

			if (result.IsAlive)
			{
				return result.AccessRights;
			}

			AccessRights.TryRemove(key, out var _);

			return null;
		}
		#endregion

		#region Время жизни кэшированных прав
		/// <summary>
		/// These values are in seconds, for example 60000 seconds is about 16.7 hours.
		/// </summary>
		public int CachedAccessRightsLifeTime { get; set; } = 60000;

		public int CachedStageAccessRightsLifeTime { get; set; } = 600000;

		public int CachedSystemAccessRightsLifeTime { get; set; } = 300000;

		public int CachedReferenceAccessRightsLifeTime { get; set; } = 300000;

		public int CachedReferenceObjectAccessRightsLifeTime { get; set; } = 300000;

		#endregion

		private readonly object _syncRoot = new object();

		private ConcurrentDictionary<int, AccessGroup> _accessGroupsInfo = BuildEmptyAccessGroupsInfo();

		#region Пустые кэши
		internal DataTable EmptyGroups { get; } = LinkInheritedAccessHelper.CreateXrefsIntArrayTable(null);

		internal List<int> EmptyCommands { get; } = new List<int>(0);

		internal static int[] AllUsersGroupId { get; } = new int[] { 0 };
		#endregion

		#region Кэши
		/// <summary>
		/// Per command: Item1 is the table of allowed groups and Item2 the table of denied groups.
		/// </summary>
		internal ConcurrentDictionary<int, Tuple<DataTable, DataTable>> CommandGroups { get; } = new ConcurrentDictionary<int, Tuple<DataTable, DataTable>>(Environment.ProcessorCount, 128);

		internal ConcurrentDictionary<AccessRightsKey, CachedAccessRights> AccessRights { get; } = new ConcurrentDictionary<AccessRightsKey, CachedAccessRights>(Environment.ProcessorCount, 128);

		/// <summary>
		/// Maps each system access group's Guid to its database ID.
		/// </summary>
		public ConcurrentDictionary<Guid, int> AccessGroups { get; } = new ConcurrentDictionary<Guid, int>(Environment.ProcessorCount, 128);
		#endregion

		#region Инициализация кэшей
		private static ConcurrentDictionary<int, AccessGroup> BuildEmptyAccessGroupsInfo() =>
			new ConcurrentDictionary<int, AccessGroup>(Environment.ProcessorCount, 128);

		internal void Initialize(DatabaseGateway database)
		{
			Initialize(database, -1, false);
		}

		/// <summary>
		/// Without forceInitialize, a cache that is already valid is kept as is. Clear runs first,
		/// so a failed users-gateway setup leaves the cache empty with IsValid false.
		/// </summary>
		internal void Initialize(DatabaseGateway database, int administratorsGroupId, bool forceInitialize = false)
		{
			if (!forceInitialize && IsValid)
			{
				return;
			}

			Clear();

			using (var session = new DatabaseSession(database))
			{
				var usersGatewayInitialized = UsersGateway.InitSystemPropperties(administratorsGroupId, session.Database);
				if (!usersGatewayInitialized)
				{
					return;
				}

				InitializeCommandGroups(database);

				InitializeAccessGroups(database);

				InitializeAccessGroupsInfo(database);

				// IsValid becomes true only when all three caches received data, so an empty
				// command-groups table keeps the cache invalid.
				CheckIsValid();
			}
		}

		internal void CheckIsValid()
		{
			lock (_syncRoot)
			{
				IsValid = !AccessGroups.IsEmpty && !IsEmptyAccessGroupsInfo && !CommandGroups.IsEmpty;
			}
		}

		public void Clear()
		{
			_accessGroupsInfo.Clear();

			AccessGroups.Clear();
			CommandGroups.Clear();
			AccessRights.Clear();

			lock (_syncRoot)
			{
				IsValid = false;
			}
		}

		public void ClearAccessRights()
		{
			AccessRights.Clear();

			// Recomputes IsValid only. Dropping rights alone does not make the cache invalid.
			CheckIsValid();
		}

		private void InitializeCommandGroups(DatabaseGateway database)
		{
			CommandGroups.Clear();

			var loadCommandGroupsQuery = AccessCacheQueryBuilders.BuildInitializeCommandGroupsCacheQuery(database);

			void AddGroupsToCacheAction(int commandID, IEnumerable<int> enabledGroups, IEnumerable<int> disabledGroups)
			{
				AddCommandGroups(commandID, enabledGroups, disabledGroups);
			}

			AccessCacheReader.LoadCommandGroups(loadCommandGroupsQuery, AddGroupsToCacheAction);
		}

		private void InitializeAccessGroups(DatabaseGateway database)
		{
			var accessGroups = SystemAccessGroups.GetGroups();

			var loadAccessGroupsEnableInfoQuery = AccessCacheQueryBuilders.BuildLoadAccessGroupsEnableInfoQuery(database, accessGroups);
			var accessGroupsList = AccessCacheReader.LoadAccessGroupsEnableInfo(accessGroups, loadAccessGroupsEnableInfoQuery);

			AccessGroups.Clear();

			lock (_syncRoot)
			{
				if (accessGroupsList == null)
				{
					return;
				}

				// If the same Guid appears twice, the later value wins.
				accessGroupsList.ForEach(item =>
								AccessGroups.AddOrUpdate(item.Key, item.Value, (guid, id) => item.Value));
			}
		}

		private void InitializeAccessGroupsInfo(DatabaseGateway database)
		{
			var accessGroupsQuery = AccessCacheQueryBuilders.BuildGetGroupsSelectQuery(database);
			var accessGroups = AccessCacheReader.LoadAccessGroupsInfo(database, accessGroupsQuery);

			// Builds the new dictionary apart from the live one and then swaps the reference under
			// the lock. Readers never see a half-filled dictionary, and a reader holding the old
			// dictionary keeps a consistent snapshot.
			var newAccessGroupsInfo = BuildEmptyAccessGroupsInfo();

			accessGroups.ForEach(group => newAccessGroupsInfo.AddOrUpdate(group.Key.Id, group, (index, groups) => group));

			lock (_syncRoot)
			{
				_accessGroupsInfo = newAccessGroupsInfo;
			}
		}

		private void AddCommandGroups(int commandID, IEnumerable<int> enabledGroups, IEnumerable<int> disabledGroups)
		{
			// Skips the -1 sentinel that LoadCommandGroups passes before the first row and when
			// there are no rows.
			if (commandID < 0)
			{
				return;
			}

			// The tables are built right away. LoadCommandGroups clears and reuses the same lists
			// right after this call, so the data must be copied out before then.
			var enabledTable = (enabledGroups != null) ? LinkInheritedAccessHelper.CreateXrefsIntArrayTable(enabledGroups) : EmptyGroups;
			var disabledTable = (disabledGroups != null) ? LinkInheritedAccessHelper.CreateXrefsIntArrayTable(disabledGroups) : EmptyGroups;
			var commandGroups = new Tuple<DataTable, DataTable>(enabledTable, disabledTable);

			CommandGroups.AddOrUpdate(commandID, commandGroups, (id, groups) => commandGroups);
		}
		#endregion

		#region Вспомогательные классы
		private static class AccessCacheQueryBuilders
		{
			public static SelectQueryBuilder BuildInitializeCommandGroupsCacheQuery(DatabaseGateway database)
			{
				// The ORDER BY on CommandID is required. LoadCommandGroups closes a group whenever
				// CommandID changes, so unsorted rows would split one command into several
				// entries, with each later entry replacing the earlier one.
				var query = SelectQueryBuilder.Create(SystemTables.AccessGroupCommands, database);
				query.AddField(Fields.AccessGroupCommands.CommandID)
					.AddField(Fields.AccessGroupCommands.Enable)
					.AddField(Fields.AccessGroupCommands.GroupID)
					.AddOrder(Fields.AccessGroupCommands.CommandID)
					.AddOrder(Fields.AccessGroupCommands.Enable)
					.AddOrder(Fields.AccessGroupCommands.GroupID);

				return query;
			}

			public static SelectQueryBuilder BuildGetGroupsSelectQuery(DatabaseGateway database)
			{
				return AccessGatewayQueries.BuildGetGroupsSelectQuery(database);
			}

			public static SelectQueryBuilder BuildLoadAccessGroupsEnableInfoQuery(DatabaseGateway database, Guid[] accessGroups)
			{
				var query = SelectQueryBuilder.Create(SystemTables.AccessGroups, database)
					.AddField(Fields.AccessGroups.PK)
					.AddField(Fields.AccessGroups.Guid)
					.WithOneOfTerm(Fields.AccessGroups.Guid, accessGroups);

				return query;
			}
		}

		private static class AccessCacheReader
		{
			public static Dictionary<Guid, int> LoadAccessGroupsEnableInfo(Guid[] accessGroups, SelectQueryBuilder loadAccessGroupsEnableInfoQuery)
			{
				var result = new Dictionary<Guid, int>(accessGroups.Length);

				using (var reader = loadAccessGroupsEnableInfoQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						// Column 0 is the primary key and column 1 the Guid, matching the field
						// order in BuildLoadAccessGroupsEnableInfoQuery. A duplicate Guid throws
						// ArgumentException.
						result.Add(reader.GetGuid(1), reader.GetInt32(0));
					}
				}

				// Missing system groups cause an exception only when the database version equals
				// the exact value in IsDatabaseVersionCurrent. With any other version, a partial
				// result is returned.
				if (result.Count != accessGroups.Length && IsDatabaseVersionCurrent(loadAccessGroupsEnableInfoQuery.Database))
				{
					throw new InvalidOperationException(Texts.ErrorNoSystemAccessGroups);
				}

				return result;
			}

			public static List<AccessGroup> LoadAccessGroupsInfo(DatabaseGateway database, SelectQueryBuilder getGroupsSelectQuery)
			{
				var result = new List<AccessGroup>(64);

				using var session = new DatabaseSession(database);

				using (var reader = getGroupsSelectQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(AccessGateway.CreateAccessGroup(reader));
					}
				}

				AccessGateway.ReadAccessGroupCommands(database, result);

				return result;
			}

			public static void LoadCommandGroups(SelectQueryBuilder loadCommandGroupsQuery, Action<int, IEnumerable<int> /* enabled groups */, IEnumerable<int> /* disabled groups */> addGroupsToCacheAction)
			{
				int commandID = -1;
				var enabledGroups = new List<int>();
				var disabledGroups = new List<int>();

				using (var reader = loadCommandGroupsQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						int readCommandID = reader.GetInt32(0);
						int enabled = reader.GetInt32(1);
						int readGroupID = reader.GetInt32(2);

						if (commandID != readCommandID)
						{
							// The first row flushes the initial commandID of -1 with empty lists,
							// which AddCommandGroups ignores.
							addGroupsToCacheAction(commandID, enabledGroups, disabledGroups);

							commandID = readCommandID;
							enabledGroups.Clear();
							disabledGroups.Clear();
						}

						// Any value other than Allowed counts as denied.
						if (enabled == (int) AccessGroupPermission.Allowed)
						{
							enabledGroups.Add(readGroupID);
						}
						else
						{
							disabledGroups.Add(readGroupID);
						}
					}

					// Without it last command will not be restored
					addGroupsToCacheAction(commandID, enabledGroups, disabledGroups);
				}
			}

			private static bool IsDatabaseVersionCurrent(DatabaseGateway database)
			{
				var query = SelectQueryBuilder.Create(database);
				query.AddField(query.Func(Functions.GetDatabaseVersion));
				int dbVersion = query.ExecuteInt();

				// Exact equality: both newer and older versions return false.
				return dbVersion == 18_00_03_000;
			}
		}
		#endregion
	}
}
