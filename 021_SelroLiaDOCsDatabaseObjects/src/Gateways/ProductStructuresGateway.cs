/*
 * Stores and reads hierarchy links that belong to product structures, along with a per-structure
 * table of excluded link guids. SaveLinks is the main write path: for each link it checks
 * create-children permission once per structure, then deletes, updates, clones or inserts the
 * record, with all writes inside one database session that is committed at the end. When a link
 * exists outside the structure, CopyActualHierarchyLink clones its current record into the
 * structure using CopyLinkFields and CopyLinkedData, and AddExcludedLinks records the original
 * guid against that structure. The other methods read links, exclusions and entrance structures,
 * copy one structure's changes to another, drop an exclusion, or set a link's intermediate
 * structure.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Builds every query through the inherited Database and Session, and uses ClientViewId and
    /// EncryptionSupported from the base gateway where visibility or encryption matters.
    /// </summary>
    public class ProductStructuresGateway : Gateway
    {
        /// <summary>
        /// These names are used only by GetEntrances: _aliasHierarchy names the recursive CTE with
        /// columns ID and StructureID, and MasterID and SlaveID are columns of
        /// PSToNomenclatureLink.
        /// </summary>
        const string _fieldStructureId = "StructureID";
        const string _tablePsToNomenclatureLinkTableName = "PSToNomenclatureLink";
        const string _aliasPsToNomenclatureLinkTableAlias = "psnlink";
        const string _aliasHierarchy = "hierarchy";
        const string _fieldId = "ID";
        const string _fieldMasterId = "MasterID";
        const string _fieldSlaveId = "SlaveID";

        /// <summary>
        /// Takes Database and Session from the given gateway and keeps it, because HierarchyGroup,
        /// the link readers and the batch builders all read from ComplexHierarchyGateway.
        /// </summary>
        public ProductStructuresGateway(ComplexHierarchyReferenceGateway gateway)
            : this(gateway.Database, gateway.Session)
        {
            ComplexHierarchyGateway = gateway;
        }

        /// <summary>
        /// When this constructor is used, ComplexHierarchyGateway stays null, so only members that
        /// never touch HierarchyGroup or ComplexHierarchyGateway can be called, such as
        /// GetExcludedLinks, RestoreHierarchyLink, CopyStructureChanges, GetEntrances and
        /// ImportExcludedLinks.
        /// </summary>
        public ProductStructuresGateway(DatabaseGateway database, ClientSessionData sessionData)
            : base(database, sessionData)
        { }

        ComplexHierarchyReferenceGateway ComplexHierarchyGateway { get; set; }

        /// <summary>
        /// This is the parameter group whose table holds the hierarchy link records, and most
        /// queries in this class target it.
        /// </summary>
        ParameterGroup HierarchyGroup => ComplexHierarchyGateway.HierarchyGroup;

        void AddExcludedLinks(HierarchyLinkData link)
        {
            AddExcludedLinks(link.Guid, link.ProductStructure);
        }

        /// <summary>
        /// Records that the link guid is excluded from the structure, and adds a row only when the
        /// pair is new, so calling it again for the same pair changes nothing.
        /// </summary>
        void AddExcludedLinks(Guid linkId, int productStructure)
        {
            var builder = SelectQueryBuilder.Create<SystemTables>(SystemTables.ProductsStructuresExclusions, Database);
            builder.AddField(Fields.ProductsStructuresExclusions.ProductStructureID);
            builder.Where.AddTerm(Fields.ProductsStructuresExclusions.ExclusionGuid, OperationType.Equal, builder.Escape(linkId));
            builder.Where.AddTerm(Fields.ProductsStructuresExclusions.ProductStructureID, OperationType.Equal, builder.Escape(productStructure));
            // The select returns the ProductStructureID of a matching row, so a positive value
            // means the pair is already stored and no insert is made.
            if (builder.ExecuteInt() > 0)
                return;

            var insert = InsertQueryBuilder.Create<SystemTables>(SystemTables.ProductsStructuresExclusions, Database);
            insert.SetFieldValue(Fields.ProductsStructuresExclusions.ExclusionGuid, insert.Escape(linkId));
            insert.SetFieldValue(Fields.ProductsStructuresExclusions.ProductStructureID, insert.Escape(productStructure));
            insert.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the updated items as passed in, and for cloned or inserted links it returns
        /// freshly read copies. Deleted links are not returned. Items whose ObjectId or ParentId is
        /// 0 are skipped. If permission is denied, an import skips the item, and any other caller
        /// gets an AccessDenied fault before Commit is reached.
        /// </summary>
        public List<HierarchyLinkData> SaveLinks(IEnumerable<HierarchyLinkData> links, ImportContext importContext)
        {
            List<HierarchyLinkData> newLinks = new List<HierarchyLinkData>();

            // Only allowed structures are cached here, so a denied structure is checked again for
            // each of its items.
            HashSet<int> canCreateLinksInProducts = new HashSet<int>();
            AccessGateway accessGateway = new AccessGateway(this);
            ParameterGroup productStructuresParameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(SystemParameterGroups.ProductsStructures, true);

            using (DatabaseSession session = new DatabaseSession(Database, "SaveProductStrucureLinks"))
            {
                foreach (var item in links)
                {
                    if (item.ObjectId == 0 || item.ParentId == 0)
                        continue;

                    if (!canCreateLinksInProducts.Contains(item.ProductStructure))
                    {
                        if (accessGateway.IsCommandAllowed(AccessCommandId.ObjectCreateChildren, productStructuresParameterGroup, item.ProductStructure, out _))
                            canCreateLinksInProducts.Add(item.ProductStructure);
                        else
                        {
                            if (importContext != null)
                                continue;
                            else
                                throw Fault.Build(FaultType.AccessDenied);
                        }
                    }

                    // These are the groups of the link's parameters, and the link-table batches
                    // below use them to write the linked rows.
                    var paramGateway = new ParameterGroupsGateway(Database, Session);
                    var groups = paramGateway.GetParameterGroups(item.GetGroups(), true, true, true);
                    if (item.Deleted)
                    {
                        // The Revision of the record with this guid inside this structure becomes
                        // item.Id. Because the lookup is limited to the structure, a link
                        // inherited from elsewhere gives no positive value.
                        var selectForDelete = SelectQueryBuilder.Create(HierarchyGroup, Database);
                        selectForDelete.AddField(SystemFields.Revision);
                        selectForDelete.Where.AddTerm(SystemFields.Guid, OperationType.Equal, selectForDelete.Escape(item.Guid));
                        selectForDelete.Where.AddTerm(SystemFields.ProductStructure, OperationType.Equal, item.ProductStructure);
                        item.Id = selectForDelete.ExecuteInt();

                        // A local record is removed by its revision together with its link-table
                        // rows. If no local record exists, the link belongs elsewhere and is only
                        // excluded from this structure.
                        if (item.Id > 0)
                        {
                            var delete = DeleteQueryBuilder.Create(HierarchyGroup, Database);
                            delete.Where.AddTerm(SystemFields.Revision, OperationType.Equal, item.Id);
                            delete.ExecuteNonQuery();

                            Batch deleteBatch = new Batch(Database);
                            HierarchyLinkQueriesBuilder.BuildDeleteLinksQueries(ComplexHierarchyGateway, deleteBatch, item);
                            deleteBatch.Execute();
                        }
                        else
                        {
                            AddExcludedLinks(item);
                        }
                    }
                    else
                    {
                        // This is the same guid-and-structure lookup as the delete branch. A
                        // positive Revision means the structure already holds its own record,
                        // which is then updated in place.
                        var selectForExists = SelectQueryBuilder.Create(HierarchyGroup, Database);
                        selectForExists.AddField(SystemFields.Revision);
                        selectForExists.Where.AddTerm(SystemFields.Guid, OperationType.Equal, selectForExists.Escape(item.Guid));
                        selectForExists.Where.AddTerm(SystemFields.ProductStructure, OperationType.Equal, item.ProductStructure);

                        item.Id = selectForExists.ExecuteInt();

                        if (item.Id > 0)
                        {
                            var update = UpdateQueryBuilder.Create(HierarchyGroup, Database);
                            update.Where.AddTerm(SystemFields.Revision, OperationType.Equal, item.Id);

                            // For an update, SetQueryParameters writes no system fields, so the
                            // update runs only when UserParametersWriter reports field values. The
                            // link-table batch still runs either way.
                            if (SetQueryParameters(update, item))
                                update.ExecuteNonQuery();

                            Batch updateBatch = new Batch(Database);
                            HierarchyLinkQueriesBuilder.Build(updateBatch, ComplexHierarchyGateway, false, item, groups, HierarchyGroup.Key.Id);
                            updateBatch.Execute();
                            newLinks.Add(item);
                        }
                        else
                        {
                            // With no local record, the method tries to clone the current visible
                            // record of this guid into the structure with the item's parameter
                            // values. If that succeeds, the original guid is excluded and the
                            // clone is read back by its new guid. ProductStructure and
                            // StructureTypeId are both set to the structure, which matches the
                            // ProductStructure and SubstitutionCriterion that CopyLinkFields
                            // writes.
                            GuidKey key = CopyActualHierarchyLink(item.Guid, item.ProductStructure, item.Parameters);
                            if (key != null)
                            {
                                AddExcludedLinks(item);
                                newLinks.AddRange(GetLinks([new HierarchyLinkData
                                {
                                    Guid = key.Guid,
                                    ProductStructure = item.ProductStructure,
                                    StructureTypeId = item.ProductStructure,
                                }]));
                            }
                            else
                            {
                                // This is a brand-new link. SetQueryParameters fills in item.Guid
                                // when it is empty and stores the new revision in item.Id, so
                                // GetLinks can then find the record by guid, structure and
                                // StructureTypeId.
                                var insert = InsertQueryBuilder.Create(HierarchyGroup, Database);

                                if (SetQueryParameters(insert, item))
                                    insert.ExecuteNonQuery();

                                Batch insertBatch = new Batch(Database);
                                HierarchyLinkQueriesBuilder.Build(insertBatch, ComplexHierarchyGateway, true, item, groups, HierarchyGroup.Key.Id);
                                insertBatch.Execute();
                                newLinks.AddRange(GetLinks([item]));
                            }
                        }
                    }
                }
                // Commit is called only after every item has been handled, so an exception thrown
                // while handling any item means Commit is never reached.
                session.Commit();
            }

            return newLinks;
        }


        /// <summary>
        /// This works in four steps. It picks the highest Current among records of this guid
        /// created by the session's client view or by 0, reads that record's Id and Revision,
        /// inserts a copy into the structure, and reads back the copy's Revision and generated
        /// Guid. It then copies the link-table rows from the old revision to the new one and
        /// returns both values as a GuidKey.
        /// </summary>
        private GuidKey CopyActualHierarchyLink(Guid hierarchyLinkId, int productStructureId, IEnumerable<Parameter> parameters = null)
        {
            var selectLinkId = SelectQueryBuilder.Create(HierarchyGroup, Database);
            // This is grouped by Guid so that ExecuteInt gets the single maximum. For example, if
            // the visible records of this guid have Current 0 and 1, then maxId is 1.
            selectLinkId.AddField(selectLinkId.SysFunc.Max(selectLinkId.Field(SystemFields.Current)));
            selectLinkId.AddField(SystemFields.Guid);
            selectLinkId.Where.AddTerm(SystemFields.Guid, OperationType.Equal, selectLinkId.Escape(hierarchyLinkId));
            selectLinkId.Where.AddOneOfTerm(SystemFields.Creator, [Session.ClientViewId, 0]);
            selectLinkId.AddGroup(SystemFields.Guid);
            int maxId = selectLinkId.ExecuteInt();
            // With a negative result nothing is written, and the caller goes on to insert a new
            // link instead.
            if (maxId < 0)
                return null;

            // получаем id и revision заполненного экземпляра
            selectLinkId = SelectQueryBuilder.Create(HierarchyGroup, Database);
            selectLinkId.AddField(SystemFields.Id);
            selectLinkId.AddField(SystemFields.Revision);
            selectLinkId.Where.AddTerm(SystemFields.Guid, OperationType.Equal, selectLinkId.Escape(hierarchyLinkId));
            selectLinkId.Where.AddTerm(SystemFields.Current, OperationType.Equal, maxId);
            selectLinkId.Where.AddOneOfTerm(SystemFields.Creator, [Session.ClientViewId, 0]);

            int sourceLinkId;
            int sourceLinkRevision;
            using (var reader = selectLinkId.ExecuteReader())
            {
                reader.Read();
                sourceLinkId = reader.GetInt32(reader.GetFieldIndex(SystemFields.Id));
                sourceLinkRevision = reader.GetInt32(reader.GetFieldIndex(SystemFields.Revision));
            }

            // заполняем новый экземпляр
            var copy = InsertSelectQueryBuilder.Create(HierarchyGroup, Database);
            copy.ReturnIdentity = true;
            // The source Revision is passed as originalLinkId, so the copy's OriginalVersionID
            // points back to the record it was cloned from.
            CopyLinkFields(copy, productStructureId, sourceLinkRevision, HierarchyGroup, parameters);
            copy.Select.Where.AddTerm(SystemFields.Id, OperationType.Equal, sourceLinkId);

            // ReturnIdentity makes ExecuteInt return the inserted row's Id. The Guid was generated
            // by SQL, so it has to be read back with the query below.
            int resultId = copy.ExecuteInt();

            // получаем revision и guid нового экземпляра
            var selectResultGuidAndId = SelectQueryBuilder.Create(HierarchyGroup, Database);
            selectResultGuidAndId.AddField(SystemFields.Revision);
            selectResultGuidAndId.AddField(SystemFields.Guid);
            selectResultGuidAndId.Where.AddTerm(SystemFields.Id, OperationType.Equal, resultId);

            int resultRevision;
            Guid resultGuid;

            using (DbDataReader reader = selectResultGuidAndId.ExecuteReader())
            {
                reader.Read();
                resultRevision = reader.GetInt32(reader.GetFieldIndex(SystemFields.Revision));
                resultGuid = reader.GetGuid(reader.GetFieldIndex(SystemFields.Guid));
            }

            // Link tables key their MasterID on revision values, so the two revisions are passed
            // here rather than the row Ids.
            CopyLinkedData(sourceLinkRevision, resultRevision);

            return new GuidKey(resultRevision, resultGuid);
        }

        /// <summary>
        /// Sets up an insert-select that clones hierarchy records into newProductStructureId. The
        /// copy gets a primary key when the builder can create one, one new revision from
        /// HierarchyRecordsIdGenerator, an SQL-generated guid, Current 0, NextRevision 1, Creator 0
        /// and Deleted 0. ProductStructure and SubstitutionCriterion both get the new structure,
        /// and OriginalVersionID gets originalLinkId when it is given. All other columns are named
        /// without a value.
        /// </summary>
        void CopyLinkFields(InsertSelectQueryBuilder query, int newProductStructureId, int? originalLinkId, ParameterGroup hierarchyGroup, IEnumerable<Parameter> parameters = null)
        {
            if (QueryFieldValuesManager.CanCreatePrimaryKeyValue(hierarchyGroup, query))
            {
                int pk = PrimaryKeysGenerator.GeneratePrimaryKey(query.Database, hierarchyGroup.TableName);
                query.SetFieldValue(SystemFields.Id, query.Escape(pk));
            }
            int idSubstitution = HierarchyRecordsIdGenerator.GetNewLinkId(hierarchyGroup, this, false);
            query.SetFieldValue(SystemFields.Guid, query.SysFunc.NewGuid());
            query.SetFieldValue(SystemFields.Revision, query.Escape(idSubstitution));
            // AutoSelectRevision and LogicalObjectGuid are named only for groups that support both
            // revisions and configuration settings, the same condition SetQueryParameters uses.
            if (hierarchyGroup.SupportsRevisions && hierarchyGroup.SupportsConfigurationSettings)
            {
                query.SetFieldValue(SystemFields.AutoSelectRevision);
                query.SetFieldValue(SystemFields.LogicalObjectGuid);
            }
            query.SetFieldValue(SystemFields.CatalogItemId);
            query.SetFieldValue(SystemFields.ParentId);
            query.SetFieldValue(SystemFields.Current, "0");
            query.SetFieldValue(SystemFields.NextRevision, "1");
            query.SetFieldValue(SystemFields.Creator, "0");
            query.SetFieldValue(SystemFields.Deleted, "0"); // при копировании не может быть стоять флаг удаления

            query.SetFieldValue(SystemFields.ProductStructure, query.Escape(newProductStructureId));
            query.SetFieldValue(SystemFields.SubstitutionCriterion, query.Escape(newProductStructureId));

            if (originalLinkId is not null)
                query.SetFieldValue(SystemFields.OriginalVersionID, query.Escape(originalLinkId.Value));
            else
                query.SetFieldValue(SystemFields.OriginalVersionID);

            // The two structure columns are named only when the cached column check finds
            // InsertionStructure in the group's table.
            if (TableColumnsExistCache.Instance.CheckColumnExists(Database, hierarchyGroup.TableName, SystemFields.InsertionStructure))
            {
                query.SetFieldValue(SystemFields.InsertionStructure);
                query.SetFieldValue(SystemFields.SubstitutionStructure);
            }

            // For each user parameter of the group, the first supplied Parameter whose ParameterId
            // equals the parameter's key id overrides the column with its escaped value. Any
            // parameter without a match is named without a value.
            foreach (ParameterInfo info in hierarchyGroup.Parameters)
            {
                if (parameters is not null)
                {
                    Parameter actualValue = parameters.FirstOrDefault(p => p.ParameterId == info.Key.Id);
                    if (actualValue is not null)
                    {
                        query.SetFieldValue(info, (string)query.Escape(actualValue.Value, info, true, false, false));
                        continue;
                    }
                }

                query.SetFieldValue(info);
            }
        }

        /// <summary>
        /// For every parameter group linked to the hierarchy group, copies the link-table rows
        /// whose MasterID is sourceId and which are not deleted in a changelist, and points the
        /// copies at destId. The other copied columns are named without a value.
        /// </summary>
        void CopyLinkedData(int sourceId, int destId)
        {
            var paramGateway = new ParameterGroupsGateway(this);
            IEnumerable<ParameterGroup> linkedGroups = paramGateway
                .GetParameterGroupTree(HierarchyGroup.Key.Guid, LoadChildParameterGroupsMode.All, false)
                .GetLinks(HierarchyGroup.Key.Id);
            foreach (ParameterGroup linkedGroup in linkedGroups)
            {
                var copy = InsertSelectQueryBuilder.Create(linkedGroup, Database);
                copy.EncryptionSupported = EncryptionSupported;
                copy.Where.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, sourceId);
                copy.Where.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);

                // With a client view set, a row is copied when it was added in the base view or in
                // this view, and its DeletedClientViewID is not below the view. For example, with
                // view 5 a row whose DeletedClientViewID is 7 is copied, and one whose
                // DeletedClientViewID is 3 is not.
                if (ClientViewId > 0)
                {
                    copy.Where.AddOneOfTerm(LinkSystemFields.AddedClientViewID, [0, ClientViewId]);
                    copy.Where.AddTerm(LinkSystemFields.DeletedClientViewID, OperationType.GreaterThanOrEqual, ClientViewId);
                }
                else
                    copy.Where.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, 0); // этот запрос копирует только текущие ревизионные записи

                copy.SetFieldValue(LinkSystemFields.MasterID, destId.ToString());
                copy.SetFieldValue(LinkSystemFields.SlaveID);
                copy.SetFieldValue(LinkSystemFields.AddedClientViewID);
                copy.SetFieldValue(LinkSystemFields.DeletedClientViewID);
                copy.SetFieldValue(LinkSystemFields.CreatedChangelistID);
                copy.SetFieldValue(LinkSystemFields.DeletedChangelistID);
                copy.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fills the system fields of a link insert or update from the link and finishes with user
        /// parameter values. An insert writes Current 0, CatalogItemId from ObjectId, ParentId,
        /// Guid and Revision. An update writes none of the system fields. The return value is what
        /// UserParametersWriter reports.
        /// </summary>
        private bool SetQueryParameters(FieldValuesQueryBuilder query, HierarchyLinkData link)
        {
            bool isInsert = query is InsertQueryBuilder;
            foreach (SystemFields field in ComplexHierarchyReferenceGateway.DefaultSystemFields)
            {
                switch (field)
                {
                    // NextRevision is set after the loop for inserts only. Creator is never set by
                    // this method.
                    case SystemFields.NextRevision:
                        continue;
                    case SystemFields.Creator:
                        continue;

                    case SystemFields.Current:
                        if (!isInsert)
                            continue;
                        query.SetFieldValue(SystemFields.Current, 0);
                        continue;

                    case SystemFields.CatalogItemId:
                        if (!isInsert)
                            continue;
                        query.SetFieldValue(SystemFields.CatalogItemId, link.ObjectId);
                        continue;

                    case SystemFields.Guid:
                        if (!isInsert)
                            continue;
                        // This changes the caller's link, so after an insert the caller holds the
                        // guid that was actually stored.
                        if (link.Guid == Guid.Empty)
                            link.Guid = Guid.NewGuid();
                        query.SetFieldValue(SystemFields.Guid, query.Escape(link.Guid));
                        continue;

                    case SystemFields.ParentId:
                        if (isInsert)
                            query.SetFieldValue(SystemFields.ParentId, link.ParentId);
                        continue;

                    case SystemFields.Revision:
                        if (!isInsert)
                            continue;
                        // The new revision is written back into link.Id, and SaveLinks relies on
                        // this to hold the stored identifier.
                        link.Id = HierarchyRecordsIdGenerator.GetNewLinkId(HierarchyGroup, this, false);
                        query.SetFieldValue(SystemFields.Revision, query.Escape(link.Id));
                        if (!HierarchyGroup.SupportsRevisions || !HierarchyGroup.SupportsConfigurationSettings)
                            continue;
                        query.SetFieldValue(SystemFields.AutoSelectRevision, query.Escape(link.AutoSelectRevision));
                        query.SetFieldValue(SystemFields.LogicalObjectGuid, query.Escape(link.LogicalObjectGuid));
                        continue;
                }
            }

            // Insert-only values: OriginalVersionID falls back to 0 when OriginalLinkId is null.
            // IntermidiateStructure is written only for a positive InsertedProductStructure.
            // SubstitutionCriterion takes StructureTypeId, which GetLinks later matches against.
            if (isInsert)
            {
                if (QueryFieldValuesManager.CanCreatePrimaryKeyValue(HierarchyGroup, query))
                    QueryFieldValuesManager.CreatePrimaryKeyValue(query, HierarchyGroup.TableName, SystemFields.Id);
                query.SetFieldValue(SystemFields.NextRevision, 1);
                query.SetFieldValue(SystemFields.OriginalVersionID, link.OriginalLinkId ?? 0);
                query.SetFieldValue(SystemFields.ProductStructure, link.ProductStructure);
                if (link.InsertedProductStructure > 0)
                    query.SetFieldValue(SystemFields.IntermidiateStructure, link.InsertedProductStructure);
                query.SetFieldValue(SystemFields.SubstitutionCriterion, link.StructureTypeId);
            }

            return UserParametersWriter.SetFieldValues(this, query, HierarchyGroup, link.Parameters, null, null);
        }
        #region Ассоциации

        /// <summary>
        /// Returns every hierarchy record whose ProductStructure equals the given structure, which
        /// means only records stored under that structure and not links inherited from elsewhere.
        /// Each row is turned into a link by LinksReader from the fields that ParametersBuilder
        /// added.
        /// </summary>
        internal List<HierarchyLinkData> GetAddedLinks(int productStructureId)
        {
            List<HierarchyLinkData> links = new List<HierarchyLinkData>();

            var selectQuery = SelectQueryBuilder.Create(HierarchyGroup, Database);
            selectQuery.Where.AddTerm(SystemFields.ProductStructure, OperationType.Equal, selectQuery.Escape(productStructureId));

            ParametersBuilder.AddFields(ComplexHierarchyGateway, selectQuery);
            selectQuery.AddField(SystemFields.ProductStructure);
            using (DatabaseSession session = new DatabaseSession(Database))
            {
                using (DbDataReader reader = selectQuery.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int fieldIndex = 0; // Ещё не использовали какие есть поля
                        HierarchyLinkData link = LinksReader.CreateLink(ComplexHierarchyGateway, reader, ref fieldIndex);
                        links.Add(link);
                    }
                }
            }

            return links;
        }

        #endregion

        #region Export | Import

        /// <summary>
        /// Remaps each item's Id from the exported structure id to the imported one. This changes
        /// the passed items, as does the pruning step below. It then removes guids that are already
        /// excluded for that structure from each item's ExcludedLinks and inserts the rest, so
        /// importing the same data again adds no duplicate rows.
        /// </summary>
        internal void ImportExcludedLinks(IEnumerable<ProductStructureExcludedLink> links, ImportContext importContext, Guid groupId)
        {
            if (links is null)
                throw new ArgumentNullException(nameof(links));

            var existsLinks = links.ToList();
            existsLinks.ForEach(o => o.Id = importContext.FindNewObject(o.Id, groupId));

            using (new DatabaseSession(Database))
            {
                var query = SelectQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, Database);
                query.AddField(Fields.ProductsStructuresExclusions.ProductStructureID);
                query.AddField(Fields.ProductsStructuresExclusions.ExclusionGuid);
                query.Where.AddOneOfTerm(Fields.ProductsStructuresExclusions.ProductStructureID, existsLinks.Select(o => o.Id));

                using (DbDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position: 0 is ProductStructureID and 1 is
                        // ExclusionGuid, in the order of the AddField calls.
                        var id = reader.GetInt32(0);
                        existsLinks.Find(o => o.Id == id)?.ExcludedLinks.Remove(reader.GetGuid(1));
                    }
                }

                foreach (var value in existsLinks.SelectMany(o => o.ExcludedLinks.Select(g => new { o.Id, Guid = g })))
                {
                    var insert = InsertQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, Database);
                    insert.SetFieldValue(Fields.ProductsStructuresExclusions.ProductStructureID, insert.Escape(value.Id));
                    insert.SetFieldValue(Fields.ProductsStructuresExclusions.ExclusionGuid, insert.Escape(value.Guid));
                    insert.ExecuteNonQuery();
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns an empty list without a query when links is null or empty. The three filters are
        /// separate IN lists rather than per-item tuples. For example, items (g1, 5, 5) and (g2, 7,
        /// 7) also match a record with guid g1, structure 7 and criterion 7. Results come in
        /// database order, and their count can differ from the input.
        /// </summary>
        public List<HierarchyLinkData> GetLinks(ICollection<HierarchyLinkData> links)
        {
            List<HierarchyLinkData> result = new List<HierarchyLinkData>(links is null ? 0 : links.Count);
            if (links is null || links.Count == 0)
                return result;

            var select = SelectQueryBuilder.Create(HierarchyGroup, Database);
            select.Where.AddOneOfTerm(SystemFields.Guid, links.Select(o => o.Guid));
            select.Where.AddOneOfTerm(SystemFields.ProductStructure, links.Select(o => o.ProductStructure));
            select.Where.AddOneOfTerm(SystemFields.SubstitutionCriterion, links.Select(o => o.StructureTypeId));

            ParametersBuilder.AddFields(ComplexHierarchyGateway, select);
            using (new DatabaseSession(Database))
            {
                using (DbDataReader reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int fieldIndex = 0; // Ещё не использовали какие есть поля
                        result.Add(LinksReader.CreateLink(ComplexHierarchyGateway, reader, ref fieldIndex));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the excluded link guids stored for one structure, read from column 0, in the
        /// order the database returns them.
        /// </summary>
        public List<Guid> GetExcludedLinks(int productStructureId)
        {
            var query = SelectQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, Database);
            query.AddField(Fields.ProductsStructuresExclusions.ExclusionGuid);
            query.Where.AddTerm(Fields.ProductsStructuresExclusions.ProductStructureID, OperationType.Equal, query.Escape(productStructureId));

            var guids = new List<Guid>();
            using (new DatabaseSession(Database))
            {
                using (var reader = query.ExecuteReader())
                {
                    while (reader.Read())
                        guids.Add(reader.GetGuid(0));
                }
            }

            return guids;
        }

        /// <summary>
        /// Копирует неактуальные записи из одной структуры изделия для другой
        /// </summary>
        /// <param name="sourceId">Из какой структуры</param>
        /// <param name="destinationId">В какую структуру</param>
        public void CopyStructureChanges(int sourceId, int destinationId)
        {
            using (new DatabaseSession(Database))
            {
                // This uses the NomenclatureHierarchy group loaded here instead of HierarchyGroup,
                // so it also works when ComplexHierarchyGateway is null. Records are selected
                // where both ProductStructure and SubstitutionCriterion equal sourceId, and each
                // copy is given destinationId in both columns by CopyLinkFields. Link-table rows
                // are not copied here.
                var param = new ParameterGroupsGateway(this).GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, true);

                var query = InsertSelectQueryBuilder.Create(param, Database);
                CopyLinkFields(query, destinationId, null, param);
                query.Where.AddTerm(SystemFields.ProductStructure, OperationType.Equal, sourceId);
                query.Where.AddTerm(SystemFields.SubstitutionCriterion, OperationType.Equal, sourceId);
                query.ExecuteNonQuery();

                // The source structure's exclusion guids are copied as well, so links excluded
                // from the source stay excluded from the destination.
                var query2 = InsertSelectQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, Database);
                query2.SetFieldValue(Fields.ProductsStructuresExclusions.ExclusionGuid);
                query2.SetFieldValue(Fields.ProductsStructuresExclusions.ProductStructureID, query2.Escape(destinationId));
                query2.Where.AddTerm(Fields.ProductsStructuresExclusions.ProductStructureID, OperationType.Equal, sourceId);
                query2.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the exclusion row for the pair, undoing AddExcludedLinks. Any local clone made
        /// earlier for that structure is not touched.
        /// </summary>
        public void RestoreHierarchyLink(Guid linkId, int productStructure)
        {
            using (new DatabaseSession(Database))
            {
                var query = DeleteQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, Database);
                query.Where.AddTerm(Fields.ProductsStructuresExclusions.ExclusionGuid, OperationType.Equal, query.Escape(linkId));
                query.Where.AddTerm(Fields.ProductsStructuresExclusions.ProductStructureID, OperationType.Equal, productStructure);
                query.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a recursive CTE named hierarchy with columns ID and StructureID and returns the
        /// distinct StructureID values in order. The anchor rows are nomenclature hierarchy records
        /// whose CatalogItemId equals objectId and whose ParentId matches a PSToNomenclatureLink
        /// SlaveID, with that link's MasterID as StructureID. The recursive rows are records whose
        /// ParentId equals an ID already in the CTE, and they keep the StructureID of that row.
        /// </summary>
        public int[] GetEntrances(int objectId)
        {
            using (new DatabaseSession(Database))
            {
                var param = new ParameterGroupsGateway(this).GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, true);
                var nomenclaturesName = Alias(param);
                var hierarchyName = Table(_aliasHierarchy, true);

                var recursiveQuery = SelectQueryBuilder.Create(hierarchyName, Database).AddOrder(Field(_fieldStructureId));
                recursiveQuery.AddField(Field(_fieldStructureId));
                recursiveQuery = recursiveQuery.Distinct(true);
                recursiveQuery.RecursiveQuery = new CTEQueryBuilder(hierarchyName, recursiveQuery);
                recursiveQuery.RecursiveQuery.AddField(Field(_fieldId));
                recursiveQuery.RecursiveQuery.AddField(Field(_fieldStructureId));

                var firstQuery = recursiveQuery.RecursiveQuery.RecursiveUnion.AddSelect(param, nomenclaturesName);
                firstQuery.AddField(nomenclaturesName, SystemFields.CatalogItemId);
                firstQuery.AddField(_aliasPsToNomenclatureLinkTableAlias, _fieldMasterId);
                firstQuery.Where.AddTerm(nomenclaturesName, SystemFields.CatalogItemId, OperationType.Equal, objectId);
                var psToNomenclatureJoin = firstQuery.AddJoin(_tablePsToNomenclatureLinkTableName, _aliasPsToNomenclatureLinkTableAlias, JoinType.Inner);
                psToNomenclatureJoin.On.AddTerm(param, SystemFields.ParentId, OperationType.Equal, recursiveQuery.Field(_aliasPsToNomenclatureLinkTableAlias, _fieldSlaveId));
                // Both parts of the union are limited by ReferenceTermsBuilder to the records that
                // are current for this client view.
                ReferenceTermsBuilder.AddActualTerms(recursiveQuery.Alias(param), firstQuery.Where, ClientViewId, 0);

                var secondQuery = recursiveQuery.RecursiveQuery.RecursiveUnion.AddSelect(param, nomenclaturesName);
                secondQuery.AddField(param, SystemFields.CatalogItemId);
                secondQuery.AddField(_aliasHierarchy, _fieldStructureId);
                secondQuery.AddJoin(_aliasHierarchy).JoinClearHints().On.AddTerm(_aliasHierarchy, _fieldId, OperationType.Equal, nomenclaturesName, SystemFields.ParentId);
                ReferenceTermsBuilder.AddActualTerms(recursiveQuery.Alias(param), secondQuery.Where, ClientViewId, 0);

                // These nested blocks test the record's ProductStructure against the row's
                // StructureID and against 0, and add a guid-not-among-exclusions term. That term
                // uses a subquery over the exclusions stored for the row's StructureID.
                var productQuery = secondQuery.Where.AddBlockInversed();
                productQuery.AddTerm(param, SystemFields.ProductStructure, OperationType.Equal, _aliasHierarchy, _fieldStructureId);

                var productOrAssembleQuery = productQuery.AddBlockInversed();
                productOrAssembleQuery.AddTerm(param, SystemFields.ProductStructure, OperationType.Equal, "0");

                var productExclusions = SelectQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, Database);
                productExclusions.AddField(Fields.ProductsStructuresExclusions.ExclusionGuid);
                productExclusions.Where.AddTerm(Fields.ProductsStructuresExclusions.ProductStructureID, OperationType.Equal, Field(_aliasHierarchy, _fieldStructureId));

                productOrAssembleQuery.AddOneOfTerm(param, SystemFields.Guid, productExclusions).Not = true;

                return recursiveQuery.ExecuteList<int>().ToArray();
            }
        }

        /// <summary>
        /// Sets IntermidiateStructure to replacement on the link's record inside the given
        /// structure. If the structure has no record of its own for this guid, the current record
        /// is cloned into it first, without parameter overrides, and the original guid is excluded.
        /// An InvalidOperationException is thrown when no clone is made.
        /// </summary>
        public void ReplaceProductByStructure(int productStructure, Guid hierarchyLink, int replacement)
        {
            using (new DatabaseSession(Database))
            {
                var select = SelectQueryBuilder.Create(HierarchyGroup, Database);
                select.AddField(SystemFields.Id);
                select.Where.AddTerm(SystemFields.Guid, OperationType.Equal, select.Escape(hierarchyLink));
                select.Where.AddTerm(SystemFields.ProductStructure, OperationType.Equal, productStructure);
                var id = select.ExecuteInt();
                if (id <= 0)
                {
                    var copy = CopyActualHierarchyLink(hierarchyLink, productStructure);
                    if (copy is null)
                        throw new InvalidOperationException();

                    AddExcludedLinks(hierarchyLink, productStructure);

                    // The clone is found by the new guid returned from CopyActualHierarchyLink,
                    // because the original guid now names only the excluded record.
                    var selectCopy = SelectQueryBuilder.Create(HierarchyGroup, Database);
                    selectCopy.AddField(SystemFields.Id);
                    selectCopy.Where.AddTerm(SystemFields.Guid, OperationType.Equal, selectCopy.Escape(copy.Guid));
                    id = selectCopy.ExecuteInt();
                }

                var query = UpdateQueryBuilder.Create(HierarchyGroup, Database);
                query.Where.AddTerm(SystemFields.Id, OperationType.Equal, id);
                query.SetFieldValue(SystemFields.IntermidiateStructure, replacement);
                query.ExecuteNonQuery();
            }
        }


    }
}
