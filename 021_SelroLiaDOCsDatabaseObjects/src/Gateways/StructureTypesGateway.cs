/*
 * Keeps track of which structure types each nomenclature hierarchy link belongs to, as rows of
 * link id and structure type id in the UsingInStructures table. It also imports hierarchy links
 * from a parent structure into a source structure. The constructor resolves the nomenclature
 * hierarchy gateway and the structure types group, and every other method builds on those two.
 * Each write opens a transactional session, checks edit rights on the structure types it touches,
 * runs its delete or insert queries and then commits, so a denied check leaves nothing written.
 * Importing runs in three steps: ImportFromParentStructure calls GetLinksIdsToImport to find the
 * links with a recursive query, then ConvertLinksForStructure copies and saves them, then
 * instances are processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Database access for structure types. Most queries go through the database and session passed
    /// to the constructor.
    /// </summary>
    public class StructureTypesGateway : Gateway
    {
        /// <summary>
        /// Boolean column on the structure types table. For links inside a design context, only
        /// structure types with this flag set are access-checked.
        /// </summary>
        private const string _shareAccessForAllContextsField = "ShareAccessForAllContexts";
        /// <summary>
        /// Boolean column that marks the default structure type; GetDefaultStructureTypeId filters
        /// on it.
        /// </summary>
        private const string _isDefaultStructureFieldName = "IsDefault";

        /// <summary>
        /// Table alias for the structure types table in the cached query of
        /// GetStructureTypesWithAccessesInContexts.
        /// </summary>
        private const string _structureTypesAlias = "st";

        /// <summary>
        /// Names for the recursive CTE, the outer query that reads it, and the CTE's self-join in
        /// GetLinksIdsToImport; each is wrapped by Field before use.
        /// </summary>
        private const string _findImportedLinksCteAlias = "FindImportedLinksCte";
        private const string _getLinksIdsToImportQueryAlias = "GetLinksIdsToImportQuery";
        private const string _originalLinkCheckJoinAlias = "originCheck_FindImportedLinksCte";

        /// <summary>
        /// Builds a gateway on the same database gateway and session as an existing one.
        /// </summary>
        public StructureTypesGateway(Gateway gateway)
            : this(gateway.Database, gateway.Session)
        {
        }

        /// <summary>
        /// Resolution order matters: the nomenclature group comes first, and its hierarchy group's
        /// key is then used to load the link groups.
        /// </summary>
        public StructureTypesGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
            var parameterGroupGateway = new ParameterGroupsGateway(database, session);
            NomenclatureReferenceGateway
                = new ComplexHierarchyReferenceGateway(
                    parameterGroupGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true),
                    Database,
                    Session);

            // Loads the whole child tree of parameter groups under the nomenclature hierarchy
            // group and flattens it through GetLinks.
            NomenclatureLinkGroups = parameterGroupGateway.GetParameterGroupTree(NomenclatureReferenceGateway.HierarchyGroup.Key.Guid, LoadChildParameterGroupsMode.All, false).GetLinks();

            StructureTypesGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true);
            // Assigned last, after the other properties are set, because it is given this gateway.
            ApplicabilityGateway = new ApplicabilityGateway(this);
        }

        public ComplexHierarchyReferenceGateway NomenclatureReferenceGateway { get; }

        private List<ParameterGroup> NomenclatureLinkGroups { get; set; }

        public ParameterGroup StructureTypesGroup { get; }

        private ApplicabilityGateway ApplicabilityGateway { get; set; }

        /// <summary>
        /// Returns the Id of the structure type row whose IsDefault column equals the database's
        /// true value.
        /// </summary>
        public int GetDefaultStructureTypeId()
        {
            return SelectQueryBuilder.Create(Table(StructureTypesGroup.TableName), Database)
                .AddField(SystemFields.Id)
                .WithTerm(
                    Field(_isDefaultStructureFieldName),
                    OperationType.Equal,
                    Database.ValuesManager.TrueValueString)
                .ExecuteInt();
        }

        /// <summary>
        /// Only new links, with Id 0 and no structure type (StructureTypeId 0), get the default.
        /// The default-type query runs only when at least one such link exists. Example: of links
        /// (Id 0, type 0), (Id 0, type 5) and (Id 7, type 0), only the first is set.
        /// </summary>
        public void SetDefaultStructureTypeIfEmpty(List<HierarchyLinkData> hierarchyLinks)
        {
            // A deferred query: the emptiness check and the loop below each run the filter over
            // the list.
            IEnumerable<HierarchyLinkData> links = hierarchyLinks
                .Where(l => l.Id == 0 && l.StructureTypeId == 0);

            if (links.IsNullOrEmpty())
            {
                return;
            }

            int defaultStructureTypeId = GetDefaultStructureTypeId();

            foreach (HierarchyLinkData link in links)
            {
                link.StructureTypeId = defaultStructureTypeId;
            }
        }

        /// <summary>
        /// Same rule as the list overload, but "new" is judged by the object's Key.Id instead of
        /// its Id.
        /// </summary>
        public void SetDefaultStructureTypeIfEmpty(ReferenceDataObjectCollection objects)
        {
            IEnumerable<ReferenceDataObject> links = objects
                .Where(l => l.Key.Id == 0 && l.StructureTypeId == 0);

            if (links.IsNullOrEmpty())
            {
                return;
            }

            int defaultStructureTypeId = GetDefaultStructureTypeId();

            foreach (ReferenceDataObject link in links)
            {
                link.StructureTypeId = defaultStructureTypeId;
            }
        }

        /// <summary>
        /// Returns the distinct structure type ids stored for one link, or an empty list when the
        /// link has no rows.
        /// </summary>
        public List<int> GetStructureTypes(int nomenclatureLinkId)
        {
            return SelectQueryBuilder.Create(SystemTables.UsingInStructures, Database)
                .SetQueryName("{FAA3895C-B096-4F88-BE28-2B1E0EDDAC2D}")
                .AddField(Fields.UsingInStructures.StructureTypeId)
                .WithTerm(Fields.UsingInStructures.NomenclatureLinkId, OperationType.Equal, nomenclatureLinkId)
                .Distinct(true)
                .ExecuteList<int>();
        }

        /// <summary>
        /// Batch form: one query for all given links. A link with no rows gets no key in the
        /// result, so callers must use TryGetValue. The lists are not de-duplicated.
        /// </summary>
        public Dictionary<int, List<int>> GetStructureTypes(IReadOnlyCollection<int> nomenclatureLinkIds)
        {
            var dictionary = new Dictionary<int, List<int>>();

            // The read runs inside a transactional session. The session is disposed without Commit
            // once the dictionary is built.
            using (Database.CreateSession("GetStructureTypes", useTransaction: true, isolationLevel: IsolationLevel.Unspecified))
            using (var reader = SelectQueryBuilder.Create(SystemTables.UsingInStructures, Database)
                                .AddField(Fields.UsingInStructures.NomenclatureLinkId)
                                .AddField(Fields.UsingInStructures.StructureTypeId)
                                .WithOneOfTerm(Fields.UsingInStructures.NomenclatureLinkId, nomenclatureLinkIds)
                                .ExecuteReader())
            {
                while (reader.Read())
                {
                    int nomenclatureLinkId = reader.GetInt32(0);
                    int structureTypeId = reader.GetInt32(1);

                    // Creates the list for a link the first time one of its rows is seen, then
                    // appends to it.
                    dictionary.GetOrAdd(nomenclatureLinkId, () => new List<int>())
                              .Add(structureTypeId);
                }

                return dictionary;
            }
        }

        /// <summary>
        /// Adds one structure type to a link. If the access check throws, the session is disposed
        /// before Commit and nothing is inserted. It either returns true or throws.
        /// </summary>
        public bool AddStructureType(int nomenclatureLinkId, int structureTypeId)
        {
            using (DatabaseSession session = Database.CreateSession("AddStructureType", useTransaction: true, isolationLevel: IsolationLevel.Unspecified))
            {
                // Must run before the insert so a denied user never causes a write.
                ValidateStructureTypesAccess(nomenclatureLinkId, new[] { structureTypeId });

                var query = InsertQueryBuilder.Create(SystemTables.UsingInStructures, Database)
                                          .SetFieldValue(Fields.UsingInStructures.StructureTypeId, structureTypeId)
                                          .SetFieldValue(Fields.UsingInStructures.NomenclatureLinkId, nomenclatureLinkId);

                query.ExecuteNonQuery();

                // After the change, refreshes the structure conflicts of the link's substitutes,
                // inside the same transaction.
                UpdateLinksWriter.UpdateConflictsForSubstitutes(NomenclatureReferenceGateway,
                    new[] { nomenclatureLinkId },
                    ConflictWithOriginal.Structures);

                session.Commit();
                return true;
            }
        }

        /// <summary>
        /// Removes one structure type from a link. It follows the same order as AddStructureType:
        /// access check, delete, then refresh substitute conflicts, all in one transaction.
        /// </summary>
        public bool RemoveStructureType(int nomenclatureLinkId, int structureTypeId)
        {
            using (DatabaseSession session = Database.CreateSession("RemoveStructureType", useTransaction: true, isolationLevel: IsolationLevel.Unspecified))
            {
                ValidateStructureTypesAccess(nomenclatureLinkId, new[] { structureTypeId });

                DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.UsingInStructures, Database)
                                          .WithTerm(Fields.UsingInStructures.StructureTypeId, OperationType.Equal, structureTypeId)
                                          .WithTerm(Fields.UsingInStructures.NomenclatureLinkId, OperationType.Equal, nomenclatureLinkId);

                query.ExecuteNonQuery();

                UpdateLinksWriter.UpdateConflictsForSubstitutes(NomenclatureReferenceGateway,
                    new[] { nomenclatureLinkId },
                    ConflictWithOriginal.Structures);

                session.Commit();
                return true;
            }
        }

        /// <summary>
        /// Replaces a link's structure types with the given set. Only added or removed types are
        /// access-checked; types kept unchanged are not. Example: saved {1,2} and requested {2,3}
        /// give insert {3} and remove {1}, so types 1 and 3 are checked. Then every row of the link
        /// is deleted and rows for 2 and 3 are inserted.
        /// </summary>
        public bool SetStructureTypes(int nomenclatureLinkId, IReadOnlyCollection<int> structureTypeIds)
        {
            // Read before the session opens. The Except and Union below are deferred and are
            // evaluated during validation against this list.
            List<int> savedStructureTypeIds = GetStructureTypes(nomenclatureLinkId);

            IEnumerable<int> insertStructureTypeIds = structureTypeIds.Except(savedStructureTypeIds);
            IEnumerable<int> removeStructureTypeIds = savedStructureTypeIds.Except(structureTypeIds);

            IEnumerable<int> changedStructureTypeIds = insertStructureTypeIds.Union(removeStructureTypeIds);

            using (DatabaseSession session = Database.CreateSession("SetStructureTypes", useTransaction: true, isolationLevel: IsolationLevel.Unspecified))
            {
                ValidateStructureTypesAccess(nomenclatureLinkId, changedStructureTypeIds);

                // Deletes all rows of the link rather than only the removed ones. The insert below
                // then writes back every requested type, including unchanged ones.
                DeleteQueryBuilder.Create(SystemTables.UsingInStructures, Database).WithTerm(Fields.UsingInStructures.NomenclatureLinkId, OperationType.Equal, nomenclatureLinkId).ExecuteNonQuery();

                var insertQuery = new InsertMultipleRowsQueryBuilder(SystemTables.UsingInStructures, Database);
                insertQuery.AddField<Fields.UsingInStructures>(Fields.UsingInStructures.StructureTypeId);
                insertQuery.AddField<Fields.UsingInStructures>(Fields.UsingInStructures.NomenclatureLinkId);

                // Each row holds values in the order the two fields were added: structure type
                // first, then link id.
                structureTypeIds.ForEach(st =>
                {
                    insertQuery.AddRow(new object[] { st, nomenclatureLinkId });
                });

                insertQuery.ExecuteNonQuery();

                session.Commit();
                return true;
            }
        }

        /// <summary>
        /// Applies explicit additions and removals, checking access on their union. Example: adding
        /// {4} and removing {1} checks types 4 and 1, deletes the row for 1 and inserts a row for
        /// 4.
        /// </summary>
        public bool UpdateStructureTypes(int nomenclatureLinkId, IReadOnlyCollection<int> addingStructureTypeIds, IReadOnlyCollection<int> removingStructureTypeIds)
        {
            GetStructureTypes(nomenclatureLinkId);

            IEnumerable<int> changedStructureIds = addingStructureTypeIds
                .Union(removingStructureTypeIds);

            using (DatabaseSession session = Database.CreateSession("RemoveStructureType", useTransaction: true, isolationLevel: IsolationLevel.Unspecified))
            {
                ValidateStructureTypesAccess(nomenclatureLinkId, changedStructureIds);

                // Deletes only the rows of this link whose structure type is in the removing set.
                DeleteQueryBuilder.Create(SystemTables.UsingInStructures, Database)
                    .WithTerm(Fields.UsingInStructures.NomenclatureLinkId, OperationType.Equal, nomenclatureLinkId)
                    .WithOneOfTerm(Fields.UsingInStructures.StructureTypeId, removingStructureTypeIds)
                    .ExecuteNonQuery();

                InsertMultipleRowsQueryBuilder insertQuery = new InsertMultipleRowsQueryBuilder(SystemTables.UsingInStructures, Database);
                insertQuery.AddField<Fields.UsingInStructures>(Fields.UsingInStructures.StructureTypeId);
                insertQuery.AddField<Fields.UsingInStructures>(Fields.UsingInStructures.NomenclatureLinkId);

                addingStructureTypeIds.ForEach(st =>
                {
                    insertQuery.AddRow(new object[] { st, nomenclatureLinkId });
                });

                insertQuery.ExecuteNonQuery();

                session.Commit();
                return true;
            }
        }

        /// <summary>
        /// Returns an unexecuted delete covering every row of the given links, so a caller can run
        /// it inside its own transaction.
        /// </summary>
        public DeleteQueryBuilder CreateDeleteStructureTypesQuery(IReadOnlyCollection<int> nomenclatureLinkIds)
        {
            var query = DeleteQueryBuilder.Create(SystemTables.UsingInStructures, Database)
                                     .WithOneOfTerm(Fields.UsingInStructures.NomenclatureLinkId, nomenclatureLinkIds);

            return query;
        }

        /// <summary>
        /// Runs that delete in a session of its own and commits it.
        /// </summary>
        public void DeleteStructureTypes(IReadOnlyCollection<int> nomenclatureLinkIds)
        {
            using (DatabaseSession session = Database.CreateSession("DeleteStructureTypes", useTransaction: true, isolationLevel: IsolationLevel.Unspecified))
            {
                var query = CreateDeleteStructureTypesQuery(nomenclatureLinkIds);
                query.ExecuteNonQuery();

                session.Commit();
            }
        }

        /// <summary>
        /// Loads the stored link by id so that its SkipStructureTypesAccess flag and
        /// DesignContextId come from the database, not from the caller.
        /// </summary>
        private void ValidateStructureTypesAccess(int nomenclatureLinkId, IEnumerable<int> structureTypesToValidate)
        {
            var link = new HierarchyLinkData() { Id = nomenclatureLinkId };
            link = NomenclatureReferenceGateway.GetLinks(new List<HierarchyLinkData> { link }, true).FirstOrDefault();

            ValidateStructureTypesAccess(link, structureTypesToValidate);
        }

        /// <summary>
        /// A link marked to skip access passes at once. For a link in a design context
        /// (DesignContextId &gt; 0), the list is narrowed to types flagged
        /// ShareAccessForAllContexts. Example: checking {1,2,3} in context 5 with only type 2
        /// flagged checks type 2 alone.
        /// </summary>
        private void ValidateStructureTypesAccess(HierarchyLinkData link, IEnumerable<int> structureTypesToValidate)
        {
            if (link.SkipStructureTypesAccess)
            {
                return;
            }

            if (link.DesignContextId > 0)
            {
                structureTypesToValidate = GetStructureTypesWithAccessesInContexts(structureTypesToValidate);
            }

            ValidateStructureTypesAccessCore(structureTypesToValidate);
        }

        /// <summary>
        /// Here the caller chooses whether the design-context narrowing applies, instead of it
        /// being read from a link.
        /// </summary>
        internal void ValidateStructureTypesAccess(ICollection<int> structureTypes, bool checkDesignContext)
        {
            ICollection<int> toCheck = structureTypes;

            if (checkDesignContext)
            {
                toCheck = GetStructureTypesWithAccessesInContexts(structureTypes);
            }

            ValidateStructureTypesAccessCore(toCheck);
        }

        /// <summary>
        /// Checks the structure types already stored for each link, not new ones. Links that skip
        /// access are left out of the single batch query. Links with no stored types have no
        /// dictionary entry and are passed over.
        /// </summary>
        internal void ValidateStructureTypesAccess(ICollection<HierarchyLinkData> links)
        {
            IEnumerable<HierarchyLinkData> toValidate = links
                .Where(l => !l.SkipStructureTypesAccess);

            Dictionary<int, List<int>> structures = GetStructureTypes(
                toValidate
                .Select(l => l.Id)
                .ToList());

            foreach (HierarchyLinkData link in toValidate)
            {
                if (structures.TryGetValue(link.Id, out List<int> linkStructureTypes))
                {
                    if (link.DesignContextId > 0)
                    {
                        // Narrows each link's list separately, because the design context can
                        // differ from link to link.
                        linkStructureTypes = GetStructureTypesWithAccessesInContexts(linkStructureTypes);
                    }

                    ValidateStructureTypesAccessCore(linkStructureTypes);
                }
            }
        }

        /// <summary>
        /// Checks the ObjectEdit command for each type, treated as an object of the structure types
        /// group. At the first denied type it writes an access-denied log record with user, host,
        /// group and type, then throws. Types after that one are not checked. Empty input checks
        /// nothing.
        /// </summary>
        private void ValidateStructureTypesAccessCore(IEnumerable<int> structureTypesToValidate)
        {
            foreach (int structureType in structureTypesToValidate)
            {
                if (!NomenclatureReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit,
                    StructureTypesGroup.Key.Id,
                    structureType,
                    out _))
                {
                    var accessesLogRecord = new AccessesLogRecord(
                        AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied,
                        Session.UserId,
                        Session.HostId,
                        StructureTypesGroup.Key.Guid,
                        structureType);

                    var writer = new WriterAccessesLogRecord();
                    writer.WriteLogRecord(accessesLogRecord);

                    // The message names the structure type id and the structure types group
                    // caption.
                    string errorMessage = string.Format(Strings.Texts.NoRightsToEditObject, structureType, StructureTypesGroup.Caption);

                    throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, errorMessage, errorMessage, null, false);
                }
            }
        }

        /// <summary>
        /// Cached ids of the structure types flagged ShareAccessForAllContexts. It is loaded on
        /// first use and kept for the life of this gateway instance, so flag changes made later are
        /// not seen by that instance.
        /// </summary>
        private List<int> _structureTypesWithAccessesInContexts;

        /// <summary>
        /// Returns the input ids that appear in the cache, keeping their order. The cache query
        /// takes only actual, non-deleted versions whose flag is true.
        /// </summary>
        private List<int> GetStructureTypesWithAccessesInContexts(IEnumerable<int> structureTypesToValidate)
        {
            if (_structureTypesWithAccessesInContexts == null)
            {
                _structureTypesWithAccessesInContexts = SelectQueryBuilder.Create(StructureTypesGroup, _structureTypesAlias, Database)
                    .AddField(_structureTypesAlias, SystemFields.Id)
                    .WithTerm(
                        _structureTypesAlias,
                        _shareAccessForAllContextsField,
                        OperationType.Equal,
                        Database.ValuesManager.TrueValueString)
                    .WithTerm(
                        _structureTypesAlias,
                        SystemFields.ActualVersion,
                        OperationType.Equal,
                        1)
                    .WithTerm(
                        _structureTypesAlias,
                        SystemFields.Deleted,
                        OperationType.Equal,
                        0)
                    .Distinct(true)
                .ExecuteList<int>();
            }

            // List.Contains is a linear scan, so the cost grows with input size times cache size.
            return structureTypesToValidate.Where(_structureTypesWithAccessesInContexts.Contains).ToList();
        }

        /// <summary>
        /// Returns the ids of structure types whose parent-structure field holds the empty GUID.
        /// Throws InvalidOperationException when the structure types group has no parameter with
        /// that field's GUID.
        /// </summary>
        public List<int> GetStructureTypeIdsWithoutParent()
        {
            ParameterGroupsGateway parameterGroupGateway = new ParameterGroupsGateway(this);

            ParameterGroup structuresGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true, true, true, true);

            ParameterInfo field = structuresGroup.Parameters
                .FirstOrDefault(x => x.Key.Guid == SystemStructureTypesReferenceFields.ParentStructureGuid) ?? throw new InvalidOperationException(nameof(GetStructureTypeIdsWithoutParent));

            SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(structuresGroup, Database).AddField(SystemFields.Id);

            // The empty GUID is escaped through the query builder so that it matches how the
            // column is stored.
            queryBuilder.WithTerm(Field(field.FieldName), OperationType.Equal, ValuesToEscapedConverter.EscapeGuid(queryBuilder, Guid.Empty));

            return queryBuilder.Get<List<int>>();
        }

        /// <summary>
        /// Imports into the source structure the links under objectsIds that exist in the parent
        /// structure but not yet in the source. Instance processing runs whether or not any links
        /// were found. Throws InvalidOperationException when the hierarchy group cannot be found.
        /// </summary>
        public void ImportFromParentStructure(
            int hierarchyGroupId,
            IReadOnlyCollection<int> objectsIds,
            int sourceStructureId,
            int parentStructureId,
            int designContextId)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, Session);

            var hierarchyGroup = parameterGroupsGateway.GetParameterGroup(hierarchyGroupId, true)
                ?? throw new InvalidOperationException();

            var masterGroup = parameterGroupsGateway.GetParameterGroup(hierarchyGroup.MasterGroupId, true);

            IEnumerable<int> linksIdToImport = GetLinksIdsToImport(
                hierarchyGroup,
                masterGroup,
                objectsIds,
                sourceStructureId,
                parentStructureId,
                designContextId);

            // With nothing to import, only instance processing is done.
            if (linksIdToImport.IsNullOrEmpty())
            {
                if (masterGroup.SupportsObjectsInstances)
                {
                    var instancesGateway = new InstancesGateway(masterGroup, this);
                    instancesGateway.ProcessImportFromParentStructure(sourceStructureId, objectsIds);
                }

                return;
            }

            // Copies must be saved before instances are processed, so that the processing works on
            // the completed structure.
            ConvertLinksForStructure(masterGroup, hierarchyGroup, sourceStructureId, linksIdToImport, designContextId);

            if (masterGroup.SupportsObjectsInstances)
            {
                var instancesGateway = new InstancesGateway(masterGroup, this);
                instancesGateway.ProcessImportFromParentStructure(sourceStructureId, objectsIds);
            }
        }

        /// <summary>
        /// Builds one query with a recursive CTE. The first branch takes hierarchy rows of the
        /// parent structure whose TreeParent is one of objectsIds. The second branch repeats the
        /// same filters on rows whose TreeParent equals the Ref_s_ObjectID of a row already found,
        /// which walks down the whole subtree. The outer query returns Ref_s_HierarchyLinkID, minus
        /// links already present in the source structure.
        /// </summary>
        public IEnumerable<int> GetLinksIdsToImport(
            ParameterGroup hierarchyGroup,
            ParameterGroup masterGroup,
            IReadOnlyCollection<int> objectsIds,
            int sourceStructureId,
            int parentStructureId,
            int designContextId)
        {
            string findImportedLinksCte = Field(_findImportedLinksCteAlias);
            string getLinksIdsToImportQuery = Field(_getLinksIdsToImportQueryAlias);

            string hierarchyGroupAlias = Alias(hierarchyGroup);

            // Filters shared by both CTE branches: the row must be in the parent structure; with
            // design contexts, either it is an original (context 0) not deleted in
            // designContextId, or it is a row of designContextId that is not deleted there; with
            // activity dates, its finish date must be today or later.
            void AddSearchHierarchyLinksTerms(TermBlock termBlock)
            {
                termBlock.AddTerm(hierarchyGroupAlias, SystemFields.StructureTypeId, OperationType.Equal, parentStructureId);

                if (hierarchyGroup.SupportsDesignContexts)
                {
                    TermBlock designContextTermsBlock = termBlock.AddBlock(LogicalOperatorType.Or, "DesignContextTermsBlock");

                    TermBlock originalDesigneContextTermsBlock = designContextTermsBlock.AddBlock(LogicalOperatorType.And, "OriginalDesignContextTermsBlock");
                    originalDesigneContextTermsBlock.AddTerm(hierarchyGroupAlias, SystemFields.ObjectDesignContext, OperationType.Equal, 0);

                    if (designContextId > 0)
                    {
                        // A separate alias lets the inner subquery refer to the outer row, which
                        // keeps the alias hierarchyGroupAlias.
                        string checkExistingDesignContextInnerTableAlias = $"Inner_{hierarchyGroupAlias}";

                        SelectQueryBuilder checkExistingDesignContextQuery = SelectQueryBuilder
                            .Create(hierarchyGroup, checkExistingDesignContextInnerTableAlias, Database)
                            .AddValueField(1)
                            .WithTerm(checkExistingDesignContextInnerTableAlias, SystemFields.OriginalObjectId, OperationType.Equal, hierarchyGroupAlias, SystemFields.HierarchyLinkId)
                            .WithTerm(checkExistingDesignContextInnerTableAlias, SystemFields.ObjectDesignContext, OperationType.Equal, designContextId)
                            .WithTerm(checkExistingDesignContextInnerTableAlias, SystemFields.DeletedInDesignContext, OperationType.NotEqual, 0);

                        // Attached as a not-exists condition: an original is dropped when a row in
                        // designContextId that points to it through OriginalObjectId is marked
                        // deleted there.
                        originalDesigneContextTermsBlock.AddOneOfNotExistsTerm(checkExistingDesignContextQuery);

                        TermBlock notDefaultDesigneContextTermsBlock = designContextTermsBlock.AddBlock(LogicalOperatorType.And, "NotDefaultDesignContextTermsBlock");
                        notDefaultDesigneContextTermsBlock.AddTerm(hierarchyGroupAlias, SystemFields.ObjectDesignContext, OperationType.Equal, designContextId);
                        notDefaultDesigneContextTermsBlock.AddTerm(hierarchyGroupAlias, SystemFields.DeletedInDesignContext, OperationType.Equal, 0);
                    }
                }

                if (hierarchyGroup.SupportsActivityDates)
                {
                    termBlock.AddTerm(hierarchyGroupAlias, SystemFields.ActivityFinishDate, OperationType.GreaterThanOrEqual, Database.Escape(DateTime.Today));
                }
            }

            // When design contexts are supported, each branch also returns OriginalObjectId, so
            // the CTE gets a fourth column.
            var originalDesignContextUsed = hierarchyGroup.SupportsDesignContexts;

            // Name of the CTE that AddGetDesignContextHierarchyCte fills with the design context
            // hierarchy.
            string designContextTree = Table("DesignContextTree", true);

            SelectQueryBuilder searchStructureLinksToImportQueryTemplate = SelectQueryBuilder.Create(hierarchyGroup, hierarchyGroupAlias, Database)
                    .AddField(hierarchyGroupAlias, SystemFields.Id)
                    .AddField(hierarchyGroupAlias, SystemFields.TreeParent)
                    .AddField(hierarchyGroupAlias, SystemFields.HierarchyLinkId)
                    .AddFieldIf(originalDesignContextUsed, hierarchyGroupAlias, SystemFields.OriginalObjectId)
                    .WithOneOfTerm(hierarchyGroupAlias, SystemFields.TreeParent, objectsIds);

            AddSearchHierarchyLinksTerms(searchStructureLinksToImportQueryTemplate.Where);

            SelectQueryBuilder searchDeliveredHierarchyLinksToImportQueryTemplate = SelectQueryBuilder.Create(hierarchyGroup, hierarchyGroupAlias, Database)
                .AddField(hierarchyGroupAlias, SystemFields.Id)
                .AddField(hierarchyGroupAlias, SystemFields.TreeParent)
                .AddField(hierarchyGroupAlias, SystemFields.HierarchyLinkId)
                .AddFieldIf(originalDesignContextUsed, hierarchyGroupAlias, SystemFields.OriginalObjectId);

            // The recursive step: an inner join to the CTE itself on TreeParent = Ref_s_ObjectID.
            searchDeliveredHierarchyLinksToImportQueryTemplate.AddJoin(findImportedLinksCte, findImportedLinksCte, JoinType.Inner, true)
                .On.AddTerm(hierarchyGroupAlias, SystemFields.TreeParent, OperationType.Equal, findImportedLinksCte, "Ref_s_ObjectID");
            AddSearchHierarchyLinksTerms(searchDeliveredHierarchyLinksToImportQueryTemplate.Where);

            SelectQueryBuilder queryAlias = SelectQueryBuilder
                .Create(findImportedLinksCte, getLinksIdsToImportQuery, Database, false, true)
                .AddField(getLinksIdsToImportQuery, "Ref_s_HierarchyLinkID");

            // CTE columns match the branch fields by position: Id becomes Ref_s_ObjectID,
            // TreeParent becomes Ref_s_ParentID, HierarchyLinkId becomes Ref_s_HierarchyLinkID,
            // and OriginalObjectId becomes Ref_s_OriginalID.
            Union union = queryAlias.CreateRecursiveQuery(findImportedLinksCte)
                .AddField("Ref_s_ObjectID")
                .AddField("Ref_s_ParentID")
                .AddField("Ref_s_HierarchyLinkID")
                .AddFieldIf(originalDesignContextUsed, "Ref_s_OriginalID")
                .RecursiveUnion;

            // UNION ALL keeps repeated rows. The HashSet returned at the end removes duplicate
            // ids.
            union.All = true;
            union.AddSelectQueries(new[] { searchStructureLinksToImportQueryTemplate, searchDeliveredHierarchyLinksToImportQueryTemplate });

            // For master groups with instances, the filtering against the source structure is
            // handed to InstancesGateway.
            if (masterGroup.SupportsObjectsInstances)
            {
                InstancesGateway.AddInstanceTermsToImportFromStructureQuery(queryAlias, sourceStructureId, masterGroup, this);
            }
            else
            {
                // Left join to a row with the same object and parent already in the source
                // structure. The IS NULL term at the end keeps only rows with no such match.
                Join searchAllowedLinksForAppend = queryAlias.AddJoin(hierarchyGroup, hierarchyGroupAlias, JoinType.LeftOuter);

                searchAllowedLinksForAppend.On.AddTermEquals(getLinksIdsToImportQuery, "Ref_s_ObjectID", hierarchyGroupAlias, SystemFields.Id);

                searchAllowedLinksForAppend.On.AddTermEquals(getLinksIdsToImportQuery, "Ref_s_ParentID", hierarchyGroupAlias, SystemFields.TreeParent);

                searchAllowedLinksForAppend.On.AddTerm(hierarchyGroupAlias, SystemFields.StructureTypeId, OperationType.Equal, sourceStructureId);

                if (hierarchyGroup.SupportsActivityDates)
                {
                    // Only a row whose finish date is the database's maximum date value counts as
                    // already present.
                    searchAllowedLinksForAppend.On.AddTerm(hierarchyGroupAlias, SystemFields.ActivityFinishDate, OperationType.Equal, Database.ValuesManager.DateTimeMaxValue);
                }

                if (originalDesignContextUsed)
                {
                    if (designContextId > 0)
                    {
                        // For a real design context, rows in any context of its hierarchy count as
                        // present. Otherwise only rows whose context equals designContextId count.
                        DesignContextsGateway.AddGetDesignContextHierarchyCte(designContextId, designContextTree, Database, queryAlias);

                        SelectQueryBuilder originalDesignContext = SelectQueryBuilder.Create(designContextTree, string.Empty, Database, false, true).AddField(SystemFields.Id);

                        searchAllowedLinksForAppend.On.AddOneOfTerm(hierarchyGroupAlias, SystemFields.ObjectDesignContext, originalDesignContext);
                    }
                    else
                    {
                        searchAllowedLinksForAppend.On.AddTerm(hierarchyGroupAlias, SystemFields.ObjectDesignContext, OperationType.Equal, designContextId);
                    }

                    string originLinkCheckJoinAlias = Field(_originalLinkCheckJoinAlias);

                    // Self-join of the CTE on HierarchyLinkID = OriginalID. The NULL check below
                    // drops any link that is the original of another found row, so only the
                    // context copy gets imported.
                    queryAlias.AddTemporaryTableJoin(findImportedLinksCte, originLinkCheckJoinAlias, JoinType.LeftOuter)
                        .On.AddTerm(getLinksIdsToImportQuery, "Ref_s_HierarchyLinkID", OperationType.Equal, originLinkCheckJoinAlias, "Ref_s_OriginalID");

                    queryAlias.WithTerm(
                        originLinkCheckJoinAlias,
                        "Ref_s_HierarchyLinkID",
                        OperationType.Is,
                        Database.ValuesManager.NullValueString);
                }

                queryAlias.WithTerm(hierarchyGroupAlias, SystemFields.Id, OperationType.Is, Database.ValuesManager.NullValueString);
            }

            return queryAlias.Get<HashSet<int>>();
        }

        /// <summary>
        /// Loads the full data of each link to import, makes a copy that points to the source
        /// structure, records the id of the link it came from, and saves all copies in one
        /// SaveLinks call.
        /// </summary>
        private void ConvertLinksForStructure(
            ParameterGroup masterGroup,
            ParameterGroup hierarchyGroup,
            int sourceStructureTypeId,
            IEnumerable<int> linksIdToImport,
            int designContextId)
        {
            var gateway = new ComplexHierarchyReferenceGateway(hierarchyGroup.MasterGroupId, hierarchyGroup.Key.Id, Database, Session);
            var linkData = gateway.GetLinks(linksIdToImport.Select(id => new HierarchyLinkData() { Id = id }).ToList(), true);

            HierarchyLinkDataCopyFactory copyFactory = new HierarchyLinkDataCopyFactory(gateway, Database, Session);
            var copies = new List<HierarchyLinkData>();
            foreach (var link in linkData)
            {
                var copy = copyFactory.CreateCopy<ImportedHierarchyLinkData>(link);
                copy.StructureTypeId = sourceStructureTypeId;
                copy.ImportedLinkID = link.Id;

                // With design contexts, the copy belongs to the target context and has its
                // original and substitute references cleared, so it stands as an object of its own
                // there.
                if (masterGroup.SupportsDesignContexts)
                {
                    copy.DesignContextId = designContextId;
                    copy.OriginalLinkId = 0;
                    copy.SubstitutedLinkId = 0;
                }

                copies.Add(copy);
            }

            gateway.SaveLinks(copies);
        }
    }
}
