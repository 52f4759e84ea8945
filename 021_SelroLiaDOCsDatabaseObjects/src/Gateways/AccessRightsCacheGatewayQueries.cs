/*
 * Rebuilds the ACCESS_RIGHTS_CACHE table from stored access rights, either as a whole or narrowed
 * to one parameter group, a set of objects and a set of users. A refresh first checks that two
 * cache columns exist. It then may take a precheck path that compares the current and the
 * recomputed rows in three temp tables and writes only the differences. Otherwise it queues a
 * batch: remove or set aside the rows in scope, insert rows computed by one CTE query, and on a
 * full refresh merge or reload a temp table into the cache. The CTE query unions basic, author,
 * delegated and linked access selects, each filtered against a reference-group CTE and an
 * active-users CTE. Column name arrays are built once and shared in static fields, and the
 * precheck mode is read from configuration by SetConfiguration.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// All state is static: two lazily built column-name arrays and the precheck mode. Until
    /// SetConfiguration runs, the precheck property holds its default value None, so every refresh
    /// takes the batch path.
    /// </summary>
    public static class AccessRightsCacheGatewayQueries
    {
        #region Private Constants

        /// <summary>
        /// Константа для определения периода "свежести" активной учетной записи в месяцах,
        /// Если учетная запись пользователя была использована недавно, то для нее возможно использование права доступа "при условии исп. уч. записи",
        /// поэтому пользователи с такой учётной записью добавляются в список активных пользователей
        /// </summary>
        private const int _activityDelta = 24;

        /// <summary>
        /// Значение OBJECT_ID для обозначения "любого объекта"
        /// </summary>
        private const int _allObjects = -1;

        /// <summary>
        /// Значение USER_ID для обозначения "любого пользователя".
        /// </summary>
        /// <remarks>
        /// USER_ID может иметь значение 0 для обозначения "любого пользователя" в ACCESS_RIGHTS_CACHE.
        /// USER_ID не может иметь значение 'U0000000' в делегированных правах ACCESS_RIGHTS кэша.
        /// </remarks>
        private const int _allUsers = -1;

        /// <summary>
        /// Prepended to the string form of each cache field enum to name the matching temp-table
        /// column. For example, arc_UserID becomes "tt_" plus that name, which the database naming
        /// then formats.
        /// </summary>
        private const string _tempTablePrefix = "tt_";

        /// <summary>
        /// Column alias of the active-users CTE. BuildActiveUsersCteInnerQuery selects the user Id
        /// under this alias and AddActiveUsersExistsTerm matches xAccessRights.UserID against it,
        /// so both must use this one constant.
        /// </summary>
        private const string _userIdAlias = "UserId";

        #endregion

        #region Members

        /// <summary>
        /// Cache column names in the order of _accessRightsCacheFields, built on first use by
        /// GetAccessRightsCacheFieldNames. The array is built with the naming of whichever database
        /// asks first and is then returned to every later caller.
        /// </summary>
        private static string[] _accessRightsCacheFieldNames;
        /// <summary>
        /// Temp-table column names ("tt_" prefixed), in the same order as
        /// _accessRightsCacheFieldNames so that position i in both arrays names the same field.
        /// </summary>
        private static string[] _accessRightsCacheTempTableFieldNames;

        #endregion

        #region Public Methods

        /// <summary>
        /// Попытка обновить записи в ACCESS_RIGHTS_CACHE для всех объектов и пользователей
        /// </summary>
        public static bool TryExecuteFullRefresh(DatabaseGateway database, ParameterGroup parameterGroup = null)
        {
            // Becomes true only when a credentials-related group triggered the call. Further down
            // it selects the truncate-based flush when the server is PostgreSQL.
            var accessForCredentialsIsChanged = false;
            // With no parameter group the call is an unconditional full rebuild.
            if (parameterGroup != null)
            {
                var groupGuid = parameterGroup.Key.Guid;
                // Only the Credentials and CredentialTargets system groups lead to a rebuild. Any
                // other group returns false and leaves the cache as it is.
                if (groupGuid == SystemParameterGroups.Credentials ||
                    groupGuid == SystemParameterGroups.CredentialTargets)
                {
                    // Runs before the rebuild batch is built, so the cache is recomputed from
                    // access data as it stands after this call.
                    AccessGateway.DisableBrokenCredentials(database);
                }
                else
                {
                    return false;
                }
                accessForCredentialsIsChanged = true;
            }

            // -1 in both sets stands for "any object" and "any user". Together with reference 0,
            // the refresh sees no reference, no objects and no users, and takes the temp-table
            // full-refresh path unless the precheck path handles it first.
            var objectIds = new HashSet<int> { _allObjects };
            var userIds = new[] { _allUsers };

            // A full refresh always rebuilds for the ObjectRead command.
            return TryExecuteRefreshObject(database, AccessCommandId.ObjectRead, 0,
                objectIds, userIds, accessForCredentialsIsChanged);
        }

        /// <summary>
        /// Попытка обновить записи в ACCESS_RIGHTS_CACHE
        /// </summary>
        public static bool TryExecuteRefreshObject(DatabaseGateway database, AccessCommandId commandId, int referenceId,
            HashSet<int> objectIds, IEnumerable<int> userIds)
        {
            // The public overload always passes false for isCredentials. From this entry point the
            // truncate flush is reached only when UseAccessRightsCacheFullRefresh is set.
            return TryExecuteRefreshObject(database, commandId, referenceId, objectIds, userIds, false);
        }

        /// <summary>
        /// Deletes cached rows for one command at stage 0, optionally narrowed by reference, users
        /// and objects, and runs the deletes in one retried batch. With specific objects, rows
        /// whose author is nonzero are kept. Without them, a second query also removes every author
        /// row (AuthorID &gt; 0) for the command and reference, whatever the user filter.
        /// </summary>
        public static void ExecuteDeleteObject(DatabaseGateway database, AccessCommandId commandId, int referenceId,
            HashSet<int> objectIds, IEnumerable<int> userIds)
        {
            var batch = new Batch(database);

            // A reference counts only when its id is positive. A set counts as specific only when
            // it is non-empty and holds neither -1 nor 0, so {5, 0} is treated as "all objects"
            // and gets no object filter.
            var hasReferenceId = referenceId > 0;
            var hasObjectIds = !objectIds.IsNullOrEmpty() && !objectIds.Contains(_allObjects) && !objectIds.Contains(0);
            var hasUserIds = !userIds.IsNullOrEmpty() && !userIds.Contains(_allUsers) && !userIds.Contains(0);

            var query = DeleteQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                .WithTerm(Fields.AccessRightsCache.arc_CommandID, OperationType.Equal, (int)commandId)
                .WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
                .WithTermIf(hasReferenceId, Fields.AccessRightsCache.arc_FromReferenceID, OperationType.Equal, referenceId)
                .WithOneOfTermIf(hasUserIds, Fields.AccessRightsCache.arc_UserID, userIds);

            // The object filter and AuthorID = 0 are added together, so author rows of those
            // objects stay in the cache.
            if (hasObjectIds)
            {
                query.WithOneOfTerm(Fields.AccessRightsCache.arc_FromObjectID, objectIds)
                    .WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0);
            }
            batch.AddQuery(query);
            // The second delete has no user term. With users {3} and no objects, the first query
            // removes user 3's rows and this one removes author rows for all users.
            if (!hasObjectIds)
            {
                query = DeleteQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                    .WithTerm(Fields.AccessRightsCache.arc_CommandID, OperationType.Equal, (int)commandId)
                    .WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
                    .WithTermIf(hasReferenceId, Fields.AccessRightsCache.arc_FromReferenceID, OperationType.Equal, referenceId)
                    .WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.GreaterThan, 0);
                batch.AddQuery(query);
            }

            // A unique suffix gives each call its own transaction name, so concurrent calls do not
            // share one.
            var transactionName = $"ExecuteDeleteObject_{UniqueNaming.GenerateGlobalTempTableName()}";
            // The batch runs inside a retry handler that tries
            // AccessRightsCacheRefreshOnLockAttempts times and is given the value 4000. The same
            // handler settings are used by every batch in this class.
            ServerRequest.Execute(() => batch.Execute(transactionName),
                RequestHandler.Retry(database, AccessRightsCacheGateway.AccessRightsCacheRefreshOnLockAttempts, 4000));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Способ предварительной проверки доступа перед пересборкой кэша доступа
        /// </summary>
        internal static AccessRightsCacheRefreshType AccessRightsCacheRefreshWithPrecheck { get; private set; }

        #endregion

        #region Private Methods
        /// <summary>
        /// Names a column of the full-join table by joining the side alias and the field, after
        /// stripping parentheses from the field. For table "OLD" and field "X" it returns
        /// query.Field("OLD_X"). Writers and readers of that table must both use this helper, or
        /// the names will not match.
        /// </summary>
        internal static string PrefixedField(Query query, string tableName, string fieldName) => query.Field($"{tableName}_{fieldName.RemoveParentheses()}");

        /// <summary>
        /// Main refresh path. It checks the schema, loads the reference group, may stop early for a
        /// disabled catalogue, tries the precheck path, and otherwise builds and runs one batch. It
        /// returns false only when the schema check fails; failures in the batch surface as
        /// exceptions from ServerRequest.Execute.
        /// </summary>
        private static bool TryExecuteRefreshObject(DatabaseGateway database, AccessCommandId commandId, int referenceId,
            HashSet<int> objectIds, IEnumerable<int> userIds, bool isCredentials)
        {
            // Returns false when either required cache column is absent, so callers learn that
            // nothing was refreshed.
            if (!CanExecuteRefreshObject(database))
            {
                return false;
            }

            // Same "specific" rules as in ExecuteDeleteObject: a set holding -1 or 0 counts as
            // unnarrowed.
            var hasReferenceId = referenceId > 0;
            var hasObjectIds = !objectIds.IsNullOrEmpty() && !objectIds.Contains(_allObjects) && !objectIds.Contains(0);
            var hasUserIds = !userIds.IsNullOrEmpty() && !userIds.Contains(_allUsers) && !userIds.Contains(0);

            // The group is loaded only when a reference id is given. If the lookup returns null
            // the call throws, so the code below can read parameterGroup whenever hasReferenceId
            // is true.
            var parameterGroup = !hasReferenceId ? null :
                new ParameterGroupsGateway(database, (ClientSessionData)null).GetParameterGroup(referenceId, true)
                ?? throw new InvalidOperationException("hasReference");

            // A group with access disabled, refreshed for particular objects and all users, needs
            // no rebuild, so the method reports success without touching the cache.
            if (hasReferenceId && parameterGroup.IsAccessDisabled() && !hasUserIds && hasObjectIds)
            {
                //нет права доступа на справочник
                return true;
            }

            // When the precheck mode covers this call shape, the diff-based path does the whole
            // refresh. A false result only means that mode is not enabled for it, and the full
            // batch is built instead.
            if (TryExecuteRefreshObjectWithPrecheck(database, commandId, parameterGroup, objectIds, userIds))
            {
                return true;
            }

            // The lock timeout is queued first so that it applies to the statements after it in
            // the batch.
            var batch = new Batch(database);
            var lockTimeoutQuery = ServerRequestHelper.CreateSetLockTimeoutQuery(database, AccessRightsCacheGateway.AccessRightsCacheRefreshLockTimeout);
            batch.TryAddQuery(lockTimeoutQuery);

            // A temp table is used only when reference, objects and users are all unnarrowed, that
            // is, for the full rebuild. Its name is generated uniquely for each call.
            var createTempTable = !hasReferenceId && !hasObjectIds && !hasUserIds;
            var cacheTempTableName = createTempTable
                ? database.GetTempTableName(UniqueNaming.GenerateGlobalTempTableName())
                : null;

            // Narrowed refresh: queues a delete of the cache rows in scope, then inserts the
            // recomputed rows straight into the cache. Full refresh: copies the rows outside the
            // scope into the temp table, then the insert adds the recomputed rows to that same
            // temp table.
            AddAccessRightsCachePreparingQuery(batch, commandId, parameterGroup, objectIds, userIds, cacheTempTableName);
            batch.AddQuery(BuildInsertGetAccessForCacheQuery(database, commandId, parameterGroup, objectIds, userIds, cacheTempTableName));
            if (createTempTable)
            {
                // && binds tighter than ||, so this reads UseAccessRightsCacheFullRefresh OR
                // (isCredentials AND PostgreSQL).
                if (AccessRightsCacheGateway.UseAccessRightsCacheFullRefresh || isCredentials && database.DatabaseServer == DatabaseServerType.PostgreSql)
                {
                    // Empties the cache and reloads it from the temp table, with indexes disabled
                    // during the load.
                    AddFlushAccessRightsCacheDataWithTruncateQueries(batch, cacheTempTableName);
                }
                else
                {
                    // Merges instead: removes cache rows absent from the temp table and inserts
                    // only the temp rows the cache lacks.
                    AddFlushAccessRightsCacheDataQueries(batch, cacheTempTableName);
                }
                // The temp table is dropped as the last step of the same batch, after the flush
                // has read it.
                batch.AddQuery(new DropTableQueryBuilder(cacheTempTableName, database));
            }

            var transactionName = $"TryExecuteRefreshObject_{UniqueNaming.GenerateGlobalTempTableName()}";
            ServerRequest.Execute(() => batch.Execute(transactionName),
                RequestHandler.Retry(database, AccessRightsCacheGateway.AccessRightsCacheRefreshOnLockAttempts, 4000));

            return true;
        }

        /// <summary>
        /// Both arc_FromReferenceID and arc_EndDate must exist in ACCESS_RIGHTS_CACHE. The second
        /// check runs only if the first succeeds.
        /// </summary>
        private static bool CanExecuteRefreshObject(DatabaseGateway database)
        {
            return _columnsCache.CheckColumnExists<SystemTables, Fields.AccessRightsCache>(database,
                       SystemTables.AccessRightsCache, Fields.AccessRightsCache.arc_FromReferenceID, true) &&
                   _columnsCache.CheckColumnExists<SystemTables, Fields.AccessRightsCache>(database,
                       SystemTables.AccessRightsCache, Fields.AccessRightsCache.arc_EndDate, true);
        }

        /// <summary>
        /// Diff-based refresh. It copies the current in-scope rows to OLD and the recomputed rows
        /// to NEW, and full-joins them into FULL keeping only rows found on one side. If FULL is
        /// empty it returns with no write; otherwise it inserts the NEW-only rows and deletes the
        /// OLD-only rows in one retried batch. Rows that did not change are left untouched.
        /// </summary>
        private static bool TryExecuteRefreshObjectWithPrecheck(DatabaseGateway database, AccessCommandId commandId, 
            ParameterGroup referenceGroup, HashSet<int> objectIds, IEnumerable<int> userIds)
        {
            if (!CanExecuteRefreshObjectWithPrecheck(referenceGroup, objectIds, userIds))
            {
                return false;
            }

            // Three uniquely named temp tables, turned into server-specific temp names, so
            // parallel refreshes do not collide.
            var tempTableName = UniqueNaming.GenerateGlobalUniqueAlias("OLD");
            var tableOld = database.GetTempTableName(tempTableName);

            var tempTableNew = UniqueNaming.GenerateGlobalUniqueAlias("NEW");
            var tableNew = database.GetTempTableName(tempTableNew);

            var tempTableFull = UniqueNaming.GenerateGlobalUniqueAlias("FULL");
            var tableFull = database.GetTempTableName(tempTableFull);

            // Every statement runs inside one DatabaseSession. The finally block drops all three
            // tables, including on the early return for an empty diff and when a step throws.
            using (new DatabaseSession(database))
            {
                try
                {
                    var nullValueStr = database.ValuesManager.NullValueString;

                    var accessRightsCacheFieldNames = GetAccessRightsCacheFieldNames(database, false);

                    // Selects the current cache rows. The preparing terms describe the rows a
                    // refresh keeps, so negating the Where below leaves exactly the rows in the
                    // refresh scope.
                    var selectQuery = SelectQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                        .AddFields(accessRightsCacheFieldNames);
                    AddAccessRightsCachePreparingQueryTerms(selectQuery.Where, commandId, referenceGroup, objectIds, userIds);

                    selectQuery.Where.Not = true;

                    // Built without a temp-table name, so it targets the cache's real column
                    // names. Only its Select part is run below; the insert itself is never
                    // executed.
                    var insertIntoSelect = BuildInsertGetAccessForCacheQuery(database, commandId, referenceGroup, objectIds, userIds);

                    // Current in-scope rows go into the OLD table.
                    selectQuery.SetQueryName("B7014D9B-CF99-4BA5-8063-9ABBAAFE4D7D")
                        .IntoTable(tableOld)
                        .ExecuteNonQuery();

                    // Recomputed rows go into the NEW table, with the same columns as OLD.
                    insertIntoSelect.Select.SetQueryName("1F11AF7C-34CB-4943-B261-466CD0915704")
                        .IntoTable(tableNew)
                        .ExecuteNonQuery();

                    // FULL receives every column twice, once with the OLD_ prefix and once with
                    // NEW_, as named by PrefixedField.
                    var fullJoinQuery = SelectQueryBuilder.Create(tableOld, "OLD", database).SetQueryName("0C0ED9A2-C76A-43EE-A0FF-60317C04DE61")
                        .IntoTable(tableFull);

                    accessRightsCacheFieldNames.ForEach(x =>
                    {
                        fullJoinQuery.AddField("OLD", x, PrefixedField(fullJoinQuery, "OLD", x));
                    });

                    accessRightsCacheFieldNames.ForEach(x =>
                    {
                        fullJoinQuery.AddField("NEW", x, PrefixedField(fullJoinQuery, "NEW", x));
                    });

                    // Full outer join on equality of every cache column. A row found unchanged on
                    // both sides matches its twin, while a row on one side only gets nulls for the
                    // other side's columns.
                    var fullJoinOn = fullJoinQuery.AddTemporaryTableJoin(tableNew, "NEW", JoinType.FullOuter)
                        .On;

                    accessRightsCacheFieldNames.ForEach(x =>
                    {
                        fullJoinOn.AddTermEquals("NEW", x, "OLD", x);
                    });

                    // The first cache column, arc_UserID, serves as the presence marker: a null
                    // there means that side of the joined row is absent.
                    var firstKeyField = accessRightsCacheFieldNames[0];
                    // The OR keeps only rows missing from one side. For example, a right dropped
                    // since the last build appears with its NEW_ columns null, and a new right
                    // appears with its OLD_ columns null.
                    var fullJoinWhereBlock = fullJoinQuery.Where.AddBlock(LogicalOperatorType.Or);
                    fullJoinWhereBlock.AddTerm("OLD", firstKeyField, OperationType.Is, nullValueStr);
                    fullJoinWhereBlock.AddTerm("NEW", firstKeyField, OperationType.Is, nullValueStr);

                    fullJoinQuery.ExecuteNonQuery();

                    // Reads at most one row as the constant 1. ExecuteInt returns 1 only if FULL
                    // holds a row, so anything else means OLD and NEW are identical.
                    var checkForEmptyFullJoinQuery = SelectQueryBuilder.Create(tableFull, string.Empty, database)
                        .AddValueField(1)
                        .SetTop(1);
                    var isEmptyFullJoin = checkForEmptyFullJoinQuery.ExecuteInt() != 1;

                    // No difference means the cache already matches the recomputed rows, so
                    // nothing is written.
                    if (isEmptyFullJoin)
                    {
                        return true;
                    }

                    var batch = new Batch(database);
                    var lockTimeoutQuery = ServerRequestHelper.CreateSetLockTimeoutQuery(database, AccessRightsCacheGateway.AccessRightsCacheRefreshLockTimeout);
                    batch.TryAddQuery(lockTimeoutQuery);
                    // Copies the NEW_ side of FULL into the cache, as distinct rows, for the rows
                    // that exist in NEW.
                    var insertQuery = InsertSelectQueryBuilder.Create(SystemTables.AccessRightsCache, tableFull, database)
                        .SetQueryName("FDE0C803-4A62-42FB-8291-834D02C647C5");

                    var insertWhereDistinct = insertQuery.Select.Distinct(true).WithTerm(PrefixedField(insertQuery, "NEW", firstKeyField), OperationType.IsNot, nullValueStr);

                    // Deletes each cache row for which FULL holds an OLD_ row equal to it in every
                    // column, that is, each row that disappeared from the recomputed set.
                    var deleteQuery = DeleteQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                        .SetQueryName("9104C819-9506-4D9D-9648-91AE1D24821A");

                    var deleteWhereExists = SelectQueryBuilder.Create(tableFull, string.Empty, database).AddValueField(1);
                    deleteWhereExists.WithTerm(PrefixedField(deleteWhereExists, "OLD", firstKeyField), OperationType.IsNot, nullValueStr);
                    deleteQuery.Where.AddOneOfExistsTerm(deleteWhereExists);

                    // One loop keeps the insert column list, the NEW_ select list and the delete's
                    // per-column correlation in the same field order.
                    foreach (var fieldName in accessRightsCacheFieldNames)
                    {
                        insertQuery.AddInsertField(fieldName);
                        insertWhereDistinct.AddField(PrefixedField(insertWhereDistinct, "NEW", fieldName));
                        deleteWhereExists.Where.AddTermEquals(string.Empty, PrefixedField(deleteWhereExists, "OLD", fieldName), string.Empty, fieldName);
                    }

                    // Insert and delete run in one named transaction after the lock timeout.
                    batch.AddQuery(insertQuery);
                    batch.AddQuery(deleteQuery);

                    var transactionName = $"TryExecuteRefreshObjectWithPrecheck_{UniqueNaming.GenerateGlobalTempTableName()}";
                    ServerRequest.Execute(() => batch.Execute(transactionName),
                        RequestHandler.Retry(database, AccessRightsCacheGateway.AccessRightsCacheRefreshOnLockAttempts, 4000));

                    return true;
                }
                finally
                {
                    new DropTableQueryBuilder(tableOld, database)
                        .ExecuteNonQuery();
                    new DropTableQueryBuilder(tableNew, database)
                        .ExecuteNonQuery();
                    new DropTableQueryBuilder(tableFull, database)
                        .ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Maps the shape of the call to refresh-type flags and tests them against the configured
        /// mask. For example, reference 12 with objects {5, 6} and users {3} gives ReferenceObjects
        /// (1) + Users (4) = 5, which a mask of 7 or 15 allows but 6 does not. A call narrowed by
        /// nothing becomes Full (8).
        /// </summary>
        private static bool CanExecuteRefreshObjectWithPrecheck(ParameterGroup referenceGroup, HashSet<int> objectIds, IEnumerable<int> userIds)
        {
            // With the mode None, no call shape qualifies and the method returns before checking
            // arguments.
            if (AccessRightsCacheRefreshWithPrecheck == AccessRightsCacheRefreshType.None)
            {
                return false;
            }

            // A null group counts as reference 0.
            var referenceId = referenceGroup?.Key.Id ?? 0;
            var hasObjectIds = !objectIds.IsNullOrEmpty() && !objectIds.Contains(0) && !objectIds.Contains(_allObjects);

            var targetRefreshType = AccessRightsCacheRefreshType.None;
            var hasReferenceId = referenceId > 0;
            if (hasObjectIds || hasReferenceId)
            {
                if (!hasReferenceId)
                {
                    // Specific objects without a reference are rejected by throwing.
                    throw new InvalidOperationException("hasReference");
                }
                targetRefreshType = hasObjectIds ? AccessRightsCacheRefreshType.ReferenceObjects : AccessRightsCacheRefreshType.Reference;
            }
            var hasUserIds = !userIds.IsNullOrEmpty() && !userIds.Contains(_allUsers) && !userIds.Contains(0);
            if (hasUserIds)
            {
                // Adds 4 to a value that never has bit 4 set yet, so the addition sets the Users
                // bit. Reference 12 with no objects and users {3} becomes Reference (2) + 4 = 6.
                targetRefreshType += (int)AccessRightsCacheRefreshType.Users;
            }

            if (targetRefreshType == AccessRightsCacheRefreshType.None)
            {
                targetRefreshType = AccessRightsCacheRefreshType.Full;
            }
            // Passes only when every flag of the call shape is enabled in the configured mask.
            if ((targetRefreshType & AccessRightsCacheRefreshWithPrecheck) == targetRefreshType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queues the first step of the refresh. With no temp table it deletes the cache rows in
        /// the refresh scope. With a temp table it copies the rows outside the scope into that
        /// table, renaming them to the tt_ columns, so the later flush can keep them.
        /// </summary>
        private static void AddAccessRightsCachePreparingQuery(Batch batch, AccessCommandId commandId, ParameterGroup referenceGroup,
            HashSet<int> objectIds, IEnumerable<int> userIds, string tempTableName)
        {
            var database = batch.Database;

            var accessRightsCacheFieldNames = GetAccessRightsCacheFieldNames(database, false);
            var accessRightsCacheTempTableFieldNames = GetAccessRightsCacheFieldNames(database, true);

            QueryBuilder deleteCacheQuery;
            TermBlock whereBlock;
            // The delete gets an AND block marked Not, so it removes rows that do not match the
            // kept-row terms.
            if (string.IsNullOrEmpty(tempTableName))
            {
                deleteCacheQuery = DeleteQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                    .SetQueryName("F670D6BC-9518-467E-A080-7A02F7987DC0");

                whereBlock = deleteCacheQuery.Where.AddBlock(LogicalOperatorType.And);
                whereBlock.Not = true;
            }
            else
            {
                // On Oracle only, a drop of the temp table is queued ahead of the copy into it.
                if (database.DatabaseServer == DatabaseServerType.Oracle)
                {
                    batch.AddQuery(new DropTableQueryBuilder(tempTableName, database));
                }
                // The distinct select into the temp table reads the cache with WithNoLock.
                var selectDistinctQuery = SelectQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                    .SetQueryName("DF2B97FB-7495-4547-8A16-0526DA18BF92")
                    .WithNoLock()
                    .Distinct(true)
                    .IntoTable(tempTableName);

                // Position i in both arrays names the same field, since both come from
                // _accessRightsCacheFields; this maps cache column i to temp column i.
                for (var i = 0; i < accessRightsCacheFieldNames.Length; i++)
                {
                    selectDistinctQuery.AddField(string.Empty, accessRightsCacheFieldNames[i], accessRightsCacheTempTableFieldNames[i]);
                }
                deleteCacheQuery = selectDistinctQuery;
                whereBlock = selectDistinctQuery.Where;
            }

            // The terms go into the negated block for the delete, or straight into the Where for
            // the copy.
            AddAccessRightsCachePreparingQueryTerms(whereBlock, commandId, referenceGroup, objectIds, userIds);

            batch.AddQuery(deleteCacheQuery);
        }

        /// <summary>
        /// Shared column-existence cache; CanExecuteRefreshObject queries it for the two cache
        /// columns.
        /// </summary>
        private readonly static TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

        /// <summary>
        /// Adds terms that match the cache rows a refresh keeps, in other words the rows outside
        /// its scope. Callers either negate them to target the scope or use them directly to copy
        /// the kept rows. For ObjectRead the object and user sets are ignored; other commands get a
        /// block that also filters on reference, author, objects and users.
        /// </summary>
        private static void AddAccessRightsCachePreparingQueryTerms(TermBlock targetTermBlock, AccessCommandId commandId, 
            ParameterGroup referenceGroup, HashSet<int> objectIds, IEnumerable<int> userIds)
        {
            var referenceId = referenceGroup?.Key.Id ?? 0;
            // The FromReferenceID terms below are used only for a positive reference whose group
            // has access enabled.
            var referenceIdDefined = referenceId > 0 && referenceGroup.IsAccessEnabled();

            var query = targetTermBlock.Query;
            // True only for ObjectRead, which gets the shorter block and returns early.
            var hasCommandId = commandId == AccessCommandId.ObjectRead;
            // Named as it stands, this is true when the reference id is zero. In that case the
            // nested OR block below is replaced by null.
            var hasReferenceId = referenceId == 0;
            // True when the object set is null, empty or contains -1, meaning the object filter is
            // left out.
            var hasObjectIds = objectIds == null || objectIds.Count == 0 || objectIds.Contains(_allObjects);
            // True when the user list is empty or contains -1, meaning no user filter.
            var hasUserIds = !userIds.Any() || userIds.Contains(_allUsers);

            //AND (ARC_T_COMMAND_ID = COMMAND_ID and (NOT(REFERENCE_ID = 0) or OBJECT_ID = 0))
            if (hasCommandId)
            {
                // OR block: stage 0, command equal to commandId, or the nested AND block added
                // next.
                var commandBlock = new TermBlock(query, LogicalOperatorType.Or)
                {
                    new Term(query.Field(Fields.AccessRightsCache.arc_s_StageID), 
                        OperationType.Equal, 0),
                    new Term(query.Field(Fields.AccessRightsCache.arc_CommandID), 
                        OperationType.Equal, (int)commandId)
                };
                // For a nonzero reference the nested block holds (command = commandId OR
                // ReferenceID = referenceId).
                commandBlock.Add(new TermBlock(query, LogicalOperatorType.And)
                {
                    hasReferenceId ? null : new TermBlock(query, LogicalOperatorType.Or)
                    {
                        new Term(query.Field(Fields.AccessRightsCache.arc_CommandID), 
                            OperationType.Equal, (int)commandId),
                        new Term(query.Field(Fields.AccessRightsCache.arc_ReferenceID), 
                            OperationType.Equal, referenceId)
                    },
                });
                // The ObjectRead block is complete, so the object and user terms further down are
                // never added for it.
                targetTermBlock.Add(commandBlock);
                return;
            }

            //AND (ARC_T_STAGE_ID = 0 AND ((ARC_T_COMMAND_ID = COMMAND_ID AND REFERENCE_ID = @reference_id AND (ARC_T_AUTHOR_ID = 0 OR OBJECT_ID = ANY(@object_id_list) AND (ARC_T_USER_ID = USER_ID OR USER_ID = 0)))
            //                                                            OR (NOT(REFERENCE_ID = 0) OR OBJECT_ID = 0) AND (ARC_T_USER_ID = USER_ID OR USER_ID = 0)
            //                                                            AND ARC_T_COMMAND_ID = COMMAND_ID))
            targetTermBlock.Add(new TermBlock(query, LogicalOperatorType.And)
            {
                new Term(query.Field(Fields.AccessRightsCache.arc_s_StageID), OperationType.Equal, 0),
                new TermBlock(query, LogicalOperatorType.Or)
                {
                    new TermBlock(query, LogicalOperatorType.And)
                    {
                        // First branch: same command, the reference when defined, and author 0 or
                        // a listed source object. The user list is added except when the users are
                        // unnarrowed and specific objects are given. Users {3} always add a user
                        // term; no users with objects {5} add none.
                        new Term(query.Field(Fields.AccessRightsCache.arc_CommandID), OperationType.Equal, (int)commandId),
                        referenceIdDefined == false ? null : 
                            new Term(query.Field(Fields.AccessRightsCache.arc_FromReferenceID), OperationType.Equal, referenceId),
                        new TermBlock(query, LogicalOperatorType.Or)
                        {
                            new Term(query.Field(Fields.AccessRightsCache.arc_s_AuthorID), OperationType.Equal, 0),
                            hasObjectIds ? null : new OneOfTerm(query.Field(Fields.AccessRightsCache.arc_FromObjectID), objectIds)
                        },
                        hasUserIds && !hasObjectIds ? null : new OneOfTerm(query.Field(Fields.AccessRightsCache.arc_UserID), userIds)
                    },
                    new TermBlock(query, LogicalOperatorType.And)
                    {
                        new TermBlock(query, LogicalOperatorType.Or)
                        {
                            // Second branch: the reference when defined, or source object 0 when
                            // specific objects are given, combined with the user list unless users
                            // are unnarrowed, and the same command.
                            referenceIdDefined == false ? null : 
                                new Term(query.Field(Fields.AccessRightsCache.arc_FromReferenceID), OperationType.Equal, referenceId),
                            hasObjectIds ? null : new Term(query.Field(Fields.AccessRightsCache.arc_FromObjectID), OperationType.Equal, 0)
                        },
                        hasUserIds ? null : new OneOfTerm(query.Field(Fields.AccessRightsCache.arc_UserID), userIds),
                        new Term(query.Field(Fields.AccessRightsCache.arc_CommandID), 
                            OperationType.Equal, (int)commandId)
                    }
                }
            });
        }

        /// <summary>
        /// Merges the filled temp table into the cache so that the cache ends up holding the temp
        /// table's rows. Cache rows with no equal temp row are deleted; temp rows not already
        /// cached are inserted. Unchanged rows are neither deleted nor rewritten.
        /// </summary>
        private static void AddFlushAccessRightsCacheDataQueries(Batch batch, string cacheTempTableName)
        {
            // A temp table is required; passing null or an empty name throws.
            if (string.IsNullOrEmpty(cacheTempTableName))
            {
                throw new ArgumentNullException(nameof(cacheTempTableName));
            }

            var database = batch.Database;
            // On Oracle 11 or lower, an index rebuild of the cache table is queued before the
            // merge.
            if (database.Features.IsOracleVersion11OrLower)
            {
                batch.AddQuery(RebuildTableIndexesQueryBuilder.Create(SystemTables.AccessRightsCache, database));
            }

            var accessRightsCacheFieldNames = GetAccessRightsCacheFieldNames(database, false);

            var accessRightsCacheTempTableFieldNames = GetAccessRightsCacheFieldNames(database, true);

            // Correlated subquery that compares each cache column with its tt_ column. The delete
            // removes cache rows for which no such temp row exists.
            var deleteNotInTempTableQuery = SelectQueryBuilder.Create(cacheTempTableName, string.Empty, database, isTemporaryTable: true)
                .AddValueField(1);
            for (var i = 0; i < accessRightsCacheFieldNames.Length; i++)
            {
                deleteNotInTempTableQuery.WithTerm(accessRightsCacheFieldNames[i], OperationType.Equal, accessRightsCacheTempTableFieldNames[i]);
            }

            var deleteCacheQuery = DeleteQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                .SetQueryName("C241C135-D7F8-4E86-B507-9983CE6D5458");
            deleteCacheQuery.Where.AddOneOfNotExistsTerm(deleteNotInTempTableQuery);
            batch.AddQuery(deleteCacheQuery);

            // Inserts the temp rows into the cache under the real column names.
            var insertCacheQuery = InsertSelectQueryBuilder.Create(SystemTables.AccessRightsCache, cacheTempTableName, database)
                .SetQueryName("1BDF180F-D8D3-4180-A834-520AE67EA9E8");
            for (var i = 0; i < accessRightsCacheFieldNames.Length; i++)
            {
                insertCacheQuery.AddInsertField(accessRightsCacheFieldNames[i]);
            }

            var insertWhereExceptQuery = SelectQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                .SetQueryName("9983570C-410A-4446-864C-A751B7A9BF0E")
                .WithNoLock()
                .AddFields(accessRightsCacheFieldNames);
            // EXCEPT drops the temp rows that already exist in the cache. Under SQL EXCEPT
            // semantics the result is also distinct, so duplicates are not inserted.
            insertCacheQuery.Select
                .AddFields(accessRightsCacheTempTableFieldNames)
                .AddExceptQuery(insertWhereExceptQuery);
            batch.AddQuery(insertCacheQuery);
        }

        /// <summary>
        /// Replaces the cache contents with the temp table in one action. It truncates the cache,
        /// disables its indexes, inserts every temp row and re-enables the indexes. The queries are
        /// built now but run inside an ActionQuery, so they execute in batch order after the temp
        /// table has been filled.
        /// </summary>
        private static void AddFlushAccessRightsCacheDataWithTruncateQueries(Batch batch, string cacheTempTableName)
        {
            if (string.IsNullOrEmpty(cacheTempTableName))
            {
                throw new ArgumentNullException(nameof(cacheTempTableName));
            }

            var database = batch.Database;
            var accessRightsCacheFieldNames = GetAccessRightsCacheFieldNames(database, false);
            var accessRightsCacheTempTableFieldNames = GetAccessRightsCacheFieldNames(database, true);

            var accessRightsCacheTruncateQuery = TruncateQueryBuilder.Create(SystemTables.AccessRightsCache, database)
                .SetQueryName("C6A331EB-B686-4436-AE1A-13810A3FEAE1");
            var accessRightsCacheInsertSelectQuery = InsertSelectQueryBuilder.Create(SystemTables.AccessRightsCache,
                cacheTempTableName, database).SetQueryName("537D66D9-46C4-4827-A94C-EFD5E1099D86");
            var accessRightsCacheSelectQuery = accessRightsCacheInsertSelectQuery.Select;

            for (var i = 0; i < accessRightsCacheFieldNames.Length; i++)
            {
                accessRightsCacheInsertSelectQuery.AddInsertField(accessRightsCacheFieldNames[i]);
                accessRightsCacheSelectQuery.AddField(accessRightsCacheTempTableFieldNames[i]);
            }

            batch.AddQuery(new ActionQuery(database, () =>
            {
                try
                {
                    accessRightsCacheTruncateQuery.ExecuteNonQuery();
                    DisableTableIndexesQueryBuilder.Create(SystemTables.AccessRightsCache, true, database)
                        .ExecuteNonQuery();
                    // Whether the reload removes duplicates is read from
                    // CleanUpAccessRightsCacheDuplicates when the action runs, not when the batch
                    // is built.
                    accessRightsCacheSelectQuery.Distinct(AccessRightsCacheGateway.CleanUpAccessRightsCacheDuplicates);
                    accessRightsCacheInsertSelectQuery.ExecuteNonQuery();
                }
                finally
                {
                    // The indexes are re-enabled even when the truncate or the insert throws.
                    DisableTableIndexesQueryBuilder.Create(SystemTables.AccessRightsCache, false, database)
                        .ExecuteNonQuery();
                }
            }));
        }

        /// <summary>
        /// Builds INSERT ... SELECT from three CTEs: the reference groups, the active users, and
        /// the access rows from a union of the base and linked selects. Its target is the cache, or
        /// the temp table under tt_ names. The outer select groups on every column except
        /// arc_Enabled and takes its MIN. For example, two rows alike except Enabled 1 and 0 become
        /// one row with Enabled 0.
        /// </summary>
        private static InsertSelectQueryBuilder BuildInsertGetAccessForCacheQuery(DatabaseGateway database, AccessCommandId commandId, 
            ParameterGroup referenceGroup, HashSet<int> objectIds, IEnumerable<int> userIds, string cacheTempTableName = null)
        {
            var databaseNaming = database.Naming;

            bool hasCacheTempTableName = !string.IsNullOrEmpty(cacheTempTableName);
            string referenceIdsCteName = databaseNaming.GetFieldName(CteNames.ReferenceIds);
            string activeUsersCteName = databaseNaming.GetFieldName(CteNames.ActiveUsers);
            // With a temp target the CTE and insert columns use the tt_ names; otherwise they use
            // the real cache names.
            string[] cachedFieldNames = GetAccessRightsCacheFieldNames(database, hasCacheTempTableName);

            var referenceId = referenceGroup?.Key.Id ?? 0;

            //создание подзапроса для выбора полей параметрической группы
            var referenceIdsCteInnerQuery = BuildReferenceIdsCteInnerQuery(database, referenceId, out string[] referenceIdsCteFieldNames);

            //создание подзапроса для выбора полей пользователя
            var activeUsersCteInnerQuery = BuildActiveUsersCteInnerQuery(database, userIds, _activityDelta, out string[] activeUsersCteFieldNames);

            //создание подзапроса базового и связанного права доступа для кеширования
            var baseAccessRightsCteInnerQuery = BuildBaseAccessRightsCteInnerQuery(database, commandId,
                referenceId, objectIds, userIds, cachedFieldNames);
            // The linked select is unioned after the base union, and both carry the same
            // cachedFieldNames columns.
            var linkedAccessRightsCteInnerQuery = BuildLinkedAccessRightsCteInnerQuery(database, commandId,
                referenceId, objectIds, userIds, cachedFieldNames);
            // The unions are marked All, so duplicate rows survive until the final GROUP BY folds
            // them.
            baseAccessRightsCteInnerQuery.All = true;
            baseAccessRightsCteInnerQuery.AddUnion(true).AddSelectQuery(linkedAccessRightsCteInnerQuery);

            //конструкция для создания таблицы со сформированными правами доступа для кеширования
            string accessRightsCacheTableName = databaseNaming.GetFieldName(UniqueNaming.GenerateGlobalTempTableName());
            // Cache target for a narrowed refresh, temp table for a full one; the CTE name given
            // here is the source of the select.
            var insertQuery = !hasCacheTempTableName ?
                InsertSelectQueryBuilder.Create(SystemTables.AccessRightsCache, accessRightsCacheTableName, database) :
                InsertSelectQueryBuilder.Create(cacheTempTableName, accessRightsCacheTableName, database);

            insertQuery.AddInsertFields(cachedFieldNames);
            insertQuery.SetQueryName("A4CC429D-C110-4C7C-8C92-24D081BD70D1");
            // The three CTEs are declared through CreateRecursiveQuery in order: reference ids
            // first and active users second, since the access selects query both, then the access
            // rows.
            var selectQuery = insertQuery.Select;

            //создание CTE по ReferenceId
            selectQuery.CreateRecursiveQuery(referenceIdsCteName)
                .AddFields(referenceIdsCteFieldNames)
                .RecursiveUnion
                .AddSelectQuery(referenceIdsCteInnerQuery);

            //создание CTE по пользователям
            selectQuery.CreateRecursiveQuery(activeUsersCteName)
                .AddFields(activeUsersCteFieldNames)
                .RecursiveUnion
                .AddSelectQuery(activeUsersCteInnerQuery);

            //создание CTE по базовым и связанным правам
            selectQuery.CreateRecursiveQuery(accessRightsCacheTableName)
                .AddFields(cachedFieldNames)
                .RecursiveUnion
                .AddSelectQuery(baseAccessRightsCteInnerQuery);

            //добавление полей и фильтров
            selectQuery
                .AddField(cachedFieldNames[0])
                .AddField(cachedFieldNames[1])
                .AddValueField(database.SystemFunctions.Min(cachedFieldNames[2]), cachedFieldNames[2], false)
                .AddField(cachedFieldNames[3])
                .AddField(cachedFieldNames[4])
                .AddField(cachedFieldNames[5])
                .AddField(cachedFieldNames[6])
                .AddField(cachedFieldNames[7])
                .AddField(cachedFieldNames[8])
                .AddField(cachedFieldNames[9])
                .AddField(cachedFieldNames[10])
                .AddField(cachedFieldNames[11]);
            // Index 2 (arc_Enabled) is left out of the grouping because it is aggregated by MIN.
            // The fixed indices 0 to 11 require _accessRightsCacheFields to keep exactly twelve
            // fields in its present order.
            selectQuery
                .AddGroup(cachedFieldNames[0])
                .AddGroup(cachedFieldNames[1])
                .AddGroup(cachedFieldNames[3])
                .AddGroup(cachedFieldNames[4])
                .AddGroup(cachedFieldNames[5])
                .AddGroup(cachedFieldNames[6])
                .AddGroup(cachedFieldNames[7])
                .AddGroup(cachedFieldNames[8])
                .AddGroup(cachedFieldNames[9])
                .AddGroup(cachedFieldNames[10])
                .AddGroup(cachedFieldNames[11]);

            return insertQuery;
        }

        /// <summary>
        /// Reference CTE: the PK, CheckAccess and SupportsOwner columns of parameter groups whose
        /// Type is 1 or 5, narrowed to one group when referenceId is positive. The access selects
        /// check CheckAccess from it to choose between per-object and catalogue-wide rows.
        /// </summary>
        private static SelectQueryBuilder BuildReferenceIdsCteInnerQuery(DatabaseGateway database, int referenceId, out string[] fieldNames)
        {
            var databaseNaming = database.Naming;
            fieldNames = new string[]
            {
                databaseNaming.GetFieldName(Fields.ParameterGroups.PK),
                databaseNaming.GetFieldName(Fields.ParameterGroups.CheckAccess),
                databaseNaming.GetFieldName(Fields.ParameterGroups.SupportsOwner)
            };

            var query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, database)
                .SetQueryName("E661A83F-EF14-4FF3-8654-639F26A372E1")
                .WithNoLock()
                .AddField(fieldNames[0])
                .AddField(fieldNames[1])
                .AddField(fieldNames[2])
                .WithOneOfTerm(Fields.ParameterGroups.Type, new[] { 1, 5 })
                .WithTermIf(referenceId > 0, Fields.ParameterGroups.PK, OperationType.Equal, referenceId);

            return query;
        }

        /// <summary>
        /// Active-users CTE: Ids of user records, narrowed to the given ids unless none are given
        /// or -1 is listed. The account's class must not be the disconnected-user class, and the
        /// account must pass one of three OR blocks below. Only the activity block looks at the
        /// last visit and the login.
        /// </summary>
        private static SelectQueryBuilder BuildActiveUsersCteInnerQuery(DatabaseGateway database, IEnumerable<int> userIds, int activityDelta,
            out string[] fieldNames)
        {
            fieldNames = new string[] { database.Naming.GetFieldName(_userIdAlias) };
            var databaseValues = database.ValuesManager;
            var nullValueStr = databaseValues.NullValueString;
            var guestValue = databaseValues.BasicEmptyStringValue;

            var databaseSf = database.SystemFunctions;
            // Cut-off for the activity test: the current time moved back activityDelta months, for
            // example 24 months back.
            var activityDeltaDate = databaseSf.DateAddMonths(-activityDelta, databaseSf.Now());

            // Loads the Users and UserParameters system groups to build their joins; both aliases
            // come from the same ParameterGroupsGateway.
            var paramService = new ParameterGroupsGateway(database, (ClientSessionData)null);
            var usersParamGroup = paramService.GetParameterGroup(SystemParameterGroups.Users, true);
            var userParamsParamGroup = paramService.GetParameterGroup(SystemParameterGroups.UserParameters, true);

            var usersParamAlias = paramService.Alias(usersParamGroup);
            var userParamsParamAlias = paramService.Alias(userParamsParamGroup);

            var classesAlias = AliasBuilder.BuildForEnumTable(SystemTables.Classes);
            // A second alias for the classes table, used for the base-class join.
            var baseClassesAlias = "b" + classesAlias;
            var clientViewsAlias = AliasBuilder.BuildForEnumTable(SystemTables.ClientViews);

            //создание подзапроса для выбора полей пользователя
            var query = SelectQueryBuilder.Create(usersParamGroup, usersParamAlias, database)
                .SetQueryName("D613C698-5323-4919-9668-901BD41B024E")
                .WithNoLock()
                .AddField(usersParamAlias, SystemFields.Id, fieldNames[0])
                .WithOneOfTermIf(userIds != null && userIds.Any() && !userIds.Contains(_allUsers),
                    usersParamAlias, SystemFields.Id, userIds);

            //пользователи
            var userClass = query.Escape(SystemObjects.UserClass);

            // Inner join to the account's class; accounts of the disconnected-user class are
            // dropped here.
            var classesJoinOn = query.AddJoin(SystemTables.Classes, classesAlias, JoinType.Inner)
                .JoinWithNoLock()
                .On;
            classesJoinOn.AddTermEquals(classesAlias, Fields.Classes.PK, usersParamAlias, SystemFields.ClassId);
            classesJoinOn.AddTerm(classesAlias, Fields.Classes.Guid, OperationType.NotEqual, query.Escape(SystemObjects.DisconnectedUserClass));

            //указан класс, который является базовым для usersParamAlias.УЧЕТНАЯ_ЗАПИСЬ.КЛАСС
            query.AddJoin(SystemTables.Classes, baseClassesAlias, JoinType.LeftOuter)
                .JoinWithNoLock()
                .On
                .AddTermEquals(baseClassesAlias, Fields.Classes.PK, classesAlias, Fields.Classes.BaseClassID);

            //с момента прошедшей активности прошло не больше установленного количества месяцев
            query.AddJoin(SystemTables.ClientViews, clientViewsAlias, JoinType.LeftOuter)
                .JoinWithNoLock()
                .On
                .AddTermEquals(clientViewsAlias, Fields.ClientViews.UserID, usersParamAlias, SystemFields.Id);

            // Left join to the user-parameter record tied to the user by linked instance id and by
            // both access-group columns, which supplies Login for the activity block.
            var useParametersJoinOn = query.AddJoin(userParamsParamGroup, userParamsParamAlias, JoinType.LeftOuter)
                .JoinWithNoLock()
                .On;
            useParametersJoinOn.AddTermEquals(userParamsParamAlias, SystemFields.LinkedInstanceId, usersParamAlias, SystemFields.Id);
            useParametersJoinOn.AddTermEquals(userParamsParamAlias, SystemFields.UseAccessGroupID, usersParamAlias, SystemFields.UseAccessGroupID);
            useParametersJoinOn.AddTermEquals(userParamsParamAlias, SystemFields.AccessGroupConjuction, usersParamAlias, SystemFields.AccessGroupConjuction);

            // The user qualifies if any one of the three AND blocks below matches.
            var mainWhereBlock = query.Where.AddBlock(LogicalOperatorType.Or);

            var filterWhereBlock1 = mainWhereBlock.AddBlock(LogicalOperatorType.And);
            var filterWhereBlock2 = mainWhereBlock.AddBlock(LogicalOperatorType.And);
            var filterWhereBlock3 = mainWhereBlock.AddBlock(LogicalOperatorType.And);

            // Activity block: base class equal to the user class, last visit after the cut-off,
            // and a Login that is neither null nor the database's BasicEmptyStringValue. Users
            // with no ClientViews row get a null LastVisit, and the comparison cannot be true for
            // them.
            filterWhereBlock1.AddTermEquals(baseClassesAlias, Fields.Classes.Guid, userClass, false);
            filterWhereBlock1.AddTerm(clientViewsAlias, Fields.ClientViews.LastVisit, OperationType.GreaterThan, activityDeltaDate);
            filterWhereBlock1.AddTerm(userParamsParamAlias, "Login", OperationType.NotEqual, query.Escape(guestValue));
            filterWhereBlock1.AddTerm(userParamsParamAlias, "Login", OperationType.IsNot, nullValueStr);

            //условия для учетных записей пользователей, подключенных и работающих с сервером DOCs напрямую
            filterWhereBlock2.AddTerm(baseClassesAlias, Fields.Classes.Guid, OperationType.Is, nullValueStr);
            //базовый класс учетной записи пользователя не равняется классу пользователя
            filterWhereBlock3.AddTerm(baseClassesAlias, Fields.Classes.Guid, OperationType.NotEqual, userClass);

            return query;
        }

        /// <summary>
        /// Union of the basic access select, the author select (only for whole-cache refreshes) and
        /// the delegated select, all with the same twelve columns.
        /// </summary>
        private static SelectQueryBuilder BuildBaseAccessRightsCteInnerQuery(DatabaseGateway database, AccessCommandId commandId, 
            int referenceId, HashSet<int> objectIds, IEnumerable<int> userIds, string[] fieldNames)
        {
            var query = BuildBasicAccessQuery(database, commandId, referenceId, objectIds, userIds, fieldNames);
            query.All = true;

            // Author rows are produced only when -1 is in the object set, so a refresh for
            // specific objects never recomputes them; ExecuteDeleteObject also keeps author rows
            // for specific objects.
            var hasAllObjectIds = objectIds != null && objectIds.Contains(_allObjects);
            if (hasAllObjectIds)
            {
                var authorAccessQuery = BuildAuthorAccessQuery(database, commandId, referenceId, fieldNames);
                authorAccessQuery.All = true;
                query.AddUnion(true).AddSelectQuery(authorAccessQuery);
            }

            var delegatedAccessQuery = BuildDelegatedAccessQuery(database, commandId, referenceId, objectIds, userIds, fieldNames);
            delegatedAccessQuery.All = true;
            query.AddUnion(true).AddSelectQuery(delegatedAccessQuery);

            return query;
        }

        /// <summary>
        /// Access rights of types 2 and 4 at stage 0 that are not yet past their EndDate, joined to
        /// the command's group commands. arc_ReferenceID is ReferenceID when LinkID is 0 and LinkID
        /// otherwise: LinkID 0 with ReferenceID 12 gives 12, and LinkID 30 gives 30. Stage and
        /// author are written as 0, and the rows are filtered by active users and by an EXISTS
        /// against the reference CTE.
        /// </summary>
        private static SelectQueryBuilder BuildBasicAccessQuery(DatabaseGateway database, AccessCommandId commandId, 
            int referenceId, HashSet<int> objectIds, IEnumerable<int> userIds, string[] fieldNames)
        {
            var databaseNaming = database.Naming;
            var databaseSf = database.SystemFunctions;

            var hasObjectIds = objectIds != null && objectIds.Count > 0 && !objectIds.Contains(_allObjects);

            var baseAccessRightsAlias = AliasBuilder.BuildForEnumTable(SystemTables.xAccessRights);
            var accessGroupCommandsAlias = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroupCommands);
            var referenceIdsCteName = databaseNaming.GetFieldName(CteNames.ReferenceIds);
            // As named, the "CommandId" variable holds the ReferenceID column and the "ObjectId"
            // variable holds LinkID; the CASE field below relies on that.
            var baseAccessRightsCommandId_fieldName = databaseNaming.GetFieldName(baseAccessRightsAlias, Fields.xAccessRights.ReferenceID);
            var baseAccessRightsObjectId_fieldName = databaseNaming.GetFieldName(baseAccessRightsAlias, Fields.xAccessRights.LinkID);

            var query = SelectQueryBuilder.Create(SystemTables.xAccessRights, baseAccessRightsAlias, database)
                .SetQueryName("ECA17995-AAF2-464E-A28D-43F67835B33A")
                .WithNoLock();

            query
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.UserID, fieldNames[0])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.CommandID, fieldNames[1])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.Enable, fieldNames[2])
                .AddCaseField(CaseFieldBuilder.BuildTemplate(query, fieldNames[3])
                    .When(new Term(baseAccessRightsObjectId_fieldName, OperationType.Equal, 0), true)
                    .Then(baseAccessRightsCommandId_fieldName, false)
                    .Else(baseAccessRightsObjectId_fieldName, false))
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, fieldNames[4])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.AccessDirection, fieldNames[5])
                .AddValueField(0, fieldNames[6], true)
                .AddValueField(0, fieldNames[7], true)
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ReferenceID, fieldNames[8])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, fieldNames[9])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.StartDate, fieldNames[10])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.EndDate, fieldNames[11])
                .WithOneOfTerm(baseAccessRightsAlias, Fields.xAccessRights.AccessTypeID, new[] { 2, 4 })
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.StageID, OperationType.Equal, 0)
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.EndDate, OperationType.GreaterThan, databaseSf.Now());

            // No enable filter is passed, so both enabled and disabled command rows come through,
            // and the final MIN on arc_Enabled settles between them.
            AddAccessGroupCommandsJoin(query, accessGroupCommandsAlias, baseAccessRightsAlias, (int)commandId);

            // Restricts rows to active users, plus user 0 when users are unnarrowed.
            AddActiveUsersExistsTerm(query, userIds, baseAccessRightsAlias);

            //добавление критериев в родительский запрос с учетом: групп доступа, пользователей и объектов.

            //Для таблиц доступа из PARAMETER_GROUPS создается временная таблица id
            //с помощью которой исключаются многочисленные OR.
            var accessFilterQuery = SelectQueryBuilder.Create(referenceIdsCteName, referenceIdsCteName, database, isTemporaryTable: true)
                .AddValueField(1);

            //добавление в запрос критериев для таблиц параметров
            var accessFilterWhereBlock = accessFilterQuery.Where;
            // First OR block: the reference CTE row is the right's ReferenceID with LinkID 0, or
            // it is the right's LinkID.
            var mainWhereBlock = accessFilterWhereBlock.AddBlock(LogicalOperatorType.Or);

            //учитывается только родительский запрос относительно справочника
            var relationWhereBlock = mainWhereBlock.AddBlock(LogicalOperatorType.And);
            relationWhereBlock.AddTermEquals(referenceIdsCteName, Fields.ParameterGroups.PK, baseAccessRightsAlias, Fields.xAccessRights.ReferenceID);
            relationWhereBlock.AddTermEquals(baseAccessRightsAlias, Fields.xAccessRights.LinkID, 0, false);

            //Защищаемый объект и Объект отношений отличаются
            mainWhereBlock.AddBlock(LogicalOperatorType.And)
                .AddTermEquals(referenceIdsCteName, Fields.ParameterGroups.PK, baseAccessRightsAlias, Fields.xAccessRights.LinkID);

            //права на чтение
            var readAccessWhereBlock = accessFilterWhereBlock.AddBlock(LogicalOperatorType.Or);
            // Second OR block: choose between per-object rows and catalogue-wide rows according to
            // the group's CheckAccess.
            var defaultWhereBlock = readAccessWhereBlock.AddBlock(LogicalOperatorType.And);
            var relationChildWhereBlock = readAccessWhereBlock.AddBlock(LogicalOperatorType.And);

            // With specific objects: groups with CheckAccess > 0 keep listed objects, and groups
            // with CheckAccess = 0 keep only object 0.
            if (hasObjectIds)
            {
                defaultWhereBlock.Add(new TermBlock(accessFilterQuery, LogicalOperatorType.Or)
                {
                    new TermBlock(accessFilterQuery, LogicalOperatorType.And)
                    {
                        new Term(databaseNaming.GetFieldName(referenceIdsCteName, Fields.ParameterGroups.CheckAccess), OperationType.GreaterThan, 0),
                        new OneOfTerm(databaseNaming.GetFieldName(baseAccessRightsAlias, Fields.xAccessRights.ObjectID), objectIds)
                    },
                    new TermBlock(accessFilterQuery, LogicalOperatorType.And)
                    {
                        new Term(databaseNaming.GetFieldName(referenceIdsCteName, Fields.ParameterGroups.CheckAccess), OperationType.Equal, 0),
                        new Term(databaseNaming.GetFieldName(baseAccessRightsAlias, Fields.xAccessRights.ObjectID), OperationType.Equal, 0)
                    }
                });
            }
            else
            {
                //проверка на права доступа в referenceIdsCteAlias.PARAMETER_GROUPS,
                //default WHERE для чтения
                defaultWhereBlock.AddTerm(referenceIdsCteName, Fields.ParameterGroups.CheckAccess, OperationType.GreaterThan, 0);
                // Without specific objects: groups with CheckAccess > 0 keep any object, and the
                // rest keep only object 0.
                relationChildWhereBlock.AddTerm(referenceIdsCteName, Fields.ParameterGroups.CheckAccess, OperationType.LessThanOrEqual, 0);

                //любой объект
                relationChildWhereBlock.AddTerm(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, OperationType.Equal, 0);
            }

            // The right is kept only if the reference CTE holds a matching row under both OR
            // blocks.
            query.Where.AddOneOfExistsTerm(accessFilterQuery);

            return query;
        }

        /// <summary>
        /// Author access rows: rights of type 7 at stage 0 with LinkID 0, still valid, joined to
        /// the command's group commands. UserID is written as 0 and AuthorID as 1, and the right's
        /// ReferenceID is used directly without the LinkID CASE. The only filter besides these is
        /// an EXISTS on the right's ReferenceID in the reference CTE; there is no user filter.
        /// </summary>
        private static SelectQueryBuilder BuildAuthorAccessQuery(DatabaseGateway database, AccessCommandId commandId, 
            int referenceId, string[] fieldNames)
        {
            var databaseNaming = database.Naming;
            var databaseSf = database.SystemFunctions;

            var baseAccessRightsAlias = AliasBuilder.BuildForEnumTable(SystemTables.xAccessRights);
            var accessGroupCommandsAlias = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroupCommands);
            var referenceIdsCteName = databaseNaming.GetFieldName(CteNames.ReferenceIds);

            var query = SelectQueryBuilder.Create(SystemTables.xAccessRights, baseAccessRightsAlias, database)
                .SetQueryName("08F4AEF9-5759-4146-84F2-593A7E7747C4")
                .WithNoLock()
                .AddValueField(0, fieldNames[0], true)
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.CommandID, fieldNames[1])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.Enable, fieldNames[2])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ReferenceID, fieldNames[3])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, fieldNames[4])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.AccessDirection, fieldNames[5])
                .AddValueField(0, fieldNames[6], true)
                .AddValueField(1, fieldNames[7], true)
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ReferenceID, fieldNames[8])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, fieldNames[9])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.StartDate, fieldNames[10])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.EndDate, fieldNames[11])
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.AccessTypeID, OperationType.Equal, 7)
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.StageID, OperationType.Equal, 0)
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.LinkID, OperationType.Equal, 0)
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.EndDate, OperationType.GreaterThan, databaseSf.Now());

            AddAccessGroupCommandsJoin(query, accessGroupCommandsAlias, baseAccessRightsAlias, (int)commandId);

            var accessFilterQuery = SelectQueryBuilder.Create(referenceIdsCteName, referenceIdsCteName, database, isTemporaryTable: true)
                .AddValueField(1)
                .WithTerm(referenceIdsCteName, Fields.ParameterGroups.PK, OperationType.Equal, baseAccessRightsAlias, Fields.xAccessRights.ReferenceID);

            query.Where.AddOneOfExistsTerm(accessFilterQuery);

            return query;
        }

        /// <summary>
        /// Delegated rows, read from the platform-specific view of active credentials joined to the
        /// underlying right by primary key. User and object come from the view, and EndDate is the
        /// earlier of the view's and the right's end dates. Types 2 and 7 are handled by separate
        /// OR branches in the reference EXISTS.
        /// </summary>
        private static SelectQueryBuilder BuildDelegatedAccessQuery(DatabaseGateway database, AccessCommandId commandId, 
            int referenceId, HashSet<int> objectIds, IEnumerable<int> userIds, string[] fieldNames)
        {
            var databaseNaming = database.Naming;
            var databaseSf = database.SystemFunctions;
            // As in the basic query, an empty set does not count as specific here.
            // hasZeroObjectId adds the catalogue-wide branch when 0 is listed.
            var hasObjectIds = objectIds != null && objectIds.Count > 0 && !objectIds.Contains(_allObjects);
            var hasZeroObjectId = hasObjectIds && objectIds.Contains(0);

            //Особенность MS SQL на которой построена логика заключается в том,
            //что в подзапросе из представления нельзя обратиться к таблице из родительского запроса,
            //Для обхода данной особенности используем представления из C++ реализации.
            string av_ActiveCredentialAccessGroups = AliasByPlatformHelper.GetPlatformAlias("av_ActiveCredentialAccessGroups",
                database.DatabaseServer);
            // The platform alias is then passed through the database's table naming.
            av_ActiveCredentialAccessGroups = databaseNaming.GetTableName(av_ActiveCredentialAccessGroups);
            var activeCredentialAccessGroupsAlias = "ACTIVE_CREDENTIALS";

            var baseAccessRightsAlias = AliasBuilder.BuildForEnumTable(SystemTables.xAccessRights);
            var accessGroupCommandsAlias = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroupCommands);
            var referenceIdsCteName = databaseNaming.GetFieldName(CteNames.ReferenceIds);
            // Fully qualified EndDate names for the CASE that picks the earlier end date; the CASE
            // returns the view's EndDate only when it is strictly earlier.
            var activeCredentialAccessRightsEndDate = databaseNaming.GetFieldName(activeCredentialAccessGroupsAlias, Fields.xAccessRights.EndDate);
            var baseAccessRightsEndDate = databaseNaming.GetFieldName(baseAccessRightsAlias, Fields.xAccessRights.EndDate);

            var query = SelectQueryBuilder.Create(av_ActiveCredentialAccessGroups, activeCredentialAccessGroupsAlias, database, false, false)
                .SetQueryName("8CC12B64-B84C-4AD7-91DB-95E76D0AC5C6")
                .WithNoLock();

            query
                .AddField(activeCredentialAccessGroupsAlias, CredentialAccessRightsViews.ActiveCredentials.UserID,
                    fieldNames[0])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.CommandID, fieldNames[1])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.Enable, fieldNames[2])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ReferenceID, fieldNames[3])
                .AddField(activeCredentialAccessGroupsAlias, CredentialAccessRightsViews.ActiveCredentials.ObjectID, fieldNames[4])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.AccessDirection, fieldNames[5])
                .AddValueField(0, fieldNames[6], true)
                .AddValueField(0, fieldNames[7], true)
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.ReferenceID, fieldNames[8])
                .AddField(activeCredentialAccessGroupsAlias, CredentialAccessRightsViews.ActiveCredentials.ObjectID, fieldNames[9])
                .AddField(baseAccessRightsAlias, Fields.xAccessRights.StartDate, fieldNames[10])
                .AddCaseField(CaseFieldBuilder.BuildTemplate(query, fieldNames[11])
                    .When(new Term(activeCredentialAccessRightsEndDate, OperationType.LessThan, baseAccessRightsEndDate), true)
                    .Then(activeCredentialAccessRightsEndDate, false)
                    .Else(baseAccessRightsEndDate, false))
                .WithOneOfTerm(baseAccessRightsAlias, Fields.xAccessRights.AccessTypeID, new[] { 2, 7 })
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.StageID, OperationType.Equal, 0)
                .WithTerm(baseAccessRightsAlias, Fields.xAccessRights.LinkID, OperationType.Equal, 0)
                .WithTerm(activeCredentialAccessGroupsAlias, CredentialAccessRightsViews.ActiveCredentials.ObjectID, OperationType.GreaterThanOrEqual, 0)
                .WithOneOfTermIf(objectIds != null && objectIds.Count > 0 && !objectIds.Contains(_allObjects),
                    baseAccessRightsAlias, Fields.xAccessRights.ObjectID, objectIds);

            // Inner join to the right itself; it also requires the right's own EndDate to be in
            // the future.
            var joinOn = query.AddJoin(SystemTables.xAccessRights, baseAccessRightsAlias, JoinType.Inner)
                .JoinWithNoLock()
                .On;

            joinOn.AddTermEquals(baseAccessRightsAlias, Fields.xAccessRights.PrimaryKey, activeCredentialAccessGroupsAlias,
                CredentialAccessRightsViews.ActiveCredentials.AccessRightPK);
            joinOn.AddTerm(baseAccessRightsAlias, Fields.xAccessRights.EndDate, OperationType.GreaterThan, databaseSf.Now());

            // Passing true adds Enable = 1 to the join, so only enabled commands are delegated.
            AddAccessGroupCommandsJoin(query, accessGroupCommandsAlias, baseAccessRightsAlias, (int)commandId,
                true);

            // Same active-user filter as the basic select, applied to the right's UserID.
            AddActiveUsersExistsTerm(query, userIds, baseAccessRightsAlias);

            //для данного типа прав доступа также требуются таблицы доступа из QueryGroups, поэтому также оставим и тут подзапрос с ReferenceIds
            var accessFilterQuery = SelectQueryBuilder.Create(referenceIdsCteName, referenceIdsCteName, database, isTemporaryTable: true)
                .AddValueField(1)
                .WithTerm(referenceIdsCteName, Fields.ParameterGroups.PK, OperationType.Equal, activeCredentialAccessGroupsAlias,
                    CredentialAccessRightsViews.ActiveCredentials.ReferenceID);

            // The EXISTS matches the view's ReferenceID against the reference CTE, then requires
            // one of the two type branches below.
            var accessFilterWhereBlock = accessFilterQuery.Where;
            var mainWhereBlock = accessFilterWhereBlock.AddBlock(LogicalOperatorType.Or);

            var readAccessRelationWhereBlock1 = mainWhereBlock.AddBlock(LogicalOperatorType.And);
            // Type = 2 -- проверяем 'при наличии у пользователя или группы доступа соответств. типа'
            readAccessRelationWhereBlock1.AddTermEquals(baseAccessRightsAlias, Fields.xAccessRights.AccessTypeID, 2, false);

            // Inside the type-2 branch: either a group with CheckAccess > 0 (limited to listed
            // objects when given) or, when 0 is listed, a group with CheckAccess <= 0 at object 0.
            var readRelationWhereBlock2 = readAccessRelationWhereBlock1.AddBlock(LogicalOperatorType.Or);

            //Защищаемый объект и Объект отношений отличаются
            var relationWhereBlock = readRelationWhereBlock2.AddBlock(LogicalOperatorType.And);
            // Чтение: CheckAccess > 0
            relationWhereBlock.AddTerm(referenceIdsCteName, Fields.ParameterGroups.CheckAccess, OperationType.GreaterThan, 0);
            if (hasObjectIds)
            {
                relationWhereBlock.AddOneOfTerm(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, objectIds);
            }

            // Adds the catalogue-wide alternative only when object 0 was requested explicitly.
            if (hasZeroObjectId)
            {
                var zeroObjectIdWhereBlock = readRelationWhereBlock2.AddBlock(LogicalOperatorType.And);
                zeroObjectIdWhereBlock.AddTerm(referenceIdsCteName, Fields.ParameterGroups.CheckAccess, OperationType.LessThanOrEqual, 0);
                zeroObjectIdWhereBlock.AddTerm(baseAccessRightsAlias, Fields.xAccessRights.ObjectID, OperationType.Equal, 0);
            }

            //при условии исп. уч. записи 
            var credentAccessRelation = mainWhereBlock.AddBlock(LogicalOperatorType.And);
            // Type-7 branch; with specific objects it is limited to the listed view objects.
            credentAccessRelation.AddTermEquals(baseAccessRightsAlias, Fields.xAccessRights.AccessTypeID, 7, false);

            if (hasObjectIds)
            {
                // Объект делегированного права учетная запись
                credentAccessRelation.AddOneOfTerm(activeCredentialAccessGroupsAlias,
                    CredentialAccessRightsViews.ActiveCredentials.ObjectID, objectIds);
            }

            //права на отношения
            query.Where.AddOneOfExistsTerm(accessFilterQuery);

            return query;
        }

        /// <summary>
        /// Linked rows: pairs each valid type-2 right (alias 1) with valid type-5 rows (alias 2)
        /// whose xReferenceID and xAccessObjectID point at right 1's ReferenceID and ObjectID.
        /// Reference and object come from alias 2, the source fields from alias 2's xReferenceID
        /// and xObjectID, and the dates from right 1. Direction, stage and author are written as 0.
        /// </summary>
        private static SelectQueryBuilder BuildLinkedAccessRightsCteInnerQuery(DatabaseGateway database, AccessCommandId commandId,
            int referenceId, HashSet<int> objectIds, IEnumerable<int> userIds, string[] fieldNames)
        {
            var databaseSf = database.SystemFunctions;

            // A non-empty set without -1 filters on xObjectID below.
            var hasObjectIds = objectIds != null && objectIds.Count > 0 && !objectIds.Contains(_allObjects);
            // One Now() expression serves both end-date checks, so both rights are compared
            // against the same moment.
            var accessRightsTime = databaseSf.Now();

            var baseAccessRights1Alias = AliasBuilder.BuildForEnumTable(SystemTables.xAccessRights);
            // Second alias of the same table, formed by appending "2".
            var baseAccessRights2Alias = baseAccessRights1Alias + "2";
            var accessGroupCommandsAlias = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroupCommands);

            var query = SelectQueryBuilder.Create(SystemTables.xAccessRights, baseAccessRights1Alias, database)
                .SetQueryName("963D11CB-684F-485A-9C17-7146163F06D1")
                .WithNoLock()

                .AddField(baseAccessRights1Alias, Fields.xAccessRights.UserID, fieldNames[0])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.CommandID, fieldNames[1])
                .AddField(accessGroupCommandsAlias, Fields.AccessGroupCommands.Enable, fieldNames[2])
                .AddField(baseAccessRights2Alias, Fields.xAccessRights.ReferenceID, fieldNames[3])
                .AddField(baseAccessRights2Alias, Fields.xAccessRights.ObjectID, fieldNames[4])
                .AddValueField(0, fieldNames[5], true)
                .AddValueField(0, fieldNames[6], true)
                .AddValueField(0, fieldNames[7], true)
                .AddField(baseAccessRights2Alias, Fields.xAccessRights.xReferenceID, fieldNames[8])
                .AddField(baseAccessRights2Alias, Fields.xAccessRights.xObjectID, fieldNames[9])
                .AddField(baseAccessRights1Alias, Fields.xAccessRights.StartDate, fieldNames[10])
                .AddField(baseAccessRights1Alias, Fields.xAccessRights.EndDate, fieldNames[11])
                .WithTerm(baseAccessRights1Alias, Fields.xAccessRights.AccessTypeID, OperationType.Equal, 2)
                .WithTerm(baseAccessRights1Alias, Fields.xAccessRights.StageID, OperationType.Equal, 0)
                .WithTerm(baseAccessRights1Alias, Fields.xAccessRights.LinkID, OperationType.Equal, 0)
                .WithTerm(baseAccessRights1Alias, Fields.xAccessRights.EndDate, OperationType.GreaterThan, accessRightsTime);

            //Join для условия EndDate из BaseSelect
            var joinOn = query.AddJoin(SystemTables.xAccessRights, baseAccessRights2Alias, JoinType.Inner)
                .JoinWithNoLock()
                .On;
            // Each type-2 right may match several type-5 rows, giving one output row per match.
            joinOn.AddTermEquals(baseAccessRights2Alias, Fields.xAccessRights.xReferenceID, baseAccessRights1Alias, Fields.xAccessRights.ReferenceID);
            joinOn.AddTermEquals(baseAccessRights2Alias, Fields.xAccessRights.xAccessObjectID, baseAccessRights1Alias, Fields.xAccessRights.ObjectID);
            joinOn.AddTermEquals(baseAccessRights2Alias, Fields.xAccessRights.AccessTypeID, 5);
            joinOn.AddTermEquals(baseAccessRights2Alias, Fields.xAccessRights.StageID, 0);
            joinOn.AddTermEquals(baseAccessRights2Alias, Fields.xAccessRights.LinkID, 0);
            joinOn.AddTerm(baseAccessRights2Alias, Fields.xAccessRights.EndDate, OperationType.GreaterThan, accessRightsTime);

            AddAccessGroupCommandsJoin(query, accessGroupCommandsAlias, baseAccessRights1Alias, (int)commandId);

            // Any nonzero reference narrows the link rows to that catalogue.
            if (referenceId != 0)
            {
                query.WithTerm(baseAccessRights2Alias, Fields.xAccessRights.xReferenceID, OperationType.Equal, referenceId);
            }

            //дополнительные условия из LinkedSelect
            var linkedWhereBlock = query.Where.AddBlock(LogicalOperatorType.Or);

            // Link onto the same object: right 1's direction must be 0 or 2.
            var defaultWhereBlock = linkedWhereBlock.AddBlock(LogicalOperatorType.And);
            defaultWhereBlock.AddTermEquals(baseAccessRights2Alias, Fields.xAccessRights.xObjectID, baseAccessRights2Alias, Fields.xAccessRights.xAccessObjectID);
            defaultWhereBlock.AddOneOfTerm(baseAccessRights1Alias, Fields.xAccessRights.AccessDirection, new[] { 0, 2 });

            // Link onto another object: right 1's direction must be 0 or 1.
            var child2WhereBlock = linkedWhereBlock.AddBlock(LogicalOperatorType.And);
            child2WhereBlock.AddTerm(baseAccessRights2Alias, Fields.xAccessRights.xObjectID, OperationType.NotEqual,
                baseAccessRights2Alias, Fields.xAccessRights.xAccessObjectID);
            child2WhereBlock.AddOneOfTerm(baseAccessRights1Alias, Fields.xAccessRights.AccessDirection, new[] { 0, 1 });

            //права доступа для пользователей
            AddActiveUsersExistsTerm(query, userIds, baseAccessRights1Alias);

            if (hasObjectIds)
            {
                query.WithOneOfTerm(baseAccessRights2Alias, Fields.xAccessRights.xObjectID, objectIds);
            }
            return query;
        }

        /// <summary>
        /// Inner-joins the group commands of the right's access group for one command. With enable
        /// unset, both enabled and disabled rows join; true or false adds Enable = 1 or Enable = 0.
        /// </summary>
        private static void AddAccessGroupCommandsJoin(SelectQueryBuilder query, string accessGroupCommandsAlias, string xAccessRightsAlias, 
            int commandId, bool? enable = null)
        {
            var accessGroupCommandsJoinOn = query.AddJoin(SystemTables.AccessGroupCommands, accessGroupCommandsAlias, JoinType.Inner)
                .JoinWithNoLock()
                .On;

            //группы доступа учетных записей пользователя AND доступны команды
            accessGroupCommandsJoinOn.AddTermEquals(accessGroupCommandsAlias, Fields.AccessGroupCommands.GroupID, xAccessRightsAlias,
                Fields.xAccessRights.AccessGroupID);
            accessGroupCommandsJoinOn.AddTermEquals(accessGroupCommandsAlias, Fields.AccessGroupCommands.CommandID, commandId);
            if (enable.HasValue)
            {
                accessGroupCommandsJoinOn.AddTermEquals(accessGroupCommandsAlias, Fields.AccessGroupCommands.Enable, enable.Value ? 1 : 0);
            }
        }

        /// <summary>
        /// Adds an OR block named after the ActiveUsers CTE: rows for user 0 when users are
        /// unnarrowed, or rows whose UserID exists in the active-users CTE. Since that CTE is
        /// already narrowed to the requested ids, specific users keep only their own active rows.
        /// </summary>
        private static void AddActiveUsersExistsTerm(SelectQueryBuilder query, IEnumerable<int> userIds, string xAccessRightsAlias)
        {
            var database = query.Database;
            var databaseNaming = database.Naming;
            var activeUsersCteName = databaseNaming.GetFieldName(CteNames.ActiveUsers);

            //создание фильтров для пользователей.
            var usersWhereBlock = query.Where.AddBlock(LogicalOperatorType.Or, CteNames.ActiveUsers.EnumToString());

            // Here 0 also counts as "all users", so {0} admits user-0 rights.
            if (userIds is null || !userIds.Any() || userIds.Contains(_allUsers) || userIds.Contains(0))
            {
                usersWhereBlock.AddTerm(xAccessRightsAlias, Fields.xAccessRights.UserID, OperationType.Equal, 0);
            }

            var activeUsersExistsQuery = SelectQueryBuilder.Create(activeUsersCteName, string.Empty, database, isTemporaryTable: true)
                .AddValueField(1)
                .WithTerm(activeUsersCteName, _userIdAlias, OperationType.Equal, xAccessRightsAlias, Fields.xAccessRights.UserID);

            usersWhereBlock.AddOneOfExistsTerm(activeUsersExistsQuery);
        }

        /// <summary>
        /// Returns the shared real-name or temp-name array, building it on first use. The real-name
        /// array is built even when temp names are asked for. Callers receive the shared instance
        /// itself, so nothing may write into the returned array.
        /// </summary>
        private static string[] GetAccessRightsCacheFieldNames(DatabaseGateway database, bool isTemporaryTable)
        {
            var fieldsCount = _accessRightsCacheFields.Count;
            string[] cachedFieldNames;
            if (_accessRightsCacheFieldNames is null)
            {
                cachedFieldNames = new string[fieldsCount];
                int i = 0;
                foreach (Fields.AccessRightsCache cachedField in _accessRightsCacheFields)
                {
                    cachedFieldNames[i++] = GetAccessRightsCacheFieldName(database, cachedField, false);
                }
                _accessRightsCacheFieldNames = cachedFieldNames;
            }
            if (isTemporaryTable)
            {
                if (_accessRightsCacheTempTableFieldNames is null)
                {
                    cachedFieldNames = new string[fieldsCount];
                    int i = 0;
                    foreach (var cachedField in _accessRightsCacheFields)
                    {
                        cachedFieldNames[i++] = GetAccessRightsCacheFieldName(database, cachedField, true);
                    }
                    _accessRightsCacheTempTableFieldNames = cachedFieldNames;
                }
                cachedFieldNames = _accessRightsCacheTempTableFieldNames;
            }
            else
            {
                cachedFieldNames = _accessRightsCacheFieldNames;
            }
            return cachedFieldNames;
        }

        /// <summary>
        /// Real names come from the field enum through the database naming. Temp names come from
        /// "tt_" plus the enum's string form, through the same naming.
        /// </summary>
        private static string GetAccessRightsCacheFieldName(DatabaseGateway database, Fields.AccessRightsCache fieldNameEnum, bool isTemporaryTable)
        {
            var databaseNaming = database.Naming;
            return !isTemporaryTable ? databaseNaming.GetFieldName(fieldNameEnum) : databaseNaming.GetFieldName(_tempTablePrefix
                        + fieldNameEnum.EnumToString());
        }

        #endregion

        /// <summary>
        /// Order and count matter: the insert, join and group-by code addresses these twelve fields
        /// by index, and the real and temp arrays are paired by position.
        /// </summary>
        private static readonly IReadOnlyCollection<Fields.AccessRightsCache> _accessRightsCacheFields
            = new[] {
                    Fields.AccessRightsCache.arc_UserID,
                    Fields.AccessRightsCache.arc_CommandID,
                    Fields.AccessRightsCache.arc_Enabled,
                    Fields.AccessRightsCache.arc_ReferenceID,
                    Fields.AccessRightsCache.arc_s_AccessObjectID,
                    Fields.AccessRightsCache.arc_AccessDirection,
                    Fields.AccessRightsCache.arc_s_StageID,
                    Fields.AccessRightsCache.arc_s_AuthorID,
                    Fields.AccessRightsCache.arc_FromReferenceID,
                    Fields.AccessRightsCache.arc_FromObjectID,
                    Fields.AccessRightsCache.arc_StartDate,
                    Fields.AccessRightsCache.arc_EndDate
                };

        /// <summary>
        /// Configuration entry point; it sets only the precheck mode.
        /// </summary>
        internal static void SetConfiguration(ConfigurationManagerHelper configHelper)
        {
            SetAccessRightsCacheRefreshWithPrecheck(configHelper);
        }

        /// <summary>
        /// Reads the integer setting named after the property, defaulting to None, and clamps it to
        /// 0 through 15. For example, 20 becomes 15, -3 becomes 0, and 6 becomes Reference | Users.
        /// </summary>
        private static void SetAccessRightsCacheRefreshWithPrecheck(ConfigurationManagerHelper configHelper)
        {
            // 1 | 2 | 4 | 8 = 15, the largest valid mask.
            const AccessRightsCacheRefreshType everything = AccessRightsCacheRefreshType.ReferenceObjects | AccessRightsCacheRefreshType.Reference
                | AccessRightsCacheRefreshType.Users | AccessRightsCacheRefreshType.Full;
            var raw = configHelper.GetInt32Setting(nameof(AccessRightsCacheRefreshWithPrecheck),
                (int)AccessRightsCacheRefreshType.None);
            if (raw > (int)everything)
            {
                raw = (int)everything;
            }
            else if (raw < 0)
            {
                raw = 0;
            }
            AccessRightsCacheRefreshWithPrecheck = (AccessRightsCacheRefreshType)raw;
        }

        /// <summary>
        /// Distinct bit values, so a configured mask may enable any mix of call shapes and the
        /// subset test in CanExecuteRefreshObjectWithPrecheck works.
        /// </summary>
        [Flags]
        internal enum AccessRightsCacheRefreshType
        {
            None = 0,
            ReferenceObjects = 1,
            Reference = 2,
            Users = 4,
            Full = 8
        }

        private enum CteNames
        {
            /// <summary>
            /// Named through the database naming as the reference-group CTE, which the access
            /// selects query by PK and CheckAccess.
            /// </summary>
            ReferenceIds,
            /// <summary>
            /// Named as the active-users CTE; its string form also labels the user OR block in
            /// AddActiveUsersExistsTerm.
            /// </summary>
            ActiveUsers,
            BaseAccessRights,
            LinkedAccessRights,
            AccessFilter,
        }
    }
}
