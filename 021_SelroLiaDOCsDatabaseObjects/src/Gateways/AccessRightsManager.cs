using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

using AccessRightsSimple = SelroLia.DOCs.DatabaseObjects.Gateways.AccessRightsReader.SimpleAccessRights;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public static partial class AccessRightsManager
    {
		/// <summary>
		/// Access types accepted by the AddGroups option. Rights of either type count as access to
		/// the catalogue, so both values go into a single one-of term.
		/// </summary>
		private static readonly int[] _referenceAndObjectsTypes = new[]
		{
			(int)AccessTypeID.Reference,
			(int)AccessTypeID.Object
		};

		/// <summary>
		/// Включить в операцию проверку учетных данных при формировании прав доступа.
		/// </summary>
		public static bool CredentialAccessesEnabled { get; set; } = true;

        #region FindReferences

        /// <summary>
        /// Формирует список справочников, для которых указаны явные права доступа для указанного пользователя или группы. 
        /// </summary>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы.</param>
        /// <param name="findOptions">Параметры поиска.</param>
        /// <returns>Hashset с идентификаторами найденных справочников.</returns>
        /// <remarks>Не учитывает права доступа группы ВСЕ.</remarks>
        public static HashSet<int> FindReferences(DatabaseGateway database, int userOrGroupId, ReferencesAccessFindOptions findOptions)
        {
            // Duplicates are collapsed into the HashSet. The AddGroups and OwnerForAll variants
            // have no DISTINCT, so the same catalogue id can come from both the rights rows and
            // the owner union.
            return QueryExecuteExtensions.ExecuteHashSet<int>(BuildFindReferencesQuery(database, userOrGroupId, findOptions));
        }

        private static SelectQueryBuilder BuildFindReferencesQuery(DatabaseGateway database, int userOrGroupId, ReferencesAccessFindOptions findOptions)
        {
            // Arguments are checked before any naming or query work, so a null database or a zero
            // id fails before the builder is touched.
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

            // The template holds only the rights-table filters. User or group matching is added
            // afterwards by WithUserJoins. Keep this order, because the join is appended to the
            // query that the template returns.
            var query = BuildFindReferencesQueryTempate(database, findOptions);
            return AccessRightsCommonQueries.WithUserJoins(query, userOrGroupId);
        }

        private static SelectQueryBuilder BuildFindReferencesQueryTempate(DatabaseGateway database, ReferencesAccessFindOptions findOptions)
        {
            DatabaseNaming naming = database.Naming;

            // The validity window is inclusive at both ends and is compared against the database's
            // own current time, not the server clock. A right that starts or ends at that exact
            // moment is still included.
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
                .AddField(Fields.xAccessRights.ReferenceID)
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), ">", 0)
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.StartDate), "<=", database.SystemFunctions.Now())
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.EndDate), ">=", database.SystemFunctions.Now());

            // Every option adds filters on the same rights row. An unknown option value adds
            // nothing, and the query then behaves like OwnerForAll without the union.
            switch (findOptions)
            {
                case ReferencesAccessFindOptions.AddGroups:
                    // No ObjectID restriction is applied here. Rights set on the catalogue and
                    // rights set on single records both count as access to the catalogue.
                    query.Where.AddOneOfTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), _referenceAndObjectsTypes);
                    break;
                case ReferencesAccessFindOptions.ExclusiveReferenceRightsOnly:
                    // The exclusive options keep only rows with ObjectID 0, so rights attached to
                    // one particular record are left out.
                    query.Where.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), "=", 0);
                    query.Where.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "=", (int)AccessTypeID.Reference);
                    break;
                case ReferencesAccessFindOptions.ExclusiveObjectRightsOnly:
                    query.Where.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), "=", 0);
                    query.Where.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "=", (int)AccessTypeID.Object);
                    break;
                case ReferencesAccessFindOptions.NotExclusiveObjectRightsOnly:
                    // This is the reverse of ExclusiveObjectRightsOnly: only rows tied to a
                    // specific record (ObjectID above 0) are kept.
                    query.Where.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), ">", 0);
                    query.Where.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "=", (int)AccessTypeID.Object);
                    break;
                // OwnerForAll puts no type or object filter on the rights rows. Any valid right of
                // the user or group counts, and the owner union below is added as well.
                case ReferencesAccessFindOptions.OwnerForAll:
                    break;
            }

            // For these two options, every catalogue whose SupportsOwner equals 1 is added through
            // the union. That part is not filtered by the user or group, so such catalogues are
            // returned for every caller.
            if (findOptions == ReferencesAccessFindOptions.AddGroups || findOptions == ReferencesAccessFindOptions.OwnerForAll)
            {
                // The catalogue primary key is aliased to the ReferenceID field name, so that the
                // union branch lines up with the single column of the main select.
                SelectQueryBuilder queryTemp = SelectQueryBuilder.Create(SystemTables.ParameterGroups, database)
                    .AddField(
                        database.Naming.GetFieldName("", Fields.ParameterGroups.PK.EnumToString(), Fields.xAccessRights.ReferenceID.EnumToString()))
                    .WithTerm(
                        database.Naming.GetFieldName(Fields.ParameterGroups.SupportsOwner), "=", database.Escape(1));

                query.AddUnion(true).AddSelectQuery(queryTemp, true);
            }
            else
            {
                // DISTINCT is needed only when there is no union. The union variants rely on the
                // HashSet in the caller to remove duplicates.
                query.Distinct = true;
            }

            return query;
        }
        #endregion FindReferences

        #region LoadReferenceStructureAccesses

        /// <summary>
        /// Формирует список прав доступа указанного пользователя или группы для справочников из указанного списка.
        /// </summary>
        /// <param name="sessionData">Сессия пользователя.</param>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы, для которого нужно определить права доступа.</param>
        /// <param name="referenceIds">Список идентификаторов справочников, для которых нужно определить права доступа.</param>
        /// <param name="loadOptions">Параметры поиска.</param>
        /// <returns>Список прав доступа или недопустимый результат, если произошла ошибка.</returns>
        /// <remarks>Права доступа в результат добавляются в соответствии параметрам <see cref="AccessRights.Inherit"/> структуры справочника.
        /// Если права не задаются явно для справочника, проверяется наследование самого верхнего родительского объекта.
        /// Если наследование отключается на корне иерархии, то используются системные права доступа.
        /// Если наследование не включается ни для одного объекта, то считается, что доступ к справочнику отсутствует.</remarks>
        public static List<Data.AccessRights> LoadReferenceStructureAccesses(
            ClientSessionData sessionData,
            DatabaseGateway database,
            int userOrGroupId,
            List<int> referenceIds,
            AccessRightsLoadOptions loadOptions)
        {
            // The session is checked before the query runs, so a missing session never reaches the
            // database.
            ArgumentsValidator.ThrowIfSessionDataIsNull(sessionData);

            List<AccessRightsReader.SimpleAccessRights> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsReader.SimpleAccessRights>(BuildLoadReferenceStructureAccessesQuery(database, userOrGroupId, referenceIds, loadOptions));
            return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, loadOptions);
        }
        private static SelectQueryBuilder BuildLoadReferenceStructureAccessesQuery(DatabaseGateway database, int userOrGroupId, List<int> referenceIds, AccessRightsLoadOptions loadOptions)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);
            // An empty id list is rejected rather than returning an empty result. Callers must
            // skip the call when they have no catalogues.
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(referenceIds);

            var query = AccessRightsCommonQueries.BuildLoadAccessesQueryTempate(database, referenceIds, AccessTypeID.Reference, false);
            // With LoadExplicitAccessesOnly, the inner join drops rights rows that do not match
            // the user or group. Otherwise the left join keeps them, and ReadAccessRights receives
            // rows that belong to other subjects too.
            return AccessRightsCommonQueries.WithUserJoins(query, userOrGroupId, loadOptions.HasFlag(AccessRightsLoadOptions.LoadExplicitAccessesOnly) ? JoinType.Inner : JoinType.LeftOuter);
        }
        #endregion LoadReferenceStructureAccesses

        #region LoadReferenceObjectsAccesses

        /// <summary>
        /// Формирует список прав доступа указанного пользователя или группы для указанных справочников.
        /// </summary>
        /// <param name="sessionData">Сессия пользователя.</param>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы, для которого нужно определить права доступа.</param>
        /// <param name="referenceIds">Список идентификаторов справочников, для которых нужно определить права доступа.</param>
        /// <param name="loadOptions">Параметры поиска.</param>
        /// <returns>Список прав доступа или недопустимый результат, если произошла ошибка.</returns>
        /// <remarks>Права доступа в результат добавляются в соответствии параметрам <see cref="AccessRights.Inherit"/> структуры справочника.
        /// Если права не задаются явно для справочника, проверяется наследование самого верхнего родительского объекта.
        /// Если наследование отключается на корне иерархии, то используются системные права доступа.
        /// Если наследование не включается ни для одного объекта, то считается, что доступ к справочнику отсутствует.</remarks>
        public static List<Data.AccessRights> LoadReferenceObjectsAccesses(ClientSessionData sessionData, DatabaseGateway database, int userOrGroupId, List<int> referenceIds, AccessRightsLoadOptions loadOptions)
        {
            ArgumentsValidator.ThrowIfSessionDataIsNull(sessionData);

            List<AccessRightsReader.SimpleAccessRights> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsReader.SimpleAccessRights>(BuildLoadReferenceObjectsAccessesQuery(database, userOrGroupId, referenceIds, loadOptions));
            return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, loadOptions);
        }

        private static SelectQueryBuilder BuildLoadReferenceObjectsAccessesQuery(DatabaseGateway database, int userOrGroupId, List<int> referenceIds, AccessRightsLoadOptions loadOptions)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);
            // As with catalogue rights, an empty list throws, so the caller must guard against
            // having no ids.
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(referenceIds);

            var query = AccessRightsCommonQueries.BuildLoadAccessesQueryTempate(database, referenceIds, AccessTypeID.Object, true);
            return AccessRightsCommonQueries.WithUserJoins(query, userOrGroupId, loadOptions.HasFlag(AccessRightsLoadOptions.LoadExplicitAccessesOnly) ? JoinType.Inner : JoinType.LeftOuter);
        }
        #endregion LoadReferenceObjectsAccesses

		#region FindExplicitlyAccessedObjects

        /// <summary>
        /// Формирует список идентификаторов объектов в указанном справочнике, для которых указаны явные права доступа указанного пользователя или группы
        /// </summary>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы.</param>
        /// <param name="parameterGroup">Описание справочника.</param>
        /// <returns>Hashset с идентификаторами найденных объектов.</returns>
        public static HashSet<int> FindExplicitlyAccessedObjects(DatabaseGateway database, int userOrGroupId, ParameterGroup parameterGroup)
        {
            return QueryExecuteExtensions.ExecuteHashSet<int>(BuildFindExplicitlyAccessedObjectsQuery(database, userOrGroupId, parameterGroup));
        }

        private static SelectQueryBuilder BuildFindExplicitlyAccessedObjectsQuery(DatabaseGateway database, int userOrGroupId, ParameterGroup parameterGroup)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

            SelectQueryBuilder query = BuildFindExplicitlyAccessedObjectsQueryTempate(database, parameterGroup);
            return AccessRightsCommonQueries.WithUserJoins(query, userOrGroupId);
        }

        private static SelectQueryBuilder BuildFindExplicitlyAccessedObjectsQueryTempate(DatabaseGateway database, ParameterGroup parameterGroup)
        {
            DatabaseNaming naming = database.Naming;
            // DISTINCT is used because one object can have several valid rights rows for the same
            // user, for example through different groups.
            SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
                .Distinct()
                .AddField(Fields.xAccessRights.ObjectID)
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.ReferenceID), "=", parameterGroup.Key.Id)
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.ObjectID), ">", 0)
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "=", (int)AccessTypeID.Object)
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.StartDate), "<=", database.SystemFunctions.Now())
                .WithTerm(naming.GetFieldName("xar", Fields.xAccessRights.EndDate), ">=", database.SystemFunctions.Now());

            // The Active and State filters apply only to catalogues that declare these system
            // fields. Without either of them, no join is added and rights pointing to records that
            // no longer exist are still returned.
            bool isActiveObjects = parameterGroup.SystemParameters.Any(x => x == SystemFields.Active);
            bool isStateMachineObject = parameterGroup.SystemParameters.Any(x => x == SystemFields.State);

            if (isActiveObjects || isStateMachineObject)
            {
                // This is an inner join on the record id, so a rights row survives only when its
                // record exists in the catalogue table.
                TermBlock joinTermBlock = queryBuilder
                    .AddJoin(parameterGroup.TableName, "ref", JoinType.Inner, false)
                    .On;

                joinTermBlock.AddTerm(naming.GetFieldName("ref", SystemFields.Id),
                             "=",
                             naming.GetFieldName("xar", Fields.xAccessRights.ObjectID));

                if (isActiveObjects)
                {
                    // Only records with Active equal to 0 are kept. The term goes into WHERE, so
                    // it filters the joined rows.
                    queryBuilder.WithTerm(naming.GetFieldName("ref", SystemFields.Active), "=", queryBuilder.Escape(0));
                }

                if (isStateMachineObject)
                {
                    // The State condition is an OR block inside the join ON clause: the record
                    // passes when State is null or not earlier than the database's current time.
                    // Because the join is an inner join, a record that fails here is dropped
                    // entirely.
                    TermBlock stateTermBlock = joinTermBlock
                        .AddBlock(LogicalOperatorType.Or, "", "");

                    stateTermBlock.Add(new Term(naming.GetFieldName("ref", SystemFields.State), "IS", database.ValuesManager.NullValueString));
                    stateTermBlock.Add(new Term(naming.GetFieldName("ref", SystemFields.State), ">=", database.SystemFunctions.Now()));
                }
            }

            return queryBuilder;
        }
        #endregion FindExplicitlyAccessedObjects

        #region FindObjectsWithOwnerAccess

        /// <summary>
        /// Формирует список идентификаторов объектов, для которых указанный пользователь или группа является Владельцем.
        /// </summary>
        /// <param name="database">База данных.</param>
        /// <param name="parameterGroup">Описание справочника.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы.</param>
        /// <returns>Hashset с идентификаторами найденных объектов.</returns>
        public static HashSet<int> FindObjectsWithOwnerAccess(DatabaseGateway database, ParameterGroup parameterGroup, int userOrGroupId)
        {
            return QueryExecuteExtensions.ExecuteHashSet<int>(BuildFindObjectsWithOwnerAccess(database, parameterGroup, userOrGroupId));
        }

        private static SelectQueryBuilder BuildFindObjectsWithOwnerAccess(DatabaseGateway database, ParameterGroup parameterGroup, int userOrGroupId)
        {
            DatabaseNaming naming = database.Naming;
            // The query selects record ids directly from the catalogue table. It does not read the
            // rights table, so ownership comes only from the Owner field of each record.
            SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(parameterGroup, "main", database)
                .Distinct()
                .AddField(naming.GetFieldName("main", SystemFields.Id));

            // The inner join on the Owner field keeps only records whose owner matches the user or
            // group. Records with no owner are excluded.
            queryBuilder = AccessRightsCommonQueries.WithUserJoins(queryBuilder, userOrGroupId, JoinType.Inner, "main", false, "value", null, SystemFields.Owner.EnumToString());

            if (parameterGroup.SystemParameters.Any(x => x == SystemFields.Active))
            {
                // This is the same Active filter as in FindExplicitlyAccessedObjects. Here it runs
                // against the main table because no extra join is needed.
                queryBuilder.WithTerm(naming.GetFieldName("main", SystemFields.Active), "=", queryBuilder.Escape(0));
            }

            if (parameterGroup.SystemParameters.Any(x => x == SystemFields.State))
            {
                // The State rule (null, or not earlier than the database's current time) sits in
                // WHERE here, not in a join condition. Both forms reject the same records, because
                // the ownership join is an inner join.
                TermBlock stateTermBlock = queryBuilder
                    .Where
                    .AddBlock(LogicalOperatorType.Or, "", "");

                stateTermBlock.Add(new Term(naming.GetFieldName("main", SystemFields.State), "IS", database.ValuesManager.NullValueString));
                stateTermBlock.Add(new Term(naming.GetFieldName("main", SystemFields.State), ">=", database.SystemFunctions.Now()));
            }

            return queryBuilder;
        }

        #endregion FindObjectsWithOwnerAccess

        #region LoadReferenceObjectsAccesses

        /// <summary>
        /// Формирует список прав доступа указанного пользователя или группы для указанных объектов croсс-таблицы.
        /// </summary>
        /// <param name="sessionData">Сессия пользователя.</param>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы, для которого нужно определить права доступа.</param>
        /// <param name="referenceId">Идентификатор справочника кросс-таблицы.</param>
        /// <param name="objectIds">Список идентификаторов объектов кросс-таблицы, для которых нужно определить права доступа.</param>
        /// <param name="loadOptions">Параметры поиска.</param>
        /// <returns>Список прав доступа или недопустимый результат, если произошла ошибка.</returns>
        /// <remarks>
        /// В результат включаются права доступа для самих объектов кросс-таблицы и для объектов ведущего и ведомого справочника.<br />
        /// В результат для объектов кросс-таблицы добавляются права доступа справочника кросс-таблицы.<br />
        /// В результат для объектов ведущего и ведомого справочника добавляются права доступа к этим справочникам.
        /// </remarks>
        public static List<Data.AccessRights> LoadReferenceObjectsAccesses(
            ClientSessionData sessionData,
            DatabaseGateway database,
            int userOrGroupId,
            int referenceId,
            List<int> objectIds,
            AccessRightsLoadOptions loadOptions)
        {
            ArgumentsValidator.ThrowIfSessionDataIsNull(sessionData);

            List<AccessRightsReader.SimpleAccessRights> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsReader.SimpleAccessRights>(BuildLoadReferenceObjectsAccessesQuery(database, userOrGroupId, referenceId, objectIds, loadOptions));
            return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, loadOptions);
        }

        private static SelectQueryBuilder BuildLoadReferenceObjectsAccessesQuery(
            DatabaseGateway database,
            int userOrGroupId,
            int referenceId,
            List<int> objectIds,
            AccessRightsLoadOptions loadOptions)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);
            // The catalogue id must be non-zero. It is wrapped into a one-element list because the
            // shared template takes a list of catalogues.
            ArgumentsValidator.ThrowIfGroupIdIsZero(referenceId);
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds);

            // Rights are loaded for the listed records of this single catalogue only. The join
            // type below follows the same explicit-only rule as the catalogue loaders.
            var query = AccessRightsCommonQueries.BuildLoadObjectAccessesQueryTempate(database, new List<int> { referenceId }, objectIds, AccessTypeID.Object);

            return AccessRightsCommonQueries.WithUserJoins(query, userOrGroupId, loadOptions.HasFlag(AccessRightsLoadOptions.LoadExplicitAccessesOnly) ? JoinType.Inner : JoinType.LeftOuter);
        }
        #endregion LoadReferenceObjectsAccesses
		
		#region LoadReferenceObjectsOwnerAccesses
        /// <summary>
        /// Формирует список прав доступа Владельца к объектам основного СТС.
        /// </summary>
        /// <param name="sessionData">Сессия пользователя.</param>
        /// <param name="database">База данных.</param>
        /// <param name="references">Список идентификаторов справочников, для которых нужно определить права доступа владельцев.</param>
        /// <returns>Список прав доступа или недопустимый результат, если произошла ошибка.</returns>
        /// <remarks>Права доступа владельца возвращаются для основного справочника и Owner-полей всех вторичных СТС, иначе возвращается пустой массив.</remarks>
        public static List<Data.AccessRights> LoadReferenceObjectsOwnerAccesses(ClientSessionData sessionData, DatabaseGateway database, IReadOnlyCollection<int> references)
		{
			ArgumentsValidator.ThrowIfSessionDataIsNull(sessionData);

			List<AccessRightsReader.SimpleAccessRights> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsReader.SimpleAccessRights>(BuildLoadReferenceObjectsOwnerAccessesQuery(database, references));

			// Default options are always used here; owner rights cannot be narrowed by the caller.
			return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, AccessRightsLoadOptions.Default);
		}

		private static SelectQueryBuilder BuildLoadReferenceObjectsOwnerAccessesQuery(DatabaseGateway database, IReadOnlyCollection<int> references)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            // The object list is fixed to ObjectID 0, so only owner-access rows that are not bound
            // to a single record are read. No user or group filter is applied, so the owner rights
            // of every subject are returned for the given catalogues.
            return AccessRightsCommonQueries.BuildLoadObjectAccessesQueryTempate(
				database,
				references,
				new List<int> { 0 },
				AccessTypeID.Owner);
		}
		#endregion LoadReferenceObjectsOwnerAccesses

        #region GetUserReferenceIds

        /// <summary>
        /// Осуществляет поиск идентификаторов справочников, доступных для владельца указанного пользователя.
        /// Также возвращает доступные справочники для групп пользователя, если параметр <paramref name="includeGroups"/> равен <c>true</c>.
        /// </summary>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы.</param>
        /// <param name="includeGroups">Флаг, указывающий - учитывать ли права доступа для всех групп указанного пользователя.</param>
        public static List<int> GetUserReferenceIds(DatabaseGateway database, int userOrGroupId, bool includeGroups)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

            // The last argument is false, which selects catalogue access.
            // GetUserObjectsReferenceIds passes true to select access to the catalogue contents.
            var query = AccessRightsCommonQueries.BuildGetUserAccessedReferencesQuery(database, userOrGroupId, includeGroups, false);
            return QueryExecuteExtensions.ExecuteList<int>(query);
        }

        public static List<Data.AccessRights> GetUserReferencesAccessRights(ClientSessionData sessionData, DatabaseGateway database, int userOrGroupId, bool includeGroups)
        {
            // The same query family as GetUserReferenceIds, but full rights rows are returned.
            // They are converted with the default load options.
            List<AccessRightsSimple> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsSimple>(AccessRightsCommonQueries.BuildGetUserReferencesAccessRightsQuery(database, userOrGroupId, includeGroups, false));

            return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, AccessRightsLoadOptions.Default);
        }

        public static List<Data.AccessRights> GetUserReferenceAccessRights(ClientSessionData sessionData, DatabaseGateway database, int userOrGroupId, bool includeGroups, int referenceId)
        {
            // The extra referenceId narrows the same query to one catalogue. An empty list means
            // no matching rights for it.
            List<AccessRightsSimple> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsSimple>(
                AccessRightsCommonQueries.BuildGetUserReferencesAccessRightsQuery(database, userOrGroupId, includeGroups, false, referenceId));

            return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, AccessRightsLoadOptions.Default);
        }
        #endregion GetUserReferenceIds

        #region GetUserObjectIds

        /// <summary>
        /// Осуществляет поиск идентификаторов справочников, содержимое объектов которых доступно для владельца указанного пользователя.
        /// Также возвращает доступные справочники для групп пользователя, если параметр <paramref name="includeGroups"/> равен <c>true</c>.
        /// </summary>
        /// <param name="database">База данных.</param>
        /// <param name="userOrGroupId">Идентификатор пользователя или группы.</param>
        /// <param name="includeGroups">Флаг, указывающий - учитывать ли права доступа для всех групп указанного пользователя.</param>
        public static List<int> GetUserObjectsReferenceIds(DatabaseGateway database, int userOrGroupId, bool includeGroups)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

            // Passing true switches the query to access on the catalogue contents rather than on
            // the catalogue itself.
            return QueryExecuteExtensions.ExecuteList<int>(AccessRightsCommonQueries.BuildGetUserAccessedReferencesQuery(database, userOrGroupId, includeGroups, true));
        }
		
		public static List<Data.AccessRights> GetUserObjectsAccessRights(ClientSessionData sessionData, DatabaseGateway database, int userOrGroupId, bool includeGroups)
		{
			// This is the contents counterpart of GetUserReferencesAccessRights. It differs from
			// it only in the true flag.
			List<AccessRightsSimple> accessRights = QueryExecuteExtensions.ExecuteTypedList<AccessRightsSimple>(AccessRightsCommonQueries.BuildGetUserReferencesAccessRightsQuery(database, userOrGroupId, includeGroups, true));

			return AccessRightsReader.ReadAccessRights(sessionData, database, accessRights, AccessRightsLoadOptions.Default);
		}
		#endregion GetUserObjectIds
    }
}
