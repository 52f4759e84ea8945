/*
 * Reads and rewrites the revision data of objects stored in one parameter group's table. Each row
 * carries a logical object guid that ties versions together, a revision name, and a StatementGuid
 * column; the update methods here set StatementGuid to NULL on the row that is the last revision
 * and to that revision's name on the object's other rows. The constructor loads the group and its
 * reference classes once and rejects groups without revision support, so every instance method
 * works against CurrentParameterGroup. UseObjectAsRevision and UpdateLastRevisionNames set that
 * marker, and NeedUpdateLastRevisionNames finds objects whose marker names a revision that no row
 * carries. GetRevisionsToRename and RenameRevisions carry a naming rule change through names and
 * markers, while static helpers resolve a class's naming rule through its base classes and read
 * that rule's first revision name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Each instance is bound to the single parameter group chosen at construction, and every query
    /// it builds targets that group's table.
    /// </summary>
    public class RevisionsGateway : Gateway
    {
        /// <summary>
        /// Fallback rule used by GetFirstRevisionName when the resolved rule guid has no row in the
        /// revision naming rules group.
        /// </summary>
        private static readonly Guid _defaultRevisionNamingRuleGuid = new Guid("fa985c24-7438-4f64-a3cb-970b21f283cb");
        /// <summary>
        /// Shared cache consulted by GetRevisionsToRename, so a table missing either revision
        /// column yields an empty list instead of a failing query.
        /// </summary>
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
        /// <summary>
        /// Logical name of the rules table column that holds a rule's first revision name; it goes
        /// through the database naming before it is used as a field.
        /// </summary>
        private const string _firstRevisionFieldName = "FirstRevisionName";

        /// <summary>
        /// Reuses the database and session of an existing gateway; the same loading and checks as
        /// the main constructor apply.
        /// </summary>
        public RevisionsGateway(Gateway gateway, int groupId)
            : this(gateway.Database, gateway.Session, groupId)
        {
        }

        public RevisionsGateway(DatabaseGateway database, ClientSessionData session, int groupId) : base(database, session)
        {
            // A missing group ends construction with a ParameterGroupNotFound fault that carries
            // the requested id.
            var parameterGroupGateway = new ParameterGroupsGateway(this);
            CurrentParameterGroup = parameterGroupGateway.GetParameterGroup(groupId, false, false, true);

            if (CurrentParameterGroup == null)
            {
                throw Fault.Build(FaultType.ParameterGroupNotFound, $"groupId = {groupId}", null);
            }

            // Rejecting groups without revision support here means no method below has to test
            // SupportsRevisions again.
            if (!CurrentParameterGroup.SupportsRevisions)
            {
                throw new InvalidOperationException(string.Format(Strings.Texts.ParameterGroupNotSupportRevisionsError, CurrentParameterGroup));
            }

            HierarchyGroup = parameterGroupGateway.GetHierarchyGroup(groupId, false);

            // Classes are read once and kept for the lifetime of the gateway, so classes added
            // later are not seen by GetClassesToRenameRevisions.
            var classesGateway = new ClassesGateway(this);
            Classes = classesGateway.GetReferenceClasses(CurrentParameterGroup.Key.Id, false, false).Classes;
        }

        public ParameterGroup CurrentParameterGroup { get; protected set; }
        public ParameterGroup HierarchyGroup { get; protected set; }
        private List<ClassObject> Classes { get; set; }

        /// <summary>
        /// Ties the row with objectId and objectVersion to a logical object under newRevisionName;
        /// when isLastRevision is true, that row also becomes the revision the object's other rows
        /// point to.
        /// </summary>
        public void UseObjectAsRevision(int objectId, int objectVersion, Guid logicalObjectGuid, string newRevisionName,
            bool isLastRevision)
        {
            // Null is rejected before any query runs, because the name is written into
            // RevisionName and, for a last revision, into the other rows' StatementGuid.
            if (newRevisionName == null)
                throw new ArgumentNullException("newRevisionName");

            UpdateObjectRevisionData(objectId, objectVersion, logicalObjectGuid, newRevisionName, isLastRevision);
        }

        /// <summary>
        /// Sets Actuality to 1 or 0 on every row with this Id, whatever its version, and returns
        /// true when at least one row changed; an unknown id gives false.
        /// </summary>
        public bool SetRevisionActuality(int objectId, bool isActualRevision)
        {
            var query = UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                .SetFieldValue(SystemFields.Actuality, isActualRevision ? 1 : 0)
                .WithTerm(SystemFields.Id, OperationType.Equal, objectId);

            return query.ExecuteNonQuery(true) > 0;
        }

        /// <summary>
        /// Returns, for each requested logical object, the distinct revision names of its saved
        /// rows.
        /// </summary>
        public Dictionary<Guid, List<string>> GetExistingRevisionsNames(List<Guid> logicalObjectGuids,
            bool actualVersionsOnly)
        {
            using (Database.CreateSession("GetExistingRevisionsNames"))
            {
                // Deleted rows, draft rows and rows with an empty revision name are left out, so
                // an object with no named revisions ends up with an empty list.
                var query = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                    .AddField(SystemFields.LogicalObjectGuid)
                    .AddField(SystemFields.RevisionName)
                    .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                    .WithTerm(SystemFields.Draft, OperationType.Equal, 0)
                    .WithTerm(SystemFields.RevisionName, OperationType.NotEqual, Database.ValuesManager.EmptyStringValue)
                    .WithOneOfTerm(SystemFields.LogicalObjectGuid, logicalObjectGuids);

                // The OR block keeps a row when it is the actual version or has a positive
                // workspace local status; for groups without desktop support, actualVersionsOnly
                // has no effect.
                if (actualVersionsOnly && CurrentParameterGroup.SupportsDesktop)
                {
                    var block = query.Where.AddBlock(LogicalOperatorType.Or);
                    block.AddTerm(SystemFields.ActualVersion, OperationType.Equal, 1);
                    block.AddTerm(SystemFields.WorkspaceLocalStatus, OperationType.GreaterThan, 0);
                }

                // Every requested guid is seeded with an empty list, so callers can index the
                // result without checks; TryAdd lets a duplicate guid in the input pass only once.
                var objectsRevisionsNames = new Dictionary<Guid, List<string>>(logicalObjectGuids.Count);
                foreach (var guid in logicalObjectGuids)
                {
                    objectsRevisionsNames.TryAdd(guid, new List<string>());
                }

                using (var dataReader = query.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var objectGuid = dataReader.GetGuid(0);
                        var revisionName = dataReader.GetString(1);
                        // The query limits rows to the requested guids, so this lookup finds a
                        // list seeded above.
                        var revisionsNames = objectsRevisionsNames[objectGuid];

                        // Several versions can share a revision name; Contains keeps each name
                        // once per object, in the order the reader first returns it.
                        if (!revisionsNames.Contains(revisionName))
                        {
                            revisionsNames.Add(revisionName);
                        }
                    }

                    return objectsRevisionsNames;
                }
            }
        }

        /// <summary>
        /// Returns the logical objects whose StatementGuid names a revision that no row of that
        /// object carries, meaning their last-revision marker points nowhere.
        /// </summary>
        public List<Guid> NeedUpdateLastRevisionNames(IReadOnlyCollection<Guid> logicalObjectGuids)
        {
            // Empty input returns at once, and a single guid uses the two scalar queries of
            // NeedUpdateLastRevisionName instead of the join.
            if (logicalObjectGuids.Count == 0)
                return new List<Guid>();

            if (logicalObjectGuids.Count == 1)
                return NeedUpdateLastRevisionName(logicalObjectGuids.First());

            var valuesManager = Database.ValuesManager;

            var statements = new Dictionary<Guid, string>(logicalObjectGuids.Count);

            using (Database.CreateSession("NeedUpdateLastRevisionNames"))
            {
                // First pass: collect one StatementGuid per object from rows where it is not NULL;
                // when rows of one object disagree, the last one read wins.
                var selectLastRevisionStatementQuery = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                    .AddFields(SystemFields.LogicalObjectGuid, SystemFields.StatementGuid)
                    .WithOneOfTerm(SystemFields.LogicalObjectGuid, logicalObjectGuids)
                    .WithTerm(SystemFields.StatementGuid, OperationType.IsNot.GetOperation(), valuesManager.NullValueString);

                using (var dataReader = selectLastRevisionStatementQuery.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var logicalObjectGuid = dataReader.GetGuid(0);
                        var statementGuid = dataReader.GetString(1);

                        if (string.IsNullOrEmpty(statementGuid))
                            continue;

                        statements[logicalObjectGuid] = statementGuid;
                    }
                }

                // No object has a marker, so none can be stale.
                if (statements.Count == 0)
                {
                    return new List<Guid>();
                }

                var alias = Alias(CurrentParameterGroup);

                var lastRevisionQuery = SelectQueryBuilder.Create(CurrentParameterGroup, alias, Database)
                    .AddField(alias, SystemFields.LogicalObjectGuid);

                // The collected pairs become an inline constant table aliased d, with
                // LogicalObjectGuid and StatementGuid columns and one row per pair, which is
                // joined against the group table.
                var revisionData = ConstantSelectQueryBuilder.Create("d", lastRevisionQuery.Database, statements.Count, true);

                foreach (var pair in statements)
                {
                    revisionData.SetFieldValue(SystemFields.LogicalObjectGuid, valuesManager.Escape(pair.Key));
                    revisionData.SetFieldValue(SystemFields.StatementGuid, valuesManager.Escape(pair.Value));
                }

                var join = lastRevisionQuery.AddJoinQuery(revisionData, "d", JoinType.Inner);

                // A joined row means the object has a row whose RevisionName equals its marker, so
                // its marker is valid. Example: markers {A: R2, B: R5}; A has a row named R2 and B
                // has none named R5, so A is removed and [B] is returned.
                join.On.AddTerm(alias, SystemFields.LogicalObjectGuid, OperationType.Equal, "d", SystemFields.LogicalObjectGuid);
                join.On.AddTerm(alias, SystemFields.RevisionName, OperationType.Equal, "d", SystemFields.StatementGuid);

                using (var logicalObjectGuidsDataReader = lastRevisionQuery.ExecuteReader())
                {
                    while (logicalObjectGuidsDataReader.Read())
                    {
                        var logicalObjectGuid = logicalObjectGuidsDataReader.GetGuid(0);

                        statements.Remove(logicalObjectGuid);
                    }
                }

                return statements.Keys.ToList();
            }
        }

        /// <summary>
        /// Single-object form of NeedUpdateLastRevisionNames: read one non-NULL StatementGuid, then
        /// count the object's rows whose RevisionName equals it.
        /// </summary>
        private List<Guid> NeedUpdateLastRevisionName(Guid logicalObjectGuid)
        {
            var valuesManager = Database.ValuesManager;

            var statementId = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                .AddField(SystemFields.StatementGuid)
                .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, valuesManager.Escape(logicalObjectGuid))
                .WithTerm(SystemFields.StatementGuid, OperationType.IsNot.GetOperation(), valuesManager.NullValueString)
                .ExecuteScalar<string>(true);

            // A missing or empty marker leaves nothing to validate.
            if (string.IsNullOrEmpty(statementId))
                return new List<Guid>();

            var selectRevisionQuery = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                .WithNoLock()
                .SetSelectMode(SelectMode.CountOnly)
                .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, valuesManager.Escape(logicalObjectGuid))
                .WithTerm(SystemFields.RevisionName, OperationType.Equal, valuesManager.Escape(statementId));

            // The count is read as a bool; a matching revision row means the marker is valid and
            // the result is empty, otherwise the list holds just this guid.
            var hasAnyRevision = selectRevisionQuery.ExecuteScalar<bool>(true);

            if (hasAnyRevision)
                return new List<Guid>();

            return new List<Guid> { logicalObjectGuid };
        }

        /// <summary>
        /// Moves each object's last-revision marker to the revision named in the dictionary; the
        /// updates for all objects run as one batch.
        /// </summary>
        public void UpdateLastRevisionNames(Dictionary<Guid, string> objectsLastRevisionNames)
        {
            var batch = new Batch(Database);

            foreach (var pair in objectsLastRevisionNames)
            {
                var objectGuid = pair.Key;
                var newLastRevisionName = pair.Value;

                // Rows of the chosen revision get a NULL StatementGuid, the same form
                // UpdateObjectRevisionData gives a last revision.
                batch.AddQuery(UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                    .SetFieldValue(SystemFields.StatementGuid, Database.ValuesManager.NullValueString)
                    .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, Database.ValuesManager.Escape(objectGuid))
                    .WithTerm(SystemFields.RevisionName, OperationType.Equal, Database.ValuesManager.Escape(newLastRevisionName)));

                // Every other row of the object gets StatementGuid set to the new name; the two
                // WithTermIf calls add a NotEqual term for a name and an IsNot term for null, so
                // exactly one condition on RevisionName is applied.
                batch.AddQuery(UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                    .SetFieldValue(SystemFields.StatementGuid, Database.ValuesManager.Escape(newLastRevisionName))
                    .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, Database.ValuesManager.Escape(objectGuid))
                    .WithTermIf(newLastRevisionName != null, SystemFields.RevisionName, OperationType.NotEqual,
                        Database.ValuesManager.Escape(newLastRevisionName))
                    .WithTermIf(newLastRevisionName == null, SystemFields.RevisionName, OperationType.IsNot,
                        Database.ValuesManager.Escape(newLastRevisionName))
                );
            }

            batch.Execute("UpdateLastRevisionNames");
        }

        /// <summary>
        /// Lists one entry per row of the affected classes, with the current name as
        /// OldRevisionName; NewRevisionName stays unset for the caller to fill before
        /// RenameRevisions.
        /// </summary>
        public List<RevisionNameChange> GetRevisionsToRename(int classId)
        {
            var result = new List<RevisionNameChange>();

            // When the table or either column does not exist, the empty list is returned instead
            // of running the query.
            if (!TableExistCache.Instance.CheckTableExists(Database, CurrentParameterGroup.TableName) ||
                !_columnsCache.CheckColumnExists(Database, CurrentParameterGroup.TableName, SystemFields.LogicalObjectGuid, true) ||
                !_columnsCache.CheckColumnExists(Database, CurrentParameterGroup.TableName, SystemFields.RevisionName, true))
            {
                return result;
            }

            using (Database.CreateSession("GetRevisionsToRename"))
            {
                // Only the class whose rule changed and the descendants that inherit its rule are
                // read.
                var classesToCheck = GetClassesToRenameRevisions(classId);

                var query = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                    .AddField(SystemFields.LogicalObjectGuid)
                    .AddField(SystemFields.RevisionName)
                    .WithOneOfTerm(SystemFields.ClassId, classesToCheck);

                using (var dataReader = query.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Several versions of one object give several entries with the same guid
                        // and possibly the same name.
                        result.Add(new RevisionNameChange
                        {
                            LogicalObjectGuid = dataReader.GetGuid(0),
                            OldRevisionName = dataReader.GetString(1)
                        });
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Walks the class tree below sourceClassId. The source class is always included; a
        /// descendant is included only when it has no naming rule of its own, because such a class
        /// inherits the rule that changed. The walk does not descend below classes with their own
        /// rule, because their children inherit that rule instead.
        /// </summary>
        private List<int> GetClassesToRenameRevisions(int sourceClassId)
        {
            var result = new List<int>();

            void CheckClassRevisionNamingRuleChanged(int classId)
            {
                // An id not found in Classes is not added itself, but the walk still continues to
                // classes whose BaseClassId equals it.
                var parentClass = Classes.FirstOrDefault(c => c.Key.Id == classId);

                if (parentClass != null)
                {
                    // Example: source A; its child B has no rule; B's child C has its own rule;
                    // C's child D. The result is [A, B], because C stops the walk and D is never
                    // checked.
                    if (classId == sourceClassId || !TryGetClassRevisionNamingRuleGuid(parentClass, out _))
                    {
                        result.Add(classId);
                    }
                    else
                    {
                        return;
                    }
                }

                foreach (var childClass in Classes.Where(c => c.BaseClassId == classId))
                {
                    CheckClassRevisionNamingRuleChanged(childClass.Key.Id);
                }
            }

            CheckClassRevisionNamingRuleChanged(sourceClassId);

            return result;
        }

        /// <summary>
        /// For each change with a new name, rewrites old to new in RevisionName, StatementGuid and
        /// FirstRevisionName of that object's rows, so markers and first-revision values keep
        /// matching the renamed rows. Changes with a null new name are skipped, and true is
        /// returned once the batch has run.
        /// </summary>
        public bool RenameRevisions(List<RevisionNameChange> revisionNamesChanges)
        {
            var batch = new Batch(Database);

            foreach (var change in revisionNamesChanges.Where(ch => ch.NewRevisionName != null))
            {
                batch.AddQuery(UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                    .SetFieldValue(SystemFields.RevisionName, Database.Escape(change.NewRevisionName))
                    .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, Database.Escape(change.LogicalObjectGuid))
                    .WithTerm(SystemFields.RevisionName, OperationType.Equal, Database.Escape(change.OldRevisionName)));

                batch.AddQuery(UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                    .SetFieldValue(SystemFields.StatementGuid, Database.Escape(change.NewRevisionName))
                    .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, Database.Escape(change.LogicalObjectGuid))
                    .WithTerm(SystemFields.StatementGuid, OperationType.Equal, Database.Escape(change.OldRevisionName)));

                batch.AddQuery(UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                    .SetFieldValue(SystemFields.FirstRevisionName, Database.Escape(change.NewRevisionName))
                    .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, Database.Escape(change.LogicalObjectGuid))
                    .WithTerm(SystemFields.FirstRevisionName, OperationType.Equal, Database.Escape(change.OldRevisionName)));
            }

            batch.Execute("RenameRevisions");

            return true;
        }

        /// <summary>
        /// Resolves the class's effective naming rule and returns that rule's first revision name,
        /// using a default gateway and session that are opened and disposed inside the call.
        /// </summary>
        public static string GetFirstRevisionName(ClassObject classObject)
        {
            using (var dbGateway = DatabaseGateway.CreateDefaultGateway(false))
            using (var session = dbGateway.CreateSession("GetFirstRevisionName"))
            {
                return GetFirstRevisionName(GetRevisionNamingRuleGuid(classObject, session.Database), dbGateway);
            }
        }

        /// <summary>
        /// Collects the group's own rule and every rule set directly in a class's attributes;
        /// inherited rules add nothing, and the same guid can appear more than once.
        /// </summary>
        public static List<Guid> GetAllReferenceRevisionNamingRules(Gateway gateway, ParameterGroup referenceGroup)
        {
            ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(referenceGroup);

            var result = new List<Guid>();

            if (referenceGroup.RevisionNamingRuleGuid != Guid.Empty)
            {
                result.Add(referenceGroup.RevisionNamingRuleGuid);
            }

            var classesGateway = new ClassesGateway(gateway);
            var allClasses = classesGateway.GetReferenceClasses(referenceGroup.Key.Id, false, false).Classes;

            foreach (var classObject in allClasses)
            {
                if (TryGetClassRevisionNamingRuleGuid(classObject, out var revisionNamingRuleGuid))
                {
                    result.Add(revisionNamingRuleGuid);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of reference groups with revision support whose own rule equals ruleGuid
        /// or which have classes naming it directly.
        /// </summary>
        public static List<int> CheckUsingRevisionNamingRule(DatabaseGateway database, ClientSessionData session,
            Guid ruleGuid)
        {
            var parameterGroupIds = new List<int>();
            var parameterGroupGateway = new ParameterGroupsGateway(database, session);
            var classesGateway = new ClassesGateway(database, session);

            var parameterGroups = parameterGroupGateway.GetAllParameterGroups(false, false, true)
                .Where(pg => pg.GroupType == ParameterGroupType.Reference && pg.SupportsRevisions);

            foreach (var pg in parameterGroups)
            {
                // A group-level match adds the id once and skips that group's classes.
                if (pg.RevisionNamingRuleGuid == ruleGuid)
                {
                    parameterGroupIds.Add(pg.Key.Id);
                    continue;
                }

                var allClasses = classesGateway.GetReferenceClasses(pg.Key.Id, false, false).Classes;

                // The loop does not stop at the first match, so a group with several classes
                // naming the rule appears once per such class.
                foreach (var classObject in allClasses)
                {
                    if (TryGetClassRevisionNamingRuleGuid(classObject, out var guid) && guid == ruleGuid)
                    {
                        parameterGroupIds.Add(pg.Key.Id);
                    }
                }
            }

            return parameterGroupIds;
        }

        /// <summary>
        /// Walks up the base-class chain until a class names a rule in its attributes; a class with
        /// BaseClassId 0 falls back to its parameter group's rule. Example: C and its base B have
        /// no rule, and B's base A has BaseClassId 0 and no rule, so A's group supplies the guid.
        /// </summary>
        private static Guid GetRevisionNamingRuleGuid(ClassObject classObject, DatabaseGateway dbGateway)
        {
            if (TryGetClassRevisionNamingRuleGuid(classObject, out var ruleGuid))
            {
                return ruleGuid;
            }

            if (classObject.BaseClassId == 0)
            {
                var parameterGroupGateway = new ParameterGroupsGateway(dbGateway, null);
                return parameterGroupGateway.GetParameterGroup(classObject.GroupId, true)
                    .RevisionNamingRuleGuid;
            }

            // Base classes come from ClassesCache rather than the instance list, so this static
            // path works without a RevisionsGateway instance.
            return GetRevisionNamingRuleGuid(ClassesCache.GetOrAdd(classObject.BaseClassId), dbGateway);
        }

        /// <summary>
        /// The rule is the text between RevisionNamingRule tags in the class attributes, and it
        /// must parse as a Guid.
        /// </summary>
        private static bool TryGetClassRevisionNamingRuleGuid(ClassObject classObject, out Guid ruleGuid)
        {
            ruleGuid = Guid.Empty;

            if (string.IsNullOrEmpty(classObject.Attributes))
                return false;

            // With no match, or with captured text that is not a Guid, the method returns false.
            var match = new Regex("<RevisionNamingRule>(.*)</RevisionNamingRule>").Match(classObject.Attributes);

            if (match.Success && Guid.TryParse(match.Groups[1].Value, out ruleGuid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the revision naming rules group does not exist, string.Empty is returned.
        /// </summary>
        private static string GetFirstRevisionName(Guid revisionNamingRuleGuid, DatabaseGateway dbGateway)
        {
            var parameterGroup = new ParameterGroupsGateway(dbGateway, null)
                .GetParameterGroup(SystemParameterGroups.RevisionNamingRules, true);

            if (parameterGroup == null)
            {
                return string.Empty;
            }

            // A rule guid with no row in the rules group is replaced by the default rule, so a
            // class pointing at a rule that is not stored still gets a first name.
            var ruleGuid = SelectQueryBuilder.Create(parameterGroup, dbGateway)
                .SetSelectMode(SelectMode.CountOnly)
                .WithTerm(SystemFields.Guid, OperationType.Equal, dbGateway.Escape(revisionNamingRuleGuid))
                .ExecuteScalar<bool>(false)
                ? revisionNamingRuleGuid
                : _defaultRevisionNamingRuleGuid;

            // Reads the first-revision-name column from the first row that has the chosen guid.
            return SelectQueryBuilder.Create(parameterGroup, dbGateway)
                .SetTop(1)
                .AddField(dbGateway.Naming.GetFieldName(_firstRevisionFieldName))
                .WithTerm(SystemFields.Guid, OperationType.Equal, dbGateway.Escape(ruleGuid))
                .ExecuteScalar<string>(false);
        }

        /// <summary>
        /// Everything runs in one session that is committed at the end, so the update of the other
        /// rows and the update of this row are committed together.
        /// </summary>
        private void UpdateObjectRevisionData(int objectId, int objectVersion, Guid logicalObjectGuid,
            string newRevisionName, bool isLastRevision)
        {
            using (var session = Database.CreateSession("UseObjectAsRevision"))
            {
                var primaryKeyField = SystemFields.PrimaryKey;

                // The row is found by Id and Version and then addressed by its primary key, so
                // only that version is changed.
                var primaryKeyValue = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                    .AddField(primaryKeyField)
                    .WithTerm(SystemFields.Id, OperationType.Equal, objectId)
                    .WithTerm(SystemFields.Version, OperationType.Equal, objectVersion)
                    .ExecuteInt(false);

                var updateQuery =
                    UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                        .SetFieldValue(SystemFields.LogicalObjectGuid, Database.ValuesManager.Escape(logicalObjectGuid))
                        .SetFieldValue(SystemFields.RevisionName, Database.ValuesManager.Escape(newRevisionName))
                        .WithTerm(primaryKeyField, OperationType.Equal, primaryKeyValue);

                // For the last revision, this row's StatementGuid becomes NULL and every other row
                // of the logical object is pointed at the new name; the other-rows update runs
                // before this row's own update.
                if (isLastRevision)
                {
                    updateQuery.SetFieldValue(SystemFields.StatementGuid, Database.ValuesManager.NullValueString);
                    var statementIdUpdateQuery =
                        UpdateQueryBuilder.Create(CurrentParameterGroup, Database)
                            .SetFieldValue(SystemFields.StatementGuid,
                                Database.ValuesManager.Escape(newRevisionName))
                            .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal,
                                Database.ValuesManager.Escape(logicalObjectGuid))
                            .WithTerm(primaryKeyField, OperationType.NotEqual, primaryKeyValue);

                    statementIdUpdateQuery.ExecuteNonQuery(false);
                }
                else
                {
                    // Otherwise the row copies the marker already held by a row of the object
                    // whose StatementGuid is not empty, so it points at the existing last
                    // revision.
                    var currentRevision = SelectQueryBuilder.Create(CurrentParameterGroup, Database)
                        .AddField(SystemFields.StatementGuid)
                        .WithTerm(SystemFields.LogicalObjectGuid, OperationType.Equal, Database.ValuesManager.Escape(logicalObjectGuid))
                        .WithTerm(SystemFields.StatementGuid, OperationType.NotEqual, Database.ValuesManager.Escape(string.Empty))
                        .SetTop(1)
                        .ExecuteScalar<string>(false);

                    updateQuery.SetFieldValue(SystemFields.StatementGuid,
                        Database.ValuesManager.Escape(currentRevision));
                }

                updateQuery.ExecuteNonQuery(false);
                session.Commit();
            }
        }
    }
}
