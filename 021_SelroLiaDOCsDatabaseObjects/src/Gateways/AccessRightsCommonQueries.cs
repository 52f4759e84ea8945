using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Общие запросы для базы данных
    /// </summary>
    public static class AccessRightsCommonQueries
	{
        /// <summary>
        /// Формирует запрос для загрузки идентификаторов групп пользователей, имеющих доступ к заданному справочнику и действию.
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="command">Действие, к которому проверяется право доступа</param>
        /// <param name="allowed">Если true, то запрос выбирает группы, для которых действие разрешено, если false - то запрещено</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы</param>
        /// <param name="credentialAccessState">Состояние доступа учетных записей пользователя</param>
        /// <param name="credentialTarget">Область действия учетной записи пользователя</param>
        /// <param name="referenceId">Идентификатор справочника</param>
        /// <param name="rootQuery">Корневой запрос, к которому нужно подключить рекурсивные запросы</param>
        /// <returns>Запрос для загрузки идентификаторов групп пользователей, имеющих доступ к заданному справочнику и действию</returns>
        public static Query BuildGetAccessGroupsQuery(DatabaseGateway database, AccessCommandId command, bool allowed, int userOrGroupId, AccessRightsManager.CredentialAccessState credentialAccessState, CredentialTargetTypes credentialTarget = CredentialTargetTypes.System, int referenceId = 0, SelectQueryBuilder rootQuery = null)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);

            SelectQueryBuilder accessGroupsQuery = SelectQueryBuilder.Create(
                database.Naming.GetTableFunction(false, Functions.GetAccessGroups, (string) null, new object[]{(int) command, allowed ? 1 : 0}), database);

            // Credentials only add groups that are allowed, so a query for denied groups, or a
            // user whose credentials are not Active, stops at the plain function result.
            if (credentialAccessState != AccessRightsManager.CredentialAccessState.Active || !allowed)
            {
                return accessGroupsQuery;
            }

            SelectQueryBuilder objectCredentialAccessQuery = CredentialAccessManagerQueryBuilders.BuildGetObjectCredentialAccessGroupsQuery(
                database, 
                userOrGroupId, 
                credentialTarget, 
                command, 
                allowed, 
                referenceId, 
                0,
                rootQuery);
            // A null result means no credential query applies, and the group function result is
            // returned on its own.
            if (objectCredentialAccessQuery == null)
            {
                return accessGroupsQuery;
            }

            // The second argument is false here, and BuildGetUserAccessAccessGroupsQuery sets All
            // to false before combining the same two kinds of rows, so this union is taken as
            // plain UNION and drops a group id found both ways.
            return new Union(database, false, accessGroupsQuery, objectCredentialAccessQuery);
        }

        /// <summary>
        /// Формирует запрос для вывода информации о группах пользователей, в которые входит пользователь 
        /// и подключает табличную функцию, результат которой используются для вывода результатов проверки доступа для пользователей из подзапросов.
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы, для которой формируется выборка</param>
        /// <param name="alias">Псевдоним результата табличной функции для корневого запроса</param>
        /// <returns>Запрос для вывода информации о группах пользователей, в которые входит пользователь
        /// и подключает табличную функцию, результат которой используются для вывода результатов проверки доступа для пользователей из подзапросов</returns>
        public static SelectQueryBuilder BuildGetUserGroupsQuery(DatabaseGateway database, int userOrGroupId, string alias = "value")
        {
            SelectQueryBuilder result;

            // A null database makes the switch value null, which is reported as
            // ArgumentNullException rather than as an unsupported platform.
            switch (database?.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                case DatabaseServerType.PostgreSql:
                    result = BuildDefaultGetUserGroupsQuery(database, userOrGroupId, alias);
                    break;
                case DatabaseServerType.Oracle:
                    result = BuildOracleGetUserGroupsQuery(database, userOrGroupId, alias);
                    break;
                case null:
                    throw new ArgumentNullException(nameof(database));
                default:
                    throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
            }

            return result;
        }

        /// <summary>
        /// Формирует запрос для загрузки идентификаторов групп пользователей, имеющих доступ к заданному справочнику и действию с учетом того, что пользователь user A может действовать от имени другого пользователя B, 
        /// для этого используется общее табличное выражение (CTE) приходящее как RootQuery
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="rootQuery">Корневой запрос, к которому нужно подключить рекурсивные запросы</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы</param>
        /// <param name="userIds">Идентификаторы пользователей, от имени которых может действовать пользователь</param>
        /// <param name="accessCommand">Действие, к которому проверяется право доступа</param>
        /// <param name="isCommandAllowed">Если true, то запрос выбирает группы, для которых действие разрешено, если false - то запрещено</param>
        /// <param name="referenceId">Идентификатор справочника</param>
        /// <param name="objectId">Идентификатор объекта</param>
        /// <param name="userCredentialsState">Состояние доступа учетных записей пользователя</param>
        /// <param name="credentialTargetType">Область действия учетной записи пользователя</param>
        /// <returns>Запрос для загрузки идентификаторов групп пользователей, имеющих доступ к заданному справочнику и действию с учетом того, что пользователь user A может действовать от имени другого пользователя B.</returns>
        public static Query BuildGetUserAccessGroupsQuery(DatabaseGateway database, SelectQueryBuilder rootQuery, int userOrGroupId, IList<int> userIds, AccessCommandId accessCommand, bool isCommandAllowed, int referenceId, int objectId = 0, AccessRightsManager.CredentialAccessState userCredentialsState = AccessRightsManager.CredentialAccessState.NotUse, CredentialTargetTypes credentialTargetType = CredentialTargetTypes.ReferenceObjects)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
            ArgumentsValidator.ThrowIfQueryIsNull(rootQuery, nameof(rootQuery));

            Union union = new Union(database);

            DatabaseServerType platform = database.DatabaseServer;
            DatabaseNaming naming = database.Naming;

            bool tableAsFunctions = platform == DatabaseServerType.Oracle;

            // Each row carries the group id, the user it was reached through and a credential id
            // of 0, so its columns line up with the credential query added below. Oracle exposes
            // the table function's scalar column as COLUMN_VALUE, the other servers as "value".
            SelectQueryBuilder accessGroupsQuery = SelectQueryBuilder.Create(naming.GetTableFunction(false, Functions.GetAccessGroups, (string) null, new object[]{(int) accessCommand, isCommandAllowed ? 1 : 0}), database)
                .AddTable("UsersOnBehalfOf", "usob", true)
                .AddField("", tableAsFunctions ? "COLUMN_VALUE" : "value",
                    CredentialAccessRightsViews.ActiveCredentials.AccessGroupID.EnumToString())
                .AddField("usob",
                    CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf.EnumToString())
                .AddValueField(0, CredentialAccessRightsViews.ActiveCredentials.CredentialID.EnumToString(), false)
                ;

            string connector = platform == DatabaseServerType.Oracle ? " FROM DUAL " : "";

            string userOnBehalfOf = naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf);
            // SQL Server and Oracle get the acting-for ids as a chain of single-row SELECTs joined
            // by UNION; PostgreSQL gets them as a table expression built from the list. For ids 5
            // and 7 on SQL Server the text is "SELECT 5 AS <field> UNION SELECT 7 AS <field>", and
            // Oracle adds " FROM DUAL " after each value.
            string usersOnBehalfOfJoinField = platform != DatabaseServerType.PostgreSql 
                ? userIds.JoinCollection($"SELECT ", $" AS {userOnBehalfOf} {connector} UNION ")
                : PostgreSqlExtensions.GetAsTable(userIds, "int", userOnBehalfOf);
            // The connector is appended once more because the join puts it only between elements,
            // so the last SELECT would otherwise lack FROM DUAL on Oracle. On the other servers
            // the connector is empty and nothing is added.
            RawQuery onBehalfOf = new RawQuery(database, usersOnBehalfOfJoinField + connector, true);

            // The acting-for id list becomes the recursive part of the root query's common table
            // expression named UsersOnBehalfOf, which accessGroupsQuery joins through the "usob"
            // alias. The root query must therefore be the statement that finally runs, or the name
            // is left unresolved.
            rootQuery
                    .CreateRecursiveQuery(accessGroupsQuery.Table("UsersOnBehalfOf", true))
                    .AddField(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf)

                    .RecursiveUnion.AddSelectQuery(onBehalfOf);

            union.AddSelectQuery(accessGroupsQuery);

            // Credential-based groups are considered only when the user's credential state is
            // Active. In every other state only the plain group rights are returned.
            if (userCredentialsState != AccessRightsManager.CredentialAccessState.Active)
            {
                return union;
            }
            // Once credential rows may be joined in, the union is switched to plain UNION so that
            // a group reached both ways comes back once.
            union.All = false;

            SelectQueryBuilder objectCredentialAccessQuery = CredentialAccessManagerQueryBuilders.BuildGetObjectCredentialAccessGroupsQuery(
                database, 
                userOrGroupId, 
                credentialTargetType, 
                accessCommand, 
                isCommandAllowed, 
                referenceId, 
                objectId,
                null);
            // The builder may return null, meaning there is no credential query to add, and then
            // only the group rights stand.
            if (objectCredentialAccessQuery == null)
            {
                return union;
            }

            // The credential query gets the acting-for and credential id columns here so that it
            // has the same column count and order as accessGroupsQuery. Union members must match,
            // so adding or reordering a field in one branch needs the same change in the other.
            objectCredentialAccessQuery
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf))
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CredentialID));

            union.AddSelectQuery(objectCredentialAccessQuery);

            return union;
        }

        /// <summary>
        /// Задает инструкцию JOIN во входящем запросе для вывода информации о группах пользователей.
        /// </summary>
        /// <param name="query">Запрос, для которого формируется выборка.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы, для которой формируется выборка</param>
        /// <param name="joinType">Вид объединения</param>
        /// <param name="joinOnAlias">Псевдоним для JOIN (для таблицы, в которой есть запись пользователя)</param>
        /// <param name="addJoinWithUsersTable">Добавить ли в запрос объединение с таблицей пользователей?</param>
        /// <param name="alias">Псевдоним результата табличной функции для корневого запроса</param>
        /// <param name="rootQuery">Корневой запрос, в который нужно добавить общее табличное выражение. 
        /// Если не равен null - общее табличное выражение будет иметь имя GetUserGroups_*Идентификатор пользователя*, 
        /// иначе будет добавлено напрямую в основной запрос.</param>
        /// <param name="parentQueryUserIdFieldName">Название поля с пользователями родительского запроса</param>
        /// <returns>Исходный запрос с добавленными объединениями</returns>
        public static SelectQueryBuilder WithUserJoins(
            this SelectQueryBuilder query, 
            int userOrGroupId, 
            JoinType joinType = JoinType.Inner, 
            string joinOnAlias = "xar", 
            bool addJoinWithUsersTable = true, 
            string alias = "value", 
            SelectQueryBuilder rootQuery = null,
            string parentQueryUserIdFieldName = "")
        {
            ArgumentsValidator.ThrowIfQueryIsNull(query, null);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId, nameof(userOrGroupId));

            // An empty field name falls back to the access-rights user id column, which fits joins
            // made on the "xar" alias.
            if (string.IsNullOrEmpty(parentQueryUserIdFieldName))
            {
                parentQueryUserIdFieldName = Fields.xAccessRights.UserID.EnumToString();
            }

            DatabaseGateway database = query.Database;
            DatabaseNaming naming = database.Naming;

            SelectQueryBuilder fromUserQuery = BuildGetUserGroupsQuery(database, userOrGroupId, alias);

            Join join;
            
            // The expression name contains the user id, for example GetUserGroups_42, so that one
            // root query can hold group expressions for several users without a name clash.
            string jsonTablePath = CommonSqlExtensions.AddBrackets(database.Schema, database.DatabaseServer, database.ServerVersion, naming.GetTableNameOnly($"GetUserGroups_{userOrGroupId}"));
            
            if (rootQuery != null)
            {
                // Several joins in the same root query may ask for the same user. The lookup keeps
                // a single expression per user, and every join then refers to it by name.
                if (rootQuery.FindRecursiveQuery(jsonTablePath) == null)
                {
                    // добавляем рекурсивный запрос только один раз для каждого пользователя
                    rootQuery.AddRecursiveQuery(fromUserQuery, jsonTablePath, true);
                }
                
                join = query.AddJoin(jsonTablePath, "fnUserGroups", joinType, true);
            }
            else
            {
                // Without a root query the group function becomes an inline subquery of this
                // query, and nothing is shared between joins.
                join = query.AddJoinQuery(fromUserQuery, "fnUserGroups", joinType);
            }

            // The column taken from the group function (the alias, "value" by default) must equal
            // the user field of the joined table, so each access row matches the user and every
            // group the function returns for that user.
            join.On.AddTerm(naming.GetFieldName("fnUserGroups", alias), "=", naming.GetFieldName(joinOnAlias, parentQueryUserIdFieldName));

            if (addJoinWithUsersTable)
            {
                // This inner join drops access rows whose user id has no row in Users.
                query.AddJoin(naming.GetTableName("Users"), "us", JoinType.Inner, false)
                    .On.AddTerm(naming.GetFieldName("us", SystemFields.ID), "=", naming.GetFieldName(joinOnAlias, parentQueryUserIdFieldName));
            }

            return query;
        }

		/// <summary>
		/// For access type Objects, selectZeroObjects picks rows with ObjectID 0 when true and rows
		/// with ObjectID above 0 when false. Other access types ignore ObjectID. Only rows whose
		/// start date is not later than, and end date not earlier than, the server's current time
		/// are returned.
		/// </summary>
		public static SelectQueryBuilder BuildLoadAccessesQueryTempate(DatabaseGateway database, List<int> referenceIds, Common.AccessTypeID accessTypeID, bool selectZeroObjects)
		{
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);

            DatabaseNaming naming = database.Naming;

			return SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
				.Distinct()
					.AddField(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.UserID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.AccessDirection))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.StageID))
				.WithOneOfTerm(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), referenceIds)
					.WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "=", (int) accessTypeID)
					.WithTermIf(accessTypeID == Common.AccessTypeID.Object, naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), selectZeroObjects ? "=" : ">", () => 0)
					.WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now())
                    .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());
		}
        
        /// <summary>
        /// Построить заготовку под запрос, 
        /// где выбираются необходимые поля, отсеиваются дубликаты 
        /// и добавляются фильтры по справочникам, типу доступа и объектам, на которые нужно получить право.
        /// </summary>
        /// <param name="database">Соединение с базой</param>
        /// <param name="references">Идентификаторы справочников</param>
        /// <param name="objectIds">Идентификаторы объектов</param>
        /// <param name="accessTypeID">Тип доступа</param>
        /// <return>Заготовка для запроса</return>
        public static SelectQueryBuilder BuildLoadObjectAccessesQueryTempate(
            DatabaseGateway database, 
            IReadOnlyCollection<int> references, 
            List<int> objectIds, 
            Common.AccessTypeID accessTypeID)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);

            DatabaseNaming naming = database.Naming;

            return SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
                .Distinct()
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.UserID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.AccessDirection))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID))
                    .AddField(naming.GetFieldName("xar", Fields.xAccessRights.StageID))
                .WithOneOfTerm(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), references)
                    .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "=", (int) accessTypeID)
                    .WithOneOfTerm(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), objectIds)
                    .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now())
                    .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());
        }

        /// <summary>
        /// A referenceId of 0 matches every reference with a positive id, and a positive value
        /// matches only that reference. A negative value adds neither condition. objectsOnly
        /// switches between object-level rows (ObjectID above 0) and reference-level rows (ObjectID
        /// 0). Only the Data and Objects access types are included.
        /// </summary>
        public static SelectQueryBuilder BuildGetUserGroupsQueryTempate(DatabaseGateway database, bool objectsOnly, int referenceId = 0)
		{
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);

            DatabaseNaming naming = database.Naming;
			bool isNotPostgreSql = database.DatabaseServer != DatabaseServerType.PostgreSql;

            return SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
				.Distinct()
                    .AddField(Fields.xAccessRights.ReferenceID)
				.WithTermIf(referenceId == 0, naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), ">", () => 0)
					.WithTermIf(referenceId > 0, naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), "=", () => referenceId)
					.WithTermIf(objectsOnly, naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), ">", () => 0)
					.WithTermIf(!objectsOnly, naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), "=", () => 0)
                    .WithOneOfTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), _objectAccessTypes)
					.WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now())
                    .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now())
                .AddOrder(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), (ParameterInfo) null)
                .AddOrderIf(isNotPostgreSql, naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), SortOrder.Descending)
                .AddOrderIf(isNotPostgreSql, naming.GetFieldName("xar", Fields.xAccessRights.UserID), SortOrder.Descending)
                .AddOrderIf(isNotPostgreSql, naming.GetFieldName("xar", Fields.xAccessRights.AccessDirection), SortOrder.Descending);
		}

        /// <summary>
        /// Найти все содержимое, к которому допущен пользователь. 
        /// Можно ожидать, что результат не будет содержать дубликатов.
        /// </summary>
        /// <param name="database">Соединение с базой</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы</param>
        /// <param name="includeGroups">Учитывать ли группы?</param> 
        /// <param name="objectsOnly">Если true, то будут выбираться только записи, у которых идентификатор объекта больше 0.</param>
        /// <param name="referenceId">Идентификатор справочника (если не равен 0 - фильтруем по справочнику)</param>
        /// <returns>Запрос для запроса объектов, к которым у пользователя есть доступ.</returns>
        public static SelectQueryBuilder BuildGetUserAccessedReferencesQuery(DatabaseGateway database, int userOrGroupId, bool includeGroups, bool objectsOnly, int referenceId = 0)
        {
            // Without groups only rights granted directly to the user's own id are matched. With
            // groups, rights granted to any group the function returns for the user also match.
            if (!includeGroups) return BuildGetUserOnlyAccessedReferencesQuery(database, userOrGroupId, objectsOnly, referenceId);

            return BuildGetUserWithGroupsAccessedReferencesQuery(database, userOrGroupId, objectsOnly, referenceId);
        }

        /// <summary>
        /// Найти все содержимое, к которому допущен непосредственно пользователь, без учёта его групп.
        /// Можно ожидать, что результат не будет содержать дубликатов.
        /// </summary>
        /// <param name="database">Соединение с базой</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы</param>
        /// <param name="objectsOnly">Если true, то будут выбираться только записи, у которых идентификатор объекта больше 0.</param>
        /// <param name="referenceId">Идентификатор справочника (если не равен 0 - фильтруем по справочнику)</param>
        /// <returns>Сформированный запрос, результирующее множество которого является информацией о том,
        /// к каким справочникам есть доступ у пользователя.</returns>
        public static SelectQueryBuilder BuildGetUserOnlyAccessedReferencesQuery(DatabaseGateway database, int userOrGroupId, bool objectsOnly, int referenceId = 0)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId, nameof(userOrGroupId));

            DatabaseNaming naming = database.Naming;

            // Filtering on the Users id combined with the inner join keeps only rights whose user
            // id equals userOrGroupId and exists in Users.
            SelectQueryBuilder fromUserQuery = BuildGetUserGroupsQueryTempate(database, objectsOnly, referenceId)
                .WithTerm(naming.GetFieldName("us", SystemFields.ID), "=", userOrGroupId);

            fromUserQuery.AddJoin(naming.GetTableName("Users"), "us", JoinType.Inner, false).On.AddTerm(naming.GetFieldName("us", SystemFields.ID), "=", naming.GetFieldName("xar", Fields.xAccessRights.UserID));

            return fromUserQuery;
        }

        /// <summary>
        /// Построить запрос для получения записей о доступе по справочникам, 
        /// выданном пользователю или одной из его групп.
        /// </summary>
        /// <param name="database">Соединение с базой</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы</param>
        /// <param name="objectsOnly">Если true, то будут выбираться только записи, у которых идентификатор объекта больше 0.</param>
        /// <param name="referenceId">Идентификатор справочника (если не равен 0 - фильтруем по справочнику)</param>
        /// <return>Заготовка для запроса</return>
        public static SelectQueryBuilder BuildGetUserWithGroupsAccessedReferencesQuery(DatabaseGateway database, int userOrGroupId, bool objectsOnly, int referenceId = 0)
        {
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId, nameof(userOrGroupId));

            return WithUserJoins(
                    BuildGetUserGroupsQueryTempate(database, objectsOnly, referenceId),
					userOrGroupId,
                    JoinType.Inner,
                    "xar");
        }

        /// <summary>
        /// Запрос для получения прав доступа пользователя к справочникам.
        /// </summary>
        /// <param name="database">Соединение с базой</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или его основной группы</param>
        /// <param name="includeGroups">Учитывать ли группы?</param>
        /// <param name="objectsOnly">Если true, то будут выбираться только записи, у которых идентификатор объекта больше 0.</param>
        /// <param name="referenceId">Идентификатор справочника (если не равен 0 - фильтруем по справочнику)</param>
        /// <returns>Сформированный запрос, результирующее множество которого является информацией о том, 
        /// к каким справочникам какой вид доступа есть у пользователя.</returns>
        public static SelectQueryBuilder BuildGetUserReferencesAccessRightsQuery(DatabaseGateway database, int userOrGroupId, bool includeGroups, bool objectsOnly, int referenceId = 0)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId, nameof(userOrGroupId));

            DatabaseNaming naming = database.Naming;

            // The added fields widen the DISTINCT row, so one reference can come back once per
            // user, access type, direction, object and stage combination.
            return BuildGetUserAccessedReferencesQuery(database, userOrGroupId, includeGroups, objectsOnly, referenceId)
                .AddField(naming.GetFieldName("xar", Fields.xAccessRights.UserID))
                .AddField(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID))
                .AddField(naming.GetFieldName("xar", Fields.xAccessRights.AccessDirection))
                .AddField(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID))
                .AddField(naming.GetFieldName("xar", Fields.xAccessRights.StageID));
        }

		/// <summary>
		/// The result is one row per distinct reference id among the given object ids in the
		/// parameter group's table.
		/// </summary>
		public static SelectQueryBuilder BuildGetAccessObjectsQuery(DatabaseGateway database, ParameterGroup parameterGroup, IEnumerable<int> objectIds)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup, null);
            ArgumentsValidator.ThrowIfCollectionIsNull(objectIds, nameof(objectIds));

            return SelectQueryBuilder.Create(parameterGroup, database)
				.Distinct()
                    .AddField(SystemFields.ReferenceId)
                .WithOneOfTerm(SystemFields.ID, objectIds);
        }

        #region private methods

        /// <summary>
        /// Oracle uses the group function as a table function with an alias. The other servers call
        /// it as a scalar-style function on the given field.
        /// </summary>
        internal static string BuildGetUserGroupsField(DatabaseGateway database, string fromFieldName, string alias)
        {
            return database.DatabaseServer == DatabaseServerType.Oracle 
                ? database.Naming.GetTableFunction(false, Functions.f_GetUserGroups, alias, fromFieldName) 
                : database.Naming.GetFunction(Functions.f_GetUserGroups, fromFieldName);
        }

        /// <summary>
        /// This must stay in step with the column naming at the accessGroupsQuery field in
        /// BuildGetUserAccessGroupsQuery. Any server that is not listed throws.
        /// </summary>
        private static string GetUserGroupsJoinKeyField(DatabaseServerType platform)
        {
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                case DatabaseServerType.PostgreSql:
                    return "value";
                case DatabaseServerType.Oracle:
                    return "COLUMN_VALUE";
                default:
                    throw new PlatformNotSupportedException(platform.EnumToString());
            }
        }

        private static SelectQueryBuilder BuildDefaultGetUserGroupsQuery(DatabaseGateway database, int userOrGroupId, string alias = "value")
        {
            return SelectQueryBuilder.Create(database.Naming.GetFunction(Functions.f_GetUserGroups, userOrGroupId), database)
                .AddField("", GetUserGroupsJoinKeyField(database.DatabaseServer), alias);
        }

        private static SelectQueryBuilder BuildOracleGetUserGroupsQuery(DatabaseGateway database, int userOrGroupId, string alias = "value")
        {
            return SelectQueryBuilder.Create(database.Naming.GetTableFunction(false, Functions.f_GetUserGroups, (string) null, new object[]{userOrGroupId}), database)
                .AddField("", GetUserGroupsJoinKeyField(database.DatabaseServer), alias);
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// These are the access types the user-groups template limits its rows to.
        /// </summary>
        private static readonly int[] _objectAccessTypes = {(int) Common.AccessTypeID.Reference, (int) Common.AccessTypeID.Object};

        #endregion
    }
}
