using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Builds the SQL for delegated access records: the access state of a user or group, the
	/// matching access groups, the users a record lets someone act for, and the fields that record
	/// which delegation was used. Several builders return null instead of a query when the
	/// credential tables or views are missing, so callers must check for null.
	/// </summary>
	static class CredentialAccessManagerQueryBuilders
	{
		#region GetUserCredentialAccessState 
		/// <summary>
		/// Создает запрос к базе данных, определяющий наличие/отсутствие учетных записей для пользователя/группы, подходящих под заданные условия
		/// Запрос возвращает максимальное из значений:
		///		- 0 - Ни активных, ни других записей для переданного пользователя нет
		///		- 1 - Есть записи по пользователям/группам, в которые входит указанный пользователь, но среди них нет активных
		///		- 2 - Есть активные записи по пользователям/группам, в которые входит указанный пользователь
		/// </summary>
		/// <param name="database">Подключение к базе данных, в которой выполняется запрос</param>
		/// <param name="userOrGroupId">Идентификатор пользователя, под которым выполняется запрос</param>
		/// <param name="commandId">Команда учетной записи</param>
		/// <param name="targetType">Подразделение</param>
		/// <returns>Запрос для определения возможности доступа к активным учетным записям</returns>
		public static SelectQueryBuilder BuildGetUserCredentialAccessStateQuery(
			DatabaseGateway database,
			int userOrGroupId,
			AccessCommandId? commandId = null,
			CredentialTargetTypes? targetType = null)
		{
			// Both overloads that add a reference filter rely on these checks, because they call
			// this method before using database.Naming.
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

			var naming = database.Naming;
			var query = SelectQueryBuilder
				.Create("CAS", database)
				.SetQueryName("GetUserCredentialAccessStateQuery")
				.AddField(database.SystemFunctions.Max(naming.GetFieldName("CredentialAccessState")));

			// The CTE alias must be "CAS", the same alias passed to Create, because the outer MAX
			// reads the CredentialAccessState column from it. The column declared here is the one
			// that each union branch fills with AddValueField.
			CTEQueryBuilder cte = new CTEQueryBuilder("CAS", query);
			cte.AddField("CredentialAccessState", ParameterTypeId.Int);
			query.AddRecursiveQuery(cte);

			// TOP 1 is enough because this branch only has to show that at least one matching
			// active record exists. Its constant 2 is the value that matters.
			SelectQueryBuilder activeCredentialsQuery = SelectQueryBuilder
				.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database, false, false)
				.SetTop(1)
				.AddValueField(2, "CredentialAccessState", false);

			WricCommon(activeCredentialsQuery, "ACTIVE_CREDENTIALS");

			SelectQueryBuilder usersAndGroupsQuery = AccessRightsCommonQueries.BuildGetUserGroupsQuery(database, userOrGroupId, "value");

			activeCredentialsQuery.AddJoinQuery(usersAndGroupsQuery, "fnUserGroups", JoinType.Inner)
				.On
					.AddTerm(
						naming.GetFieldName("fnUserGroups", "value"),
						"=",
						naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.UserID));

			// This branch reads all records, not only active ones. When it matches, it adds the
			// value 1, which only wins the MAX if the active branch returned nothing.
			SelectQueryBuilder inactiveCredentialsQuery = SelectQueryBuilder
				.Create(naming.GetTableName("av_AllCredentials"), "ALL_CREDENTIALS", database, false, false)
				.SetTop(1)
				.AddValueField(1, "CredentialAccessState", false);

			WricCommon(inactiveCredentialsQuery, "ALL_CREDENTIALS");

			// A new user-groups subquery is built for the second join, so each branch gets its own
			// builder instance instead of sharing the one already joined to the active branch.
			usersAndGroupsQuery = AccessRightsCommonQueries.BuildGetUserGroupsQuery(database, userOrGroupId, "value");

			inactiveCredentialsQuery.AddJoinQuery(usersAndGroupsQuery, "fnUserGroups", JoinType.Inner)
				.On
					.AddTerm(
						naming.GetFieldName("fnUserGroups", "value"),
						"=",
						naming.GetFieldName("ALL_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.UserID));

			SelectQueryBuilder noAccessQuery = SelectQueryBuilder
				.Create(database)
				.AddValueField(0, "CredentialAccessState", false);

			// The three branches are combined with UNION ALL and the outer MAX picks the strongest
			// state. For example, if both active and inactive records exist, the rows are 2, 1 and
			// 0, so MAX gives 2. The constant 0 branch always yields a row, so MAX never returns
			// NULL, even when the user has no records.
			Union unionQuery = cte.RecursiveUnion.AddUnion();
			unionQuery.All = true;
			unionQuery.AddSelectQuery(activeCredentialsQuery, true);
			unionQuery.AddSelectQuery(inactiveCredentialsQuery, true);
			unionQuery.AddSelectQuery(noAccessQuery, true);

			// The two branch queries are stored under these keys so that the overloads can add
			// reference and object filters after the query is built. The keys must match the names
			// read by GetContextItem in the overloads.
			query.SetContextItem("Active", activeCredentialsQuery);
			query.SetContextItem("Inactive", inactiveCredentialsQuery);

			return query;

			// This helper adds the target-type and command filters only when those arguments have
			// values. With null arguments, records of every type and command are counted.
			void WricCommon(SelectQueryBuilder targetQuery, string tableAlias)
			{
				if (targetQuery is not null)
				{
					targetQuery.WithTermIf(
						targetType.HasValue,
						naming.GetFieldName(tableAlias, CredentialAccessRightsViews.ActiveCredentials.TargetType),
						"=",
						() => (int)targetType.Value);
				}

				if (targetQuery is not null)
				{
					targetQuery.WithTermIf(
						commandId.HasValue,
						naming.GetFieldName(tableAlias, CredentialAccessRightsViews.ActiveCredentials.CommandID),
						"=",
						() => (int)commandId.Value);
				}
			}
		}

		/// <summary>
		/// Создает запрос к базе данных, определяющий наличие/отсутствие учетных записей для пользователя/группы, подходящих под заданные условия
		/// Запрос возвращает максимальное из значений:
		///		- 0 - Ни активных, ни других записей для переданного пользователя нет
		///		- 1 - Есть записи по пользователям/группам, в которые входит указанный пользователь, но среди них нет активных
		///		- 2 - Есть активные записи по пользователям/группам, в которые входит указанный пользователь
		/// </summary>
		/// <param name="database">Подключение к базе данных, в которой выполняется запрос</param>
		/// <param name="userOrGroupId">Идентификатор пользователя, под которым выполняется запрос</param>
		/// <param name="referenceId">Идентификатор справочника - для фильтрации списка доступных учетных записей</param>
		/// <param name="objectId">Идентификатор записи в справочнике - для фильтрации списка доступных учетных записей</param>
		/// <param name="commandId">Команда учетной записи</param>
		/// <param name="targetType">Подразделение</param>
		/// <returns>Запрос для определения возможности доступа к активным учетным записям</returns>
		public static Query BuildGetUserCredentialAccessStateQuery(
			DatabaseGateway database,
			int userOrGroupId,
			int referenceId,
			int? objectId = null,
			AccessCommandId? commandId = null,
			CredentialTargetTypes? targetType = null)
		{
			// The reference filter is always applied. The object filter is added only when
			// objectId has a value.
			var query = BuildGetUserCredentialAccessStateQuery(database, userOrGroupId, commandId, targetType);
			var naming = database.Naming;

			Common(query.GetContextItem("Active") as SelectQueryBuilder, "ACTIVE_CREDENTIALS");
			Common(query.GetContextItem("Inactive") as SelectQueryBuilder, "ALL_CREDENTIALS");

			return query;

			void Common(SelectQueryBuilder baseQuery, string tableAlias)
			{
				if (baseQuery is not null)
				{
					baseQuery.WithTerm(naming.GetFieldName(tableAlias, CredentialAccessRightsViews.ActiveCredentials.ReferenceID), "=", referenceId);
				}

				if (baseQuery is not null)
				{
					baseQuery.WithTermIf(
						objectId.HasValue,
						naming.GetFieldName(tableAlias, CredentialAccessRightsViews.ActiveCredentials.ObjectID),
						"=",
						() => objectId.Value);
				}
			}
		}

		public static Query BuildGetUserCredentialAccessStateQuery(
			DatabaseGateway database,
			int userOrGroupId,
			int referenceId,
			IEnumerable<int> objectIds = null,
			AccessCommandId? commandId = null,
			CredentialTargetTypes? targetType = null)
		{
			Query query = BuildGetUserCredentialAccessStateQuery(database, userOrGroupId, commandId, targetType);
			DatabaseNaming naming = database.Naming;

			static void AddTerms(SelectQueryBuilder query, string tableAlias, DatabaseNaming naming, int referenceId, IEnumerable<int> objectIds)
			{
				query?.WithTerm(naming.GetFieldName(tableAlias, CredentialAccessRightsViews.ActiveCredentials.ReferenceID), "=", referenceId);
				// A null or empty objectIds adds no object filter, so every object in the
				// reference is matched.
				query?.WithOneOfTermIf(objectIds is not null && objectIds.Count() > 0, naming.GetFieldName(tableAlias, CredentialAccessRightsViews.ActiveCredentials.ObjectID), objectIds);
			}

			AddTerms(query.GetContextItem("Active") as SelectQueryBuilder, "ACTIVE_CREDENTIALS", naming, referenceId, objectIds);
			AddTerms(query.GetContextItem("Inactive") as SelectQueryBuilder, "ALL_CREDENTIALS", naming, referenceId, objectIds);

			return query;
		}

		#endregion //GetUserCredentialAccessState

		#region Get Credential Access Groups
		/// <summary>Заполняет запрос, возвращающий подходящие учетные записи</summary>
		/// <remarks>Подразумевается, что в запросе есть функция на разбиение объединенного списка идентификаторов (id 95DC1C66-1D19-4931-B1A9-BBC8AE7B4C81)</remarks>
		/// <param name="database">Подключение к базе данных, в которой выполняется запрос</param>
		/// <param name="userOrGroupId">Идентификатор пользователя, для которого получаем учетную записи</param>
		/// <param name="credentialTargetType">Тип объектов доступа учетной записи (общие/объекты)</param>
		/// <param name="isAllowed">Доступ учетной записи: true - разрешен, false - запрещен</param>
		/// <param name="rootQuery">Корневой запрос. Если не задан, используется по умолчанию</param>
		/// <returns>Запрос, возвращающий идентификаторы подходящих учетных записей</returns>
		public static SelectQueryBuilder BuildGetCredentialAccessGroupsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			bool isAllowed,
			SelectQueryBuilder rootQuery = null)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

			const string op = "=";

			// If the credential tables or views are missing, no query is built and null is
			// returned instead of a query that would fail.
			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) || !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
			{
				return null;
			}

			DatabaseNaming naming = database.Naming;

			return SelectQueryBuilder
				.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database, false, false)
				.SetQueryName("GetCredentialAccessGroupsQuery")
				.Distinct(true)
				.AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessGroupID))
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), op, (int)credentialTargetType)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), op, isAllowed ? 1 : 0)
				.WithUserJoins(userOrGroupId, JoinType.Inner, "ACTIVE_CREDENTIALS", false, "value", rootQuery, ""); // Добавляем joins для выборки пользователей/групп
		}

		/// <summary>Заполняет запрос, возвращающий подходящие учетные записи</summary>
		/// <remarks>Подразумевается, что в запросе есть функция на разбиение объединенного списка идентификаторов (id 95DC1C66-1D19-4931-B1A9-BBC8AE7B4C81)</remarks>
		/// <param name="database">Подключение к базе данных, в которой выполняется запрос</param>
		/// <param name="userOrGroupId">Идентификатор пользователя, для которого получаем учетную записи</param>
		/// <param name="credentialTargetType">Тип объектов доступа учетной записи (общие/объекты)</param>
		/// <param name="isAllowed">Доступ учетной записи: true - разрешен, false - запрещен</param>
		/// <param name="referenceId">Идентификатор справочника</param>
		/// <param name="rootQuery">Корневой запрос. Если не задан, используется по умолчанию</param>
		/// <returns>Запрос, возвращающий идентификаторы подходящих учетных записей</returns>
		private static SelectQueryBuilder BuildGetReferenceCredentialAccessGroupsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			bool isAllowed,
			int referenceId,
			SelectQueryBuilder rootQuery = null)
		{
			const string op = "=";

			// This returns null when the credential tables or views do not exist. That null passes
			// through unchanged.
			SelectQueryBuilder query = BuildGetCredentialAccessGroupsQuery(database, userOrGroupId, credentialTargetType, isAllowed, rootQuery);
			if (query is null)
			{
				return null;
			}

			return query.WithTerm(database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ReferenceID), op, referenceId);
		}

		/// <summary>
		/// Формирует запрос для получения списка учетных записей ("access groups") пользователя, подходящих под определенные условия
		/// В результирующем запросе подразумевается наличие функции отделения элементов объединенного списка id 95DC1C66-1D19-4931-B1A9-BBC8AE7B4C81
		/// </summary>
		/// <param name="database">Подключение к базе данных, в которой выполняется запрос</param>
		/// <param name="userOrGroupId">Идентификатор пользователя, для которого получаем учетную записей</param>
		/// <param name="credentialTargetType">Тип объектов доступа учетной записи</param>
		/// <param name="accessCommandId">Команда учетной записи</param>
		/// <param name="isAllowed">Доступ учетной записи: true - разрешен, false - запрещен</param>
		/// <param name="referenceId">Идентификатор справочника</param>
		/// <param name="objectId">Идентификатор записи в справочнике</param>
		/// <param name="rootQuery">Корневой запрос. Если не задан, используется по умолчанию</param>
		/// <returns>Запрос, возвращающий список учетных записей ("access groups") пользователя, подходящих под определенные условия</returns>
		public static SelectQueryBuilder BuildGetObjectCredentialAccessGroupsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			AccessCommandId accessCommandId,
			bool isAllowed,
			int referenceId,
			int objectId,
			SelectQueryBuilder rootQuery = null)
		{
			const string op = "=";

			SelectQueryBuilder query = BuildGetReferenceCredentialAccessGroupsQuery(database, userOrGroupId, credentialTargetType, isAllowed, referenceId, rootQuery);
			if (query is null)
			{
				return null;
			}
			// Each chained WithTerm result is checked, and a null at any step makes the whole
			// builder return null instead of a partial query.
			if (query.WithTerm(database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandID), op, (int)accessCommandId) is null)
			{
				return null;
			}
			if (query.WithTerm(database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), op, isAllowed ? 1 : 0) is null)
			{
				return null;
			}
			// When objectId is positive, records for that object and records with ObjectID 0 both
			// match, so general records for the reference also apply to the object.
			if (query.WithOneOfTermIf(objectId > 0, database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID), new int[] { 0, objectId }) is null)
			{
				return null;
			}
			// When objectId is 0, only records with ObjectID 0 match. A negative objectId
			// satisfies neither condition, so no object filter is added at all.
			if (query.WithTermIf(objectId == 0, database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID), op, () => objectId) is null)
			{
				return null;
			}

			return query.SetQueryName("GetObjectCredentialAccessGroupsQuery");
		}
		#endregion //Get Credential Access Groups 

		#region Get OnBehalfOf

		public static SelectQueryBuilder BuildGetOnBehalfOfQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			AccessCommandId command,
			bool isAllowed,
			int referenceId,
			IReadOnlyCollection<int> objectIds = null,
			SelectQueryBuilder rootQuery = null)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

			const string op = "=";

			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) || !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
			{
				return null;
			}

			bool isMssql = database.DatabaseServer == DatabaseServerType.SqlServer;
			bool isPosgres = database.DatabaseServer == DatabaseServerType.PostgreSql;
			bool isOracle = database.DatabaseServer == DatabaseServerType.Oracle;

			DatabaseNaming naming = database.Naming;

			// Для Oracle функция разбиения идентификаторов добавляется в список полей,
			// для MSSQL подключается через CROSS APPLY, для Postgres - через CROSS JOIN
			SelectQueryBuilder query = SelectQueryBuilder
				.Create(
					naming.GetTableName("av_ActiveCredentials"),
					"ACTIVE_CREDENTIALS",
					database,
					false,
					false)
				.SetQueryName("GetOnBehalfOfQuery")
				.Distinct(true)
				.AddFieldIf(isOracle, AccessRightsCommonQueries.BuildGetUserGroupsField(database, naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf), "ACTIVE_CREDENTIALS"))
				.AddFieldIf(isMssql || isPosgres, "CAS.*")
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), op, (int)credentialTargetType)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandID), op, (int)command)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), op, isAllowed ? 1 : 0)
				.WithTerm(database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ReferenceID), op, referenceId)
				.WithOneOfTermIf(objectIds is not null && objectIds.Count > 0, database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID), objectIds) // Добавляем условие на id записи в справочнике
				.WithUserJoins(userOrGroupId, JoinType.Inner, "ACTIVE_CREDENTIALS", false, "value", rootQuery, ""); // Добавляем joins для выборки пользователей/групп

			// Only MSSQL and PostgreSQL get a join here. Oracle already has the split expression
			// in the field list.
			if (isMssql)
			{
				query.AddCrossApply(AccessRightsCommonQueries.BuildGetUserGroupsField(database, naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf), "ACTIVE_CREDENTIALS"), "CAS");
			}
			else if (isPosgres)
			{
				// For PostgreSQL the split expression is built with an empty table alias, unlike
				// the MSSQL branch, which uses "ACTIVE_CREDENTIALS".
				query.AddCrossJoin(AccessRightsCommonQueries.BuildGetUserGroupsField(database, naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf), string.Empty), "CAS");
			}

			return query;
		}
		#endregion //Get OnBehalfOf

		#region Update Object  
		public static UpdateQueryBuilder BuildUpdateObjectCredentialsInfo(
			DatabaseGateway database, 
			int currentUserId, 
			int parameterGroupId, 
			int objectId, 
			int onBehalfOf, 
			int credentialId)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfGroupIdIsZero(parameterGroupId);

			// An objectId of 0 yields no update query, and null is returned.
			if (objectId == 0)
			{
				return null;
			}

			ParameterGroupsGateway groupGateway = new ParameterGroupsGateway(database, null);
			// If the parameter group cannot be loaded, null is returned instead of throwing.
			ParameterGroup parameterGroup = groupGateway.GetParameterGroup(parameterGroupId, false, false, true);
			if (parameterGroup is null)
			{
				return null;
			}

			TableColumnsExistCache cache = TableColumnsExistCache.Instance;
			// Tables that lack the credential columns are skipped by returning null, so the update
			// never refers to a column that does not exist.
			if (!cache.CheckColumnExists<SystemFields>(database, parameterGroup.TableName, SystemFields.CredentialsOfUserId, true))
			{
				return null;
			}

			UpdateQueryBuilder query = UpdateQueryBuilder
				.Create(parameterGroup, database)
				.SetQueryName("UpdateObjectCredentialsInfo")
				.WithTerm(SystemFields.ObjectId, "=", objectId);

			SetValuesForCredentialFields(query, currentUserId, onBehalfOf, credentialId);

			return query;
		}

		public static UpdateQueryBuilder BuildUpdateSignatureCredentialsInfo(DatabaseGateway database, int currentUserId, int signatureId, int objectId, int onBehalfOf, int credentialId)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			// A zero signature or object id yields null, and no update is built.
			if (signatureId == 0 || objectId == 0)
			{
				return null;
			}

			UpdateQueryBuilder query = UpdateQueryBuilder
				.Create(SystemTables.Signatures, database)
				.SetQueryName("UpdateSignatureCredentialsInfo")
				.WithTerm(Signatures.PK, "=", signatureId);

			SetValuesForCredentialFields(query, currentUserId, onBehalfOf, credentialId);

			return query;
		}
		#endregion  //Update Object  

		#region CheckIsActiveCredentialsExistsQuery
		public static SelectQueryBuilder BuildCheckIsActiveCredentialsExistsQuery(DatabaseGateway database)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) || !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
			{
				return null;
			}

			DatabaseNaming naming = database.Naming;

			// COUNT always returns a single row, so the caller reads how many active records
			// exist. Zero means there are none.
			return SelectQueryBuilder.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database, false, false)
				   .SetQueryName("CheckIsActiveCredentialsExistsQuery")
				   .SetTop(1)
				   .AddField(database.SystemFunctions.Count(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CredentialID)));
		}

		public static SelectQueryBuilder BuildCheckIsActiveCredentialsExistsQuery(DatabaseGateway database, int userOrGroupId)
		{
			const string op = "=";

			SelectQueryBuilder query = BuildCheckIsActiveCredentialsExistsQuery(database);
			if (query is null)
			{
				return null;
			}

			// This compares UserID directly, with no expansion into groups, so only records
			// assigned to exactly this user or group are counted.
			return query.WithTerm(database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.UserID), op, userOrGroupId);
		}
		#endregion //CheckIsActiveCredentialsExistsQuery

		public static SelectQueryBuilder WithActiveCredentialsJoin(this SelectQueryBuilder mainQuery, string mainTableAlias, ParameterGroup parameterGroup, int userOrGroupId, CredentialTargetTypes credentialTargetType, AccessCommandId command, bool isCommandEnabled)
		{
			ArgumentsValidator.ThrowIfQueryIsNull(mainQuery);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

			const string op = "=";

			DatabaseGateway database = mainQuery.Database;
			DatabaseNaming naming = database.Naming;

			// The target type, command and enabled flag are added to the ON clause rather than to
			// WHERE, so that rows with no matching record are still kept by the LEFT join.
			Join join = BuildActiveCredentialsJoin(mainQuery, mainTableAlias, parameterGroup, userOrGroupId);

			join.On
				.AddTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), op, (int)credentialTargetType);
			join.On
				.AddTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandID), op, (int)command);
			join.On
				.AddTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), op, isCommandEnabled ? 1 : 0);

			// The IS NOT NULL condition on the joined ObjectID turns the LEFT join into a required
			// match, but only for queries that already contain this named block.
			if (mainQuery.Where.Find("BlockAllowedCommands") is TermBlock termBlock)
			{
				termBlock
					.AddTerm(
						join.Alias,
						CredentialAccessRightsViews.ActiveCredentials.ObjectID,
						OperationType.IsNot.GetOperation(),
						database.ValuesManager.NullValueString);
			}

			return mainQuery;
		}

		/// <summary> Добавляет Join к представлению активных учетных записей к запросу, пользуясь переданными значениями. </summary>
		private static Join BuildActiveCredentialsJoin(SelectQueryBuilder mainQuery, string mainTableAlias, ParameterGroup parameterGroup, int userOrGroupId)
		{
			DatabaseGateway database = mainQuery.Database;
			DatabaseNaming naming = database.Naming;

			bool isAccessEnabled = parameterGroup.IsAccessEnabled();
			// This is the object id field of the main query. The local and global blocks below
			// compare the record's ObjectID with it.
			var signatureId = mainQuery.Field(SystemFields.ObjectId);

			SelectQueryBuilder usersAndGroupsQuery = 
				AccessRightsCommonQueries.BuildGetUserGroupsQuery(database, userOrGroupId, "value")
					.SetQueryName("WithActiveCredentialsJoinQuery");

			// A LEFT join keeps main rows that have no matching record. Rows are filtered out only
			// when the "BlockAllowedCommands" block adds its IS NOT NULL condition.
			Join joinQuery = mainQuery.AddJoin(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", JoinType.LeftOuter, false);
			joinQuery.On.AddOneOfTerm(
				"ACTIVE_CREDENTIALS",
				CredentialAccessRightsViews.ActiveCredentials.UserID,
				usersAndGroupsQuery);
			joinQuery.On.AddTerm(
					"ACTIVE_CREDENTIALS",
					CredentialAccessRightsViews.ActiveCredentials.ReferenceID,
					"=",
					parameterGroup.Key.Id);

			// The two inner blocks are joined by OR. A record either targets this same object with
			// direction 0 or 2, or targets a different object with direction 0 or 1.
			TermBlock allBlock = joinQuery.On.AddBlock(LogicalOperatorType.Or, "", ""); 
			TermBlock localBlock = allBlock.AddBlock(LogicalOperatorType.And, "", ""); 
			TermBlock globalBlock = allBlock.AddBlock(LogicalOperatorType.And, "", ""); 

			localBlock.AddTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID, "=", signatureId);
			localBlock.AddOneOfTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessDirection, new[] { 0, 2 }); // 0 - Все, 2 - Вниз
			
			globalBlock.AddTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID, "<>", signatureId);
			globalBlock.AddOneOfTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessDirection, new[] { 0, 1 }); // 0 - Все, 1 - Вверх

			// When access is enabled for the group, the record's ObjectID must equal the row's
			// AccessObjectId column. Otherwise only records with ObjectID 0 can join.
			if (isAccessEnabled)
			{
				joinQuery.On.AddTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID, "=", mainTableAlias, SystemFields.AccessObjectId);
			}
			else
			{
				joinQuery.On.AddTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID, "=", 0);
			}

			if (mainQuery.Where.Find("BlockAllowedCommands") is TermBlock termBlock)
			{
				termBlock
					.AddTerm(
						"ACTIVE_CREDENTIALS",
						CredentialAccessRightsViews.ActiveCredentials.ObjectID,
						OperationType.IsNot.GetOperation(),
						database.ValuesManager.NullValueString);
			}

			return joinQuery;
		}

		/// <summary> Заполняет переданный запрос для обновления значениями для служебных полей учетных записей. </summary>
		private static void SetValuesForCredentialFields(UpdateQueryBuilder updateQuery, int currentUserId, int onBehalfOf, int credentialId)
		{
			// The delegating user and record are stored only when the user acts for someone else.
			// For example, with currentUserId 5 and onBehalfOf 7, the values 7 and credentialId
			// are stored. When both are 5, both fields are reset to 0.
			if (currentUserId != onBehalfOf)
			{
				updateQuery
					.SetFieldValue(SystemFields.CredentialsOfUserId, onBehalfOf)
					.SetFieldValue(SystemFields.CredentialsOfUserCredentialId, credentialId);
			}
			else
			{
				updateQuery
					.SetFieldValue(SystemFields.CredentialsOfUserId, 0)
					.SetFieldValue(SystemFields.CredentialsOfUserCredentialId, 0);
			}
		}

		/// <summary> Построить запрос для получения идентификаторов пользователей/групп, связанных с учетной записью. </summary>
		public static SelectQueryBuilder BuildGetUserIdsByCredentialId(DatabaseGateway database, int credentialId)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) || !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
			{
				return null;
			}

			const string op = "=";

			DatabaseNaming naming = database.Naming;
			const string ct = nameof(ct);

			// The tenants of the given record are joined to TenantUsers to give the ids of the
			// users and groups linked to that record.
			SelectQueryBuilder query = SelectQueryBuilder
				.Create(naming.GetTableName("CredentialTenants"), ct, database, false, false)
				.SetQueryName("{09AED5A5-ECFF-4548-A85E-54629459D527}")
				.AddField($"{naming.GetFieldName("tu", LinkSystemFields.SlaveID)}") // Таблица tu - таблица TenantUsers
				.WithTerm(naming.GetFieldName(ct, SystemFields.CredentialsTenantsCredentialId), op, credentialId);

			query
				.AddJoin(naming.GetTableName("TenantUsers"), "tu", JoinType.Inner, false)
				.On.AddTerm(naming.GetFieldName("tu", LinkSystemFields.MasterID), op, naming.GetFieldName(ct, SystemFields.ObjectId));

			return query;
		}

		/// <summary> В переданный запрос добвляет блок для отбора активных учетных записей. </summary>
		public static void AddCommandEnabledTerm(QueryBuilder query)
		{
			DatabaseGateway database = query.Database;

			TermBlock where;
			// On Oracle, the equality term is placed in a new OR block that also accepts a NULL
			// CommandEnabled. On other servers, the equality term is added directly to WHERE, so
			// NULL does not match.
			if (database.DatabaseServer == DatabaseServerType.Oracle)
			{
				where = query.Where.AddBlock(LogicalOperatorType.Or, "", "");
				where.AddTerm(CredentialAccessRightsViews.ActiveCredentials.CommandEnabled, OperationType.Is, database.ValuesManager.NullValueString);
			}
			else
			{
				where = query.Where;
			}
			
			where.AddTerm(CredentialAccessRightsViews.ActiveCredentials.CommandEnabled, OperationType.Equal, 1);
		}
	}
}
