using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Предоставляет методы для работы с правами доступа полномочий.
	/// </summary>
	public static class CredentialAccessRightsManager
	{
		/// <summary>
		/// Process-wide flags shared by all databases; the IsInit flag records that the count has
		/// been read once.
		/// </summary>
		internal static volatile bool _existsAnyActiveCredentialIsInit;
		internal static volatile bool _existsAnyActiveCredential;

		internal static bool CheckIsActiveCredentialsExists(DatabaseGateway database)
		{
			// The count query runs only until the flag is first set; later calls return the stored
			// value without a query.
			using (new DatabaseSession(database))
			{
				if (!ExistsAnyActiveCredentialIsInit)
				{
					var query = CredentialAccessManagerQueryBuilders.BuildCheckIsActiveCredentialsExistsQuery(database);
					// A null query or a count of 0 gives false, because null compared with 0 is
					// false.
					ExistsAnyActiveCredential = ((int?)query?.ExecuteInt()) > 0;
				}

				return ExistsAnyActiveCredential;
			}
		}

		internal static bool CheckIsActiveCredentialsExists(DatabaseGateway database, int userOrGroupId)
		{
			using (new DatabaseSession(database))
			{
				var query = CredentialAccessManagerQueryBuilders.BuildCheckIsActiveCredentialsExistsQuery(database, userOrGroupId);
				var existsAnyActiveCredential = ((int?)query?.ExecuteInt()) > 0;

				// Only a positive result is stored, so a user without credentials never clears the
				// global flag.
				if (existsAnyActiveCredential)
					ExistsAnyActiveCredential = existsAnyActiveCredential;

				return existsAnyActiveCredential;
			}
		}

		/// <summary>
		/// Credential support needs all six tables with their key columns; any one missing turns
		/// the feature off.
		/// </summary>
		internal static bool CheckCredentialTablesExists(DatabaseGateway database)
		{
			if (database == null)
				return false;

			// Also asks the column check to verify the relation.
			const bool checkRelation = true;

			if (!_columnsCache.CheckColumnExists<LinkSystemFields>(database, "CredentialBusinessProcess", 0, checkRelation))
				return false;

			if (!_columnsCache.CheckColumnExists<LinkSystemFields>(database, "CredentialOwnerUsers", 0, checkRelation))
				return false;

			if (!_columnsCache.CheckColumnExists<SystemFields>(database, "Credentials", SystemFields.Guid, checkRelation))
				return false;

			if (!_columnsCache.CheckColumnExists<SystemFields>(database, "CredentialTargets", SystemFields.Guid, checkRelation))
				return false;

			if (!_columnsCache.CheckColumnExists<SystemFields>(database, "CredentialTenants", SystemFields.Guid, checkRelation))
				return false;

			if (!_columnsCache.CheckColumnExists<LinkSystemFields>(database, "TenantUsers", 0, checkRelation))
				return false;

			return true;
		}

		internal static bool ExistsAnyActiveCredentialIsInit
		{
			get { return _existsAnyActiveCredentialIsInit; }
		}

		internal static bool ExistsAnyActiveCredential
		{
			get { return _existsAnyActiveCredential; }
			// Setting the value also marks it as loaded, so the next check skips the query.
			set
			{
				_existsAnyActiveCredential = value;
				_existsAnyActiveCredentialIsInit = true;
			}
		}

		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		internal static volatile bool _existsCredentialsViews = false;
		internal static volatile bool _existsCredentialsViewsChecked = false;

		/// <summary>
		/// The view check runs once per process; later calls return the stored result.
		/// </summary>
		internal static bool CheckCredentialViewsExists(DatabaseGateway database)
		{
			if (_existsCredentialsViewsChecked)
				return _existsCredentialsViews;

			var completed = false;
			try
			{
				using (new DatabaseSession(database))
				{
					var res = DatabaseObjectExistQueries.CheckViewExists(database, "av_AllCredentials") && DatabaseObjectExistQueries.CheckViewExists(database, "av_ActiveCredentials");
					_existsCredentialsViews = res;
					completed = true;
					return _existsCredentialsViews;
				}
			}
			finally
			{
				if (completed)
					_existsCredentialsViewsChecked = true;
			}
		}

		/// <summary>
		/// Получает значение, определяющее права доступа пользователя или группы пользователей по полномочиям.
		/// </summary>
		/// <param name="database">Ссылка на базу данных.</param>
		/// <param name="userOrGroupId">Идентификатор пользователя или группы пользователей.</param>
		/// <param name="commandId">Ссылка на команду.</param>
		/// <returns>Значение <see cref="AccessRightsManager.CredentialAccessState"/>.</returns>
		public static AccessRightsManager.CredentialAccessState GetUserCredentialAccessState(
			DatabaseGateway database,
			int userOrGroupId,
			AccessCommandId? commandId = null,
			CredentialTargetTypes? targetType = null)
		{
			// User id 0 never has credentials, so no database work is done.
			if (userOrGroupId == 0)
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			// Without the credential tables or views, credentials never grant access.
			if (!CheckCredentialTablesExists(database) || !CheckCredentialViewsExists(database))
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			// A user cache, when present, answers alone and the database is not queried.
			if (CredentialAccessStatesCache.Enabled)
			{
				var userCache = InternalGetUserCredentialsCache(userOrGroupId);

				if (userCache != null)
					return userCache.GetCredentialAccessState(commandId, targetType);
			}

			// If no active credential is known anywhere, the query is skipped.
			if (!ExistsAnyActiveCredential)
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			var selectQuery = CredentialAccessManagerQueryBuilders.BuildGetUserCredentialAccessStateQuery(
				database, 
				userOrGroupId,
				commandId,
				targetType);

			using (new DatabaseSession(database))
				return (AccessRightsManager.CredentialAccessState)selectQuery.ExecuteInt();
		}

		/// <summary>
		/// Получает значение, определяющее права доступа пользователя или группы пользователей по полномочиям.
		/// </summary>
		/// <param name="database">Ссылка на базу данных.</param>
		/// <param name="userOrGroupId">Идентификатор пользователя или группы пользователей.</param>
		/// <param name="commandId">Ссылка на команду.</param>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <param name="objectId">Идентификатор объекта.</param>
		/// <returns>Значение <see cref="AccessRightsManager.CredentialAccessState"/>.</returns>
		public static AccessRightsManager.CredentialAccessState GetUserCredentialAccessState(
			DatabaseGateway database,
			int userOrGroupId,
			int referenceId,
			int objectId,
			AccessCommandId? commandId = null,
			CredentialTargetTypes? targetType = null)
		{
			if (userOrGroupId == 0)
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!CheckCredentialTablesExists(database) || !CheckCredentialViewsExists(database))
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			if (CredentialAccessStatesCache.Enabled)
			{
				var userCache = InternalGetUserCredentialsCache(userOrGroupId);

				if (userCache != null)
					return userCache.GetCredentialAccessState(commandId, targetType, referenceId: referenceId, objectId: objectId);
			}

			if (!ExistsAnyActiveCredential)
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			var selectQuery = CredentialAccessManagerQueryBuilders.BuildGetUserCredentialAccessStateQuery(
				database,
				userOrGroupId,
				referenceId,
				objectId,
				commandId,
				targetType);

			using (new DatabaseSession(database))
				return (AccessRightsManager.CredentialAccessState)selectQuery.ExecuteInt();
		}

		/// <summary>
		/// Returns false only for id 0, missing tables or views, or a cache that reports none;
		/// without a cache it returns true, so callers go on to the full check.
		/// </summary>
		public static bool HasCredentials(DatabaseGateway database, int userOrGroupId, int referenceId)
		{
			if (userOrGroupId == 0)
				return false;

			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!CheckCredentialTablesExists(database) || !CheckCredentialViewsExists(database))
				return false;

			if (CredentialAccessStatesCache.Enabled)
			{
				var userCache = InternalGetUserCredentialsCache(userOrGroupId);

				if (userCache != null)
					return userCache.HasCredentials(referenceId);
			}

			return true;
		}

		/// <summary>
		/// Получает значение, определяющее права доступа пользователя или группы пользователей по полномочиям.
		/// </summary>
		/// <param name="database">Ссылка на базу данных.</param>
		/// <param name="userOrGroupId">Идентификатор пользователя или группы пользователей.</param>
		/// <param name="commandId">Ссылка на команду.</param>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <returns>Значение <see cref="AccessRightsManager.CredentialAccessState"/>.</returns>
		public static AccessRightsManager.CredentialAccessState GetUserAnyCredentialAccessState(
			DatabaseGateway database,
			int userOrGroupId,
			int referenceId,
			IEnumerable<int> objectIds,
			AccessCommandId? commandId = null,
			CredentialTargetTypes? targetType = null)
		{
			if (userOrGroupId == 0)
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!CheckCredentialTablesExists(database) || !CheckCredentialViewsExists(database))
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			// Credentials are checked against the access-controlling parent objects, not the
			// objects passed in.
			IEnumerable<int> parentObjectIds = null;

			if (CredentialAccessStatesCache.Enabled)
			{
				var parameterGroupsGateway = new ParameterGroupsGateway(database, (ClientSessionData)null);
				var parameterGroup = parameterGroupsGateway.GetParameterGroup(referenceId, false, false, true);

				// Для того случая, когда выполняется проверка общего доступа без ограничений
				var correctRefrefenceAccessAdditional = parameterGroup.CheckAccess == 0;

				if (objectIds != null && objectIds.Count() > 0 && !correctRefrefenceAccessAdditional)
				{
					var parentIdsQuery = AccessRightsCommonQueries.BuildGetAccessObjectsQuery(database, parameterGroup, objectIds);
					using (database.CreateSession())
						parentObjectIds = parentIdsQuery.ExecuteList<int>();
				}

				// No objects, or no extra access check, means the check runs against object 0.
				if (parentObjectIds == null)
					parentObjectIds = new List<int>(1) { 0 };

				var userCache = InternalGetUserCredentialsCache(userOrGroupId);
				if (userCache != null)
				{
					// Any one allowed parent is enough; the result is NotAllowed only if none
					// allows.
					foreach (var parentObjectId in parentObjectIds)
					{
						var credentialAccessState = userCache.GetCredentialAccessState(commandId, targetType, referenceId: referenceId, objectId: parentObjectId);
						if (credentialAccessState == AccessRightsManager.CredentialAccessState.Allowed)
							return credentialAccessState;
					}

					return AccessRightsManager.CredentialAccessState.NotAllowed;
				}
			}

			// Without the cache, the query falls back to the given object ids, which may be null
			// or empty.
			if (parentObjectIds == null)
				parentObjectIds = objectIds;

			if (!ExistsAnyActiveCredential)
				return AccessRightsManager.CredentialAccessState.NotAllowed;

			var selectQuery = CredentialAccessManagerQueryBuilders.BuildGetUserCredentialAccessStateQuery(
				database,
				userOrGroupId,
				referenceId,
				parentObjectIds,
				commandId,
				targetType);

			using (new DatabaseSession(database))
				return (AccessRightsManager.CredentialAccessState)selectQuery.ExecuteInt();
		}

		/// <summary>
		/// Получает ссылку на конфигурации полномочий для указанного пользователя или группы пользователей.
		/// </summary>
		/// <param name="database">Ссылка на базу данных.</param>
		/// <param name="userOrGroupId">Идентификатор пользователя или группы пользователей.</param>
		/// <returns>Коллекция идентификаторов полномочий.</returns>
		public static IEnumerable<int> GetUserCredentialConfigurations(DatabaseGateway database, int userOrGroupId)
		{
			var selectQuery = CredentialAccessConfigurationsQueryBuilders.GetUserCredentialConfigurationsQuery(database, userOrGroupId, null);

			using (new DatabaseSession(database))
				return selectQuery?.ExecuteList<int>();
		}

		/// <summary>
		/// Получает список групп, для которых назначены полномочия для указанного пользователя.
		/// </summary>
		/// <param name="database">база данных, в которой необходимо выполнить действие</param>
		/// <param name="userCredentialsState">состояние доступа к объекту за счет полномочий</param>
		/// <param name="userOrGroupId">идентификатор пользователя, для которого следует добалвяеть идентификаторы групп, для которых пользователь может действовать от их имени</param>
		/// <param name="userGroupIds">группы, в которые входит пользователь (при наличии полномочий)</param>
		/// <returns>Список групп, для которых назначены полномочия для пользователя, либо список, переданный в качестве второго аргумента.</returns>
		public static List<int> GetUserGroupsWithCredentials(
			DatabaseGateway database,
			AccessRightsManager.CredentialAccessState userCredentialsState,
			AccessCommandId command,
			int userOrGroupId,
			IEnumerable<int> userGroupIds,
			CredentialTargetTypes credentialTargetType,
			bool isAllowed,
			int referenceId,
			bool addUsersId,
			IReadOnlyCollection<int> objectIds = null)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			// Copies the given groups so the caller's collection is never changed.
			var result = userGroupIds != null
				? new List<int>(userGroupIds)
				: new List<int>(8);

			if (userCredentialsState == AccessRightsManager.CredentialAccessState.Allowed)
			{
				var onBehalfOf = GetOnBehalfOf(database, userOrGroupId, userCredentialsState, credentialTargetType, command, isAllowed, referenceId, objectIds);
				result.AddRange(onBehalfOf);
				// Если пусто, то добавляем пользователя
			}

			// The user's own id is added only when nothing else was found and addUsersId asks for
			// it.
			if (result.Count == 0 && addUsersId)
				result.Add(userOrGroupId);

			// Duplicates between the given groups and the credential groups are removed.
			return result.Distinct().ToList();
		}

		/// <summary>
		/// Получает список групп, для которых назначено полномочие.
		/// </summary>
		/// <param name="database">База данных, в которой осуществляется действие.</param>
		/// <param name="userOrGroupId">Идентификатор полномочия.</param>
		/// <returns>Список групп, для которых назначено полномочие.</returns>
		public static IEnumerable<int> GetOnBehalfOf(DatabaseGateway database, int userOrGroupId, AccessRightsManager.CredentialAccessState userCredentialsState, CredentialTargetTypes credentialTargetType, AccessCommandId command, bool isAllowed, int referenceId, IReadOnlyCollection<int> objectIds = null)
		{
			// Only an Allowed state yields principals; any other state returns an empty array.
			if (userCredentialsState != AccessRightsManager.CredentialAccessState.Allowed)
				return Array.Empty<int>();

			var selectQuery = CredentialAccessManagerQueryBuilders.BuildGetOnBehalfOfQuery(database, userOrGroupId, credentialTargetType, command, isAllowed, referenceId, objectIds);

			// A null query from the builder means there is nothing to look up.
			if (selectQuery == null)
				return Array.Empty<int>();

			using (new DatabaseSession(database))
				return selectQuery.ExecuteHashSet<int>();
		}

		/// <summary>
		/// Получает разрешенные для пользователя объекты с нужными ключами для указанного справочника (параметрической группы).
		/// </summary>
		/// <param name="session">Параметры сессии клиента.</param>
		/// <param name="database">Ссылка на объект базы данных.</param>
		/// <param name="command">Команда.</param>
		/// <param name="parameterGroup">Параметрическая группа.</param>
		/// <param name="objectIds">Идентификаторы получаемых объектов.</param>
		/// <returns>Список объектов информации о доступе.</returns>
		public static List<AllowedObjectInfo> GetAllowedObjectsInfo(ClientSessionData session, DatabaseGateway database, AccessCommandId command, ParameterGroup parameterGroup, IReadOnlyCollection<int> objectIds)
		{
			ArgumentsValidator.ThrowIfClientSessionDataIsNull(session, "session");
			ArgumentsValidator.ThrowIfDatabaseIsNull(database, "database");
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup, "parameterGroup");
			ArgumentsValidator.ThrowIfCollectionIsNull(objectIds, "objectIds");

			// Administrators, unless admin checks are on, or an empty id list get every object
			// back as allowed for themselves with credential 0, and no query runs.
			if (session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins || objectIds.Count == 0)
			{
				// Если пользователь - администратор, то он всегда имеет полный доступ. Добавлять его в запрос не нужно.
				// Если нет объектов для доступа, то не нужно выполнять запрос.
				return objectIds.Select(id => new AllowedObjectInfo(id, session.UserId, 0, true)).ToList();
			}

			var result = new List<AllowedObjectInfo>(objectIds.Count);

			var parentIds = objectIds;

			// Ids are queried in batches no larger than the database's row limit per insert; the
			// results of all batches are joined.
			foreach (var objectIdPart in parentIds.SplitBySegments(database.Features.MaxRowsPerInsert))
			{
				var tableName = database.Naming.GetTableName(parameterGroup.TableName);
				var subQuery = CredentialAccessObjectsQueryBuilders.GetAllowedObjectsQuery(
					database,
					session.UserId,
					CredentialTargetTypesExtensions.GetCredentialTargetType(command),
					parameterGroup.Key.Id,
					true,
					true,
					command,
					objectIdPart);

				using (new DatabaseSession(database))
					result.AddRange(subQuery.ExecuteTypedList<AllowedObjectInfo>(CredentialAccessObjectsQueryBuilders.AllowedObjectsFields));
			}

			return result;
		}

		/// <summary>
		/// Получает разрешенные для пользователя объекты с нужными ключами для указанного справочника (параметрической группы).
		/// </summary>
		/// <param name="session">Параметры сессии клиента.</param>
		/// <param name="database">Ссылка на объект базы данных.</param>
		/// <param name="command">Команда.</param>
		/// <param name="parameterGroup">Параметрическая группа.</param>
		/// <param name="objectId">Идентификатор получаемого объекта.</param>
		/// <returns>Объект информации о доступе.</returns>
		public static AllowedObjectInfo GetAllowedObjectInfo(ClientSessionData session, DatabaseGateway database, AccessCommandId command, ParameterGroup parameterGroup, int objectId)
		{
			ArgumentsValidator.ThrowIfClientSessionDataIsNull(session, "session");

			if (session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
			{
				// Если пользователь - администратор, то он всегда имеет полный доступ. Добавлять его в запрос не нужно.
				return new AllowedObjectInfo(objectId, session.UserId, 0, true);
			}

			// Objects the query does not allow are missing from the list, so null is returned for
			// them.
			return GetAllowedObjectsInfo(session, database, command, parameterGroup, new List<int>(1) { objectId }).FirstOrDefault(item => item.ObjectId == objectId);
		}

		/// <summary>
		/// Рассчитывает целевой тип полномочий в зависимости от параметров задачи.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <param name="objectId">Идентификатор объекта.</param>
		/// <param name="stageId">Идентификатор стадии жизненного цикла.</param>
		/// <param name="accessTypeID">Целевой тип доступа.</param>
		/// <returns>Значение <see cref="CredentialTargetTypes"/>.</returns>
		public static CredentialTargetTypes GetCredentialTargetType(int referenceId, int objectId, int stageId, AccessTypeID accessTypeID)
		{
			// Later checks override earlier ones, so object scope wins over reference scope, which
			// wins over System. Example: reference 5, object 0, stage 3 gives ReferenceObjects.
			var credentialTargetType = CredentialTargetTypes.System;

			// Access type None is always System, whatever the ids.
			if (accessTypeID == AccessTypeID.All)
				return credentialTargetType;

			if (referenceId != 0 || accessTypeID == AccessTypeID.Reference)
				credentialTargetType = CredentialTargetTypes.ReferenceStructure;

			if (objectId != 0 || accessTypeID == AccessTypeID.Object)
				credentialTargetType = CredentialTargetTypes.ReferenceObjects;

			if (objectId == 0 && stageId > 0)
				credentialTargetType = CredentialTargetTypes.ReferenceObjects;

			return credentialTargetType;
		}

		/// <summary>
		/// Missing cache entries trigger one reload for that user, then one more lookup; the result
		/// can still be null.
		/// </summary>
		private static UserCredentialAccessStateCache InternalGetUserCredentialsCache(int userOrGroupId)
		{
			var userCache = CredentialAccessStatesCache.TryGetUserCache(userOrGroupId);

			if (userCache == null)
			{
				CredentialAccessStatesCache.ReloadUser(userOrGroupId);
				userCache = CredentialAccessStatesCache.TryGetUserCache(userOrGroupId);
			}

			return userCache;
		}
	}
}
