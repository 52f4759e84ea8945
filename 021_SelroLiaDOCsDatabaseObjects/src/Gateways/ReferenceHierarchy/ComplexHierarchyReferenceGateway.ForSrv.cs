/*
 * Loads hierarchy link rows for a complex hierarchy reference gateway and turns each row into a
 * HierarchyLinkData. Links can be fetched by their own ids or guids, or by the objects they
 * connect as parents, children or links between them, with optional recursion. Recursion either
 * fills a temporary table level by level or uses a recursive union, depending on what the master
 * group supports. Every read goes through the positional column reader CreateLink, so the select
 * lists built here must follow its column order. When user parameters are requested,
 * FillLinkedData then attaches linked objects, any-reference links and structure types to the
 * links it has loaded.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    internal static class LinksReader
    {
        /// <summary>
        /// Returns the current state of the given links. Links with a positive Id are looked up by
        /// Id and the rest by Guid, so a result holds the id matches first and then the guid
        /// matches. Null or empty input gives an empty list.
        /// </summary>
        public static List<HierarchyLinkData> GetLinks(ComplexHierarchyReferenceGateway gateway, ICollection<HierarchyLinkData> links, bool loadUserParameters)
        {
            if (links.IsNullOrEmpty())
                return new List<HierarchyLinkData>();

            int linkCount = links.Count;

            var result = new List<HierarchyLinkData>(linkCount);

            // In the nomenclature hierarchy, if even one link belongs to a product structure, the
            // whole request goes to ProductStructuresGateway and nothing below runs for any of the
            // links.
            if ((gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
                && links.Any(o => o.ProductStructure > 0))
            {
                return new ProductStructuresGateway(gateway).GetLinks(links);
            }

            var listLinksIds = new List<int>(linkCount);
            // Only a starting capacity, halved on the guess that guid-only links are fewer; the
            // list still grows if needed.
            var listLinksGuids = new List<Guid>(linkCount / 2);

            foreach (var linkInfo in links)
            {
                if (linkInfo.Id > 0)
                    listLinksIds.Add(linkInfo.Id);
                else
                    listLinksGuids.Add(linkInfo.Guid);
            }

            if (listLinksIds.Count > 0)
            {
                // Ids are split by the database's MaxInListItemsCount feature so that each query's
                // one-of list stays within that limit; each segment is one query and one round
                // trip.
                foreach (var linksPart in listLinksIds.SplitBySegments(gateway.Database.Features.MaxInListItemsCount))
                {
                    // A new builder is made for each segment, because WithOneOfTerm adds to the
                    // builder's where clause and a reused builder would keep the previous
                    // segment's ids.
                    var query = CreateLinksQuery(gateway, loadUserParameters);
                    query.WithOneOfTerm(SystemFields.Id, linksPart);

                    ReadLinks(gateway, query, result);
                }
            }

            if (listLinksGuids.Count > 0)
            {
                foreach (var linksPart in listLinksGuids.SplitBySegments(gateway.Database.Features.MaxInListItemsCount))
                {
                    var query = CreateLinksQuery(gateway, loadUserParameters);
                    query.WithOneOfTerm(SystemFields.Guid, linksPart);

                    ReadLinks(gateway, query, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the select for a lookup by id or guid: the hierarchy table with the gateway's
        /// encryption setting, the field list from ParametersBuilder and the gateway's extra filter
        /// terms. The caller adds the id or guid term afterwards.
        /// </summary>
        private static SelectQueryBuilder CreateLinksQuery(ComplexHierarchyReferenceGateway gateway, bool loadUserParameters)
        {
            var query = SelectQueryBuilder.Create(gateway.HierarchyGroup, gateway.Database).SetQueryName("92EE2AB9-56AE-4297-BB8B-935F6D6A2CF4");
            query.EncryptionSupported = gateway.EncryptionSupported;

            ParametersBuilder.AddFields(gateway, query, false, loadUserParameters);
            // The empty alias applies the extra terms to the unaliased hierarchy table, unlike the
            // recursive step below, which passes its join alias.
            gateway.AddAdditionalTerms(query.Where, String.Empty);

            return query;
        }

        /// <summary>
        /// Runs one query inside its own database session and appends one HierarchyLinkData per
        /// row, reading columns from position 0 through CreateLink.
        /// </summary>
        private static void ReadLinks(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, List<HierarchyLinkData> result)
        {
            using (new DatabaseSession(gateway.Database))
            using (var levelReader = query.ExecuteReader())
            {
                while (levelReader.Read())
                {
                    result.Add(CreateLink(gateway, levelReader));
                }
            }
        }

        /// <summary>
        /// Returns the links around a set of object ids. Parents matches links whose ObjectId is in
        /// the set, Children matches links whose ParentId is in the set, and Between requires both.
        /// With recursive, Parents and Children follow the chain to every level.
        /// </summary>
        public static ICollection<HierarchyLinkData> GetLinks(ComplexHierarchyReferenceGateway gateway, ICollection<int> objects, ComplexHierarchyReferenceGateway.LinksRelation relation, bool recursive, bool loadUserParameters)
        {
            if (objects.IsNullOrEmpty())
                return new List<HierarchyLinkData>();

            ICollection<HierarchyLinkData> result;
            // With Between, only a single non-recursive query is built, so the ids are passed unsplit
            // into a list; a link whose object and parent are both in the set appears once since
            // both terms go into one query.
            if (relation == ComplexHierarchyReferenceGateway.LinksRelation.Between)
            {
                result = new List<HierarchyLinkData>();
                ReadLinks(gateway, objects, relation, recursive, result, loadUserParameters);
            }
            else
            {
                result = new HashSet<HierarchyLinkData>();
                // Other relations are split by MaxValuesForLinksReader, and each part runs its own
                // query set. The HashSet merges links that several parts return, under
                // HierarchyLinkData's own equality, for example overlapping subtrees of two
                // objects in different parts.
                foreach (var objectsPart in objects.SplitBy(gateway.Database.Features.MaxValuesForLinksReader))
                {
                    ReadLinks(gateway, objectsPart, relation, recursive, result, loadUserParameters);
                }
            }

                if( loadUserParameters )
                {
                    // Linked data is filled only after all parts are read, so one pass over the
                    // combined result covers links from every part.
                    FillLinkedData(gateway, result);
                }

            return result;
        }

        /// <summary>
        /// Same selection as the link-reading GetLinks, but only the link Id column is read, and
        /// user parameters and linked data are never loaded.
        /// </summary>
        public static IReadOnlyCollection<int> GetLinksIds(ComplexHierarchyReferenceGateway gateway, ICollection<int> objects, ComplexHierarchyReferenceGateway.LinksRelation relation, bool recursive)
        {
            if (objects.IsNullOrEmpty())
                return Array.Empty<int>();

            ICollection<int> result;
            var objectsList = objects.TakeList();
            if (relation == ComplexHierarchyReferenceGateway.LinksRelation.Between)
            {
                result = new List<int>(objectsList.Count);
                ReadLinksIds(gateway, objectsList, relation, recursive, result);
            }
            else
            {
                // With ints the HashSet dedupes for certain. A link reached from objects in two
                // different parts is kept once.
                result = new HashSet<int>(objectsList.Count);
                foreach (var objectsPart in objectsList.SplitBy(gateway.Database.Features.MaxValuesForLinksReader))
                {
                    ReadLinksIds(gateway, objectsPart, relation, recursive, result);
                }
            }

            return result.TakeReadOnlyCollection();
        }

        /// <summary>
        /// Builds the ordered list of queries that ReadLinks and ReadLinksIds run in sequence. A
        /// non-recursive or Between request is a single select. A recursive request is the final
        /// select, preceded by the temporary-table fill queries and followed by a drop when the
        /// temporary-table path is used.
        /// </summary>
        private static List<Query> CreateGetHierarchyLinksQueries(ComplexHierarchyReferenceGateway gateway, ICollection<int> objectIdsPart, ComplexHierarchyReferenceGateway.LinksRelation relation, bool recursive)
        {
            DatabaseGateway database = gateway.Database;
            var result = new List<Query>(4);
            // This builder is always the query that returns link rows. In the recursive case it
            // ends up filtered by the keys gathered in the recursion table.
            var nonRecursiveQuery = SelectQueryBuilder.Create(gateway.HierarchyGroup, database);

            if (relation == ComplexHierarchyReferenceGateway.LinksRelation.Between || !recursive)
            {
                // The two checks select the filter terms. Parents gets only the ObjectId term,
                // Children only the ParentId term, and Between gets both.
                if (relation != ComplexHierarchyReferenceGateway.LinksRelation.Children)
                    nonRecursiveQuery.WithOneOfTerm(SystemFields.ObjectId, objectIdsPart);
                if (relation != ComplexHierarchyReferenceGateway.LinksRelation.Parents)
                    nonRecursiveQuery.WithOneOfTerm(SystemFields.ParentId, objectIdsPart);

                gateway.AddAdditionalTerms(nonRecursiveQuery.Where, String.Empty);

                result.Add(nonRecursiveQuery);
            }
            else
            {
                const string recursiveHierarchyName = "RecursiveHierarchy";
                const string hierarchyName = "Hierarchy";

                // When the master group allows the non-recursive form, recursion is emulated with
                // a uniquely named global temporary table filled by repeated queries. Otherwise a
                // recursive query named "Recursive" is attached to the final select.
                bool cteSupported = BaseReferenceDataReader.CanExecuteNonRecursionQueries(gateway.MasterGroup, true);

                string recursionTableName;
                if (cteSupported)
                {
                    recursionTableName = gateway.Field(UniqueNaming.GenerateGlobalTempTableName());
                    recursionTableName = database.GetTempTableName(recursionTableName, true, false);
                }
                else
                {
                    recursionTableName = gateway.Field("Recursive");
                }
                // These two fields set the walk's direction. For Children, the start rows are
                // links whose ParentId is in the set and they carry their ObjectId, and each step
                // joins links whose ParentId equals a carried ObjectId. For Parents, the start
                // rows match on ObjectId and carry ParentId upward.
                var recursiveField = relation == ComplexHierarchyReferenceGateway.LinksRelation.Parents ? SystemFields.ParentId : SystemFields.ObjectId; 
                var recursiveWithField = recursiveField == SystemFields.ObjectId ? SystemFields.ParentId : SystemFields.ObjectId;
                var id = gateway.Field(SystemFields.PK);

                var beginHierarchyQueryIdField = string.Empty;
                // On SQL Server the key is selected as the expression "PK+0", aliased back to the
                // key's own name, so the start query yields a computed value under the same column
                // name as the recursive step.
                if (database.DatabaseServer == DatabaseServerType.SqlServer)
                {
                    beginHierarchyQueryIdField = id;
                    id = $"{id}+0";
                }

                // The anchor of the recursion: the key and the carried field of every link that
                // touches the starting objects directly.
                var beginHierarchyQuery = SelectQueryBuilder.Create(gateway.HierarchyGroup, database)
                        .SetQueryName("B7132F30-09CE-42BF-B476-5A44634570C1")
                        .AddValueField(id, beginHierarchyQueryIdField, false)
                        .AddField(recursiveField)
                        .WithOneOfTerm(recursiveWithField, objectIdsPart);

                gateway.AddAdditionalTerms(beginHierarchyQuery.Where, String.Empty);

                // The recursive step reads the rows gathered so far under the alias
                // RecursiveHierarchy. It joins the hierarchy table as Hierarchy on the carried
                // field, which adds the next level of links.
                var recursiveHierarchyQuery = SelectQueryBuilder.Create(recursionTableName, recursiveHierarchyName, database, false, true)
                   .SetQueryName("F4A65E7C-93A5-4F2A-88C3-FFEDC62D38AB")
                   .AddField(hierarchyName, SystemFields.PK)
                   .AddField(hierarchyName, recursiveField);

                recursiveHierarchyQuery.AddJoin(gateway.HierarchyGroup, hierarchyName, JoinType.Inner)
                    .On.AddTermEquals(recursiveHierarchyName, recursiveField, hierarchyName, recursiveWithField);
                
                // The extra terms go on the joined Hierarchy alias, so rows added at every level
                // pass the same filter as the anchor rows.
                gateway.AddAdditionalTerms(recursiveHierarchyQuery.Where, hierarchyName);

                if (cteSupported)
                {
                    var sourceFieldName = gateway.Field(SystemFields.PK);
                    // The helper returns the queries that fill the temporary table level by level
                    // from the anchor and the step. The level range 1 to int.MaxValue leaves no
                    // depth limit other than running out of new rows.
                    NonRecursiveQueriesHelper.BuildNonRecursiveCteQueries(database, beginHierarchyQuery, recursiveHierarchyQuery, hierarchyName, sourceFieldName, recursionTableName, sourceFieldName, true, 1, int.MaxValue)
                        .ForEach(result.Add);
                }
                else
                {
                    // Without the temporary table, the anchor and the step are unioned into a
                    // recursive query on the final select. No separate queries are added to the
                    // result in this branch.
                    Union recursiveQueryPart = nonRecursiveQuery
                       .CreateRecursiveQuery(recursionTableName)
                       .AddField(SystemFields.PK)
                       .AddField(recursiveField)
                       .RecursiveUnion;

                    recursiveQueryPart.AddSelectQuery(beginHierarchyQuery, true);
                    recursiveQueryPart.AddSelectQuery(recursiveHierarchyQuery, true);
                }

                var innerQuery = SelectQueryBuilder.Create(recursionTableName, gateway.Database)
                    .AddField(SystemFields.PK);

                // The final select keeps only links whose key appears in the recursion table, so
                // it returns full link rows for every level that was reached.
                nonRecursiveQuery.WithOneOfTerm(SystemFields.PK, innerQuery);
                result.Add(nonRecursiveQuery);

                if (cteSupported)
                    result.Add(new DropTableQueryBuilder(recursionTableName, database, true, true));
            }

            return result;
        }

        private static void ReadLinks(ComplexHierarchyReferenceGateway gateway, ICollection<int> objectIdsPart, ComplexHierarchyReferenceGateway.LinksRelation relation,
            bool recursive, ICollection<HierarchyLinkData> result, bool loadUserParameters)
        {
            // Builds the query set for one part of the object ids and runs it in order inside one
            // database session. Only a plain select produces rows here.
            var queries = CreateGetHierarchyLinksQueries(gateway, objectIdsPart, relation, recursive);

            using (new DatabaseSession(gateway.Database))
            {
                foreach (var query in queries)
                {
                    var queryBuilder = query as SelectQueryBuilder;
                    // Queries that are not selects, such as the drop, and selects that fill a
                    // temporary table are only executed, with no rows read.
                    if (queryBuilder == null || !string.IsNullOrEmpty(queryBuilder.TemporaryTableName))
                    {
                        query.ExecuteNonQuery(false);
                        continue;
                    }

                    // The field list is added only now, to the final select, because the anchor
                    // and the step need their own two-column layout.
                    ParametersBuilder.AddFields(gateway, queryBuilder, false, loadUserParameters);
                    using (var levelReader = query.ExecuteReader())
                    {
                        while (levelReader.Read())
                        {
                            result.Add(CreateLink(gateway, levelReader));
                        }
                    }
                }
            }
        }

        private static void ReadLinksIds(ComplexHierarchyReferenceGateway gateway, ICollection<int> objectIdsPart, ComplexHierarchyReferenceGateway.LinksRelation relation,
            bool recursive, ICollection<int> result)
        {
            var queries = CreateGetHierarchyLinksQueries(gateway, objectIdsPart, relation, recursive);

            using (new DatabaseSession(gateway.Database))
            {
                foreach (var query in queries)
                {
                    var queryBuilder = query as SelectQueryBuilder;
                    // As in ReadLinks, non-select queries and selects that fill a temporary table
                    // only execute.
                    if (queryBuilder == null || !string.IsNullOrEmpty(queryBuilder.TemporaryTableName))
                    {
                        query.ExecuteNonQuery(false);
                        continue;
                    }

                    // The final select has had no other fields added, so Id is its only column,
                    // which is why column 0 is read below.
                    queryBuilder.AddField(SystemFields.Id);

                    using (var levelReader = query.ExecuteReader())
                    {
                        while (levelReader.Read())
                        {
                            result.Add(levelReader.GetInt32(0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds user-level linked data to already loaded links: objects linked through link
        /// parameter groups, any-reference links and, in the nomenclature hierarchy, structure
        /// types. The parameter group tree of the hierarchy group is loaded once for all links.
        /// </summary>
        internal static void FillLinkedData(
            ComplexHierarchyReferenceGateway gateway,
            ICollection<HierarchyLinkData> result)
        {
            if (result.Count == 0)
                return;

            var parameterGroupsGateway = new ParameterGroupsGateway(gateway);
            ParameterGroupCollection parameterGroups = parameterGroupsGateway.GetParameterGroupTree(
                gateway.HierarchyGroup.Key.Guid,
                LoadChildParameterGroupsMode.All,
                false
            );
            var singleParameterGroups = parameterGroups.GetLinks(gateway.HierarchyGroup.Key.Id)
                .Where(l => l.LinkType != LinkType.AnyReference).ToList();

            var anyreferenceLinks = parameterGroups.GetAnyReferenceLinks(gateway.HierarchyGroup.Key.Id);

            // Keyed by link Id, so every link in result must have a distinct Id or ToDictionary
            // throws. These Ids are the master ids for every linked-data query below.
            Dictionary<int, HierarchyLinkData> mapByIdler = result.ToDictionary(li => li.Id);

            //Removing groups whose tables do not exist
            foreach (var tableName in singleParameterGroups.Select(l => l.TableName).Distinct().ToArray())
            {
                if (!TableExistCache.Instance.CheckTableExists(gateway.Database, tableName))
                    singleParameterGroups.RemoveByCondition(l => l.TableName == tableName);
            }
            foreach (var tableName in anyreferenceLinks.Select(l => l.TableName).Distinct().ToArray())
            {
                if (!TableExistCache.Instance.CheckTableExists(gateway.Database, tableName))
                    anyreferenceLinks.RemoveByCondition(l => l.TableName == tableName);
            }

            // Master ids are split by MaxValuesForLinksReader. For each part every link group,
            // every any-reference link and, if applicable, the structure types are queried, giving
            // parts multiplied by group count queries.
            foreach (var masterIdsPart in mapByIdler.Keys.SplitBy(gateway.Database.Features.MaxValuesForLinksReader))
            {
                foreach (ParameterGroup link in singleParameterGroups)
                {
                    FillLinkedObjects(gateway, link, masterIdsPart, mapByIdler);
                }
                foreach (ParameterGroup link in anyreferenceLinks)
                {
                    FillAnyReferenceLinkedObjects(gateway, link, masterIdsPart, mapByIdler);
                }

                if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
                {
                    FillStructureTypes(gateway, masterIdsPart, mapByIdler);
                }
            }
        }

        /// <summary>
        /// Reads one link parameter group's table for the given master ids and adds each positive
        /// slave id to its master link. The lookup by master id always finds an entry, because the
        /// query only returns master ids taken from the dictionary's keys.
        /// </summary>
        private static void FillLinkedObjects(
            ComplexHierarchyReferenceGateway gateway,
            ParameterGroup link, // Link parameter group
            ICollection<int> masterIds,
            Dictionary<int, HierarchyLinkData> result)
        {
            LinkSystemFields masterIdField = LinkSystemFields.MasterID;
            LinkSystemFields idField = LinkSystemFields.SlaveID;

            var query = SelectQueryBuilder.Create(link, gateway.Database)
                .AddField(masterIdField)
                .AddField(idField)
                .WithOneOfTerm(masterIdField, masterIds)
                .WithTerm(LinkSystemFields.DeletedChangelistID, 0);
            if (gateway.ClientViewId > 0)
            {
                // With a client view, rows added in the base view (0) or in this view count, as
                // long as their deleted view id is greater than this view. Without one, only
                // base-view rows count.
                query.WithOneOfTerm(LinkSystemFields.AddedClientViewID, new[] { 0, gateway.ClientViewId })
                    .WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.GreaterThan, gateway.ClientViewId);
            }
            else
            {
                query.WithTerm(LinkSystemFields.AddedClientViewID, 0);
            }

            query.EncryptionSupported = gateway.EncryptionSupported;

            using (var linkReader = query.ExecuteReader())
            {
                while (linkReader.Read())
                {
                    int masterId = linkReader.GetInt32(0);
                    int slaveId = linkReader.GetInt32(1);
                    if (slaveId > 0)
                        result[masterId].AddLink(link.Key.Id, slaveId, false);
                }
            }
        }

        /// <summary>
        /// Same as FillLinkedObjects but reads the shared CrossLinks table filtered by this link's
        /// id. The slave group id comes along because an any-reference link can point to objects of
        /// different groups.
        /// </summary>
        private static void FillAnyReferenceLinkedObjects(
            ComplexHierarchyReferenceGateway gateway,
            ParameterGroup link, // Link parameter group
            ICollection<int> masterIds,
            Dictionary<int, HierarchyLinkData> result)
        {
            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, gateway.Database)
                .AddField(Fields.CrossLinks.MasterID)
                .AddField(Fields.CrossLinks.SlaveGroupID)
                .AddField(Fields.CrossLinks.SlaveID)
                .WithTerm(Fields.CrossLinks.LinkID, link.Key.Id)
                .WithOneOfTerm(Fields.CrossLinks.MasterID, masterIds)
                .WithTerm(Fields.CrossLinks.DeleteChangeListID, 0);

            if (gateway.ClientViewId > 0)
            {
                query.WithOneOfTerm(Fields.CrossLinks.AddedClientViewID, new[] { 0, gateway.ClientViewId })
                    .WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.GreaterThan, gateway.ClientViewId);
            }
            else
            {
                query.WithTerm(Fields.CrossLinks.AddedClientViewID, 0);
            }

            query.EncryptionSupported = gateway.EncryptionSupported;

            using (var linkReader = query.ExecuteReader())
            {
                while (linkReader.Read())
                {
                    int masterId = linkReader.GetInt32(0);
                    int slaveGroupId = linkReader.GetInt32(1);
                    int slaveId = linkReader.GetInt32(2);
                    if (slaveId > 0)
                        result[masterId].AddAnyReferenceLink(link.Key.Id, slaveGroupId, slaveId, false);
                }
            }
        }

        /// <summary>
        /// Attaches structure type ids from UsingInStructures to the nomenclature links whose ids
        /// are in masterIds. This table gets no deletion or client-view filter, and rows with a
        /// structure type id of 0 or less are ignored.
        /// </summary>
        private static void FillStructureTypes(
            ComplexHierarchyReferenceGateway gateway,
            ICollection<int> masterIds,
            Dictionary<int, HierarchyLinkData> result)
        {
            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.UsingInStructures, gateway.Database);
            query.EncryptionSupported = gateway.EncryptionSupported;
            query.AddField(Fields.UsingInStructures.NomenclatureLinkId);
            query.AddField(Fields.UsingInStructures.StructureTypeId);
            query.Where.AddOneOfTerm(Fields.UsingInStructures.NomenclatureLinkId, masterIds);

            using (var linkReader = query.ExecuteReader())
            {
                while (linkReader.Read())
                {
                    int masterId = linkReader.GetInt32(0);
                    int structureId = linkReader.GetInt32(1);

                    if (structureId > 0)
                        result[masterId].AddStructureType(structureId);
                }
            }
        }

        /// <summary>
        /// Reads a link from the first column of the current row.
        /// </summary>
        public static HierarchyLinkData CreateLink(ComplexHierarchyReferenceGateway gateway, DbDataReader reader)
        {
            int i = 0;
            return CreateLink(gateway, reader, ref i);
        }

        /// <summary>
        /// Reads a link from the current row starting at column i and leaves i just past the
        /// columns it used, so callers can read further data from the same row. Columns must follow
        /// this order: the DefaultSystemFields, then the nomenclature, structure type, revision,
        /// activity date and design context blocks where they apply, then one column per group
        /// parameter.
        /// </summary>
        public static HierarchyLinkData CreateLink(ComplexHierarchyReferenceGateway gateway, DbDataReader reader, ref int i)
        {
            if (reader.IsDBNull(i))
            {
                // A null first column means no link row here; the index still skips the columns
                // this row would have occupied (system fields, parameters and the optional column
                // blocks), so a caller reading several entities from one row keeps its position.
                i += (ComplexHierarchyReferenceGateway.DefaultSystemFields.Length + gateway.HierarchyGroup.Parameters.Count);
                if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
                    i += 3;
                if (gateway.HierarchyGroup.SupportsStructureTypes)
                    i += 1;
                if (gateway.HierarchyGroup.SupportsRevisions && gateway.HierarchyGroup.SupportsConfigurationSettings)
                    i += 2;
                if (gateway.HierarchyGroup.SupportsActivityDates)
                    i += 2;
                if (gateway.HierarchyGroup.SupportsDesignContexts)
                    i += 4;

                return null;
            }

            HierarchyLinkData linkData = new HierarchyLinkData
            {
                Parameters = { Capacity = gateway.HierarchyGroup.Parameters.Count }
            };

            int defaultSystemFieldsLength = ComplexHierarchyReferenceGateway.DefaultSystemFields.Length;
            // The loop index is both the position in DefaultSystemFields and the reader column.
            // Entries the switch does not handle still advance the index, so their column is
            // skipped.
            for (; i < defaultSystemFieldsLength; ++i)
            {
                switch (ComplexHierarchyReferenceGateway.DefaultSystemFields[i])
                {
                    case SystemFields.PK:
                        linkData.PK = reader.GetInt32(i);
                        break;
                    case SystemFields.Id:
                        linkData.Id = reader.GetInt32(i);
                        break;
                    case SystemFields.ObjectId:
                        linkData.ObjectId = reader.GetInt32(i);
                        break;
                    case SystemFields.Version:
                        linkData.Version = reader.GetInt32(i);
                        break;
                    case SystemFields.ClientViewId:
                        linkData.ClientViewId = reader.GetInt32(i);
                        break;
                    case SystemFields.Guid:
                        linkData.Guid = reader.GetGuid(i);
                        break;
                    case SystemFields.Deleted:
                        linkData.Deleted = reader.GetInt32(i) > 0;
                        break;
                    case SystemFields.ParentId:
                        linkData.ParentId = reader.GetInt32(i);
                        break;
                    case SystemFields.IsMain:
                        linkData.IsMain = reader.GetInt32(i) > 0;
                        break;
                    case SystemFields.AuthorId:
                        linkData.AuthorId = reader.GetInt32(i);
                        break;
                    case SystemFields.CreationDate:
                        linkData.CreationDate = reader.GetDateTime(i);
                        break;
                    case SystemFields.EditorId:
                        linkData.EditorId = reader.GetInt32(i);
                        break;
                    case SystemFields.EditDate:
                        linkData.EditDate = reader.GetDateTime(i);
                        break;
                    case SystemFields.OnBehalfOf:
                        linkData.OnBehalfOf = reader.GetInt32(i);
                        break;
                    case SystemFields.CredentialId:
                        linkData.CredentialId = reader.GetInt32(i);
                        break;
                }
            }

            if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                linkData.ProductStructure = reader.GetInt32(i++);
                // In the nomenclature block only ProductStructure is required. A null inserted
                // product structure reads as 0, and a null original link id stays null.
                linkData.InsertedProductStructure = reader.IsDBNull(i) ? 0 : reader.GetInt32(i);
                i++;
                linkData.OriginalLinkId = reader.IsDBNull(i) ? (int?)null : reader.GetInt32(i);
                i++;
            }
            if (gateway.HierarchyGroup.SupportsStructureTypes)
            {
                linkData.StructureTypeId = reader.IsDBNull(i) ? 0 : reader.GetInt32(i);
                i++;
            }
            if (gateway.HierarchyGroup.SupportsRevisions && gateway.HierarchyGroup.SupportsConfigurationSettings)
            {
                // Revision settings take two columns and are read only when the group supports
                // both revisions and configuration settings.
                linkData.AutoSelectRevision = reader.GetInt32(i++) > 0;
                linkData.LogicalObjectGuid = reader.GetGuid(i++);
            }

            if (gateway.HierarchyGroup.SupportsActivityDates)
            {
                linkData.StartDate = reader.IsDBNull(i) ? new DateTime?() : reader.GetDateTime(i);
                i++;
                linkData.EndDate = reader.IsDBNull(i) ? new DateTime?() : reader.GetDateTime(i);
                i++;
            }

            if (gateway.HierarchyGroup.SupportsDesignContexts)
            {
                linkData.DesignContextId = reader.GetInt32(i);
                i++;
                linkData.SubstitutedLinkId = reader.GetInt32(i);
                i++;
                linkData.DeletedInDesignContext = (reader.GetInt32(i) > 0);
                i++;
                linkData.ConflictWithSubstitutedLink = reader.GetInt32(i);
                i++;
            }

            // Parameters are read only if the row has more columns after the fixed blocks. This
            // lets selects built without parameter fields still go through this reader.
            if (reader.FieldCount > i)
            {
                foreach (var parameter in gateway.HierarchyGroup.Parameters)
                {
                    Parameter linkParam = ParametersFactory.Create(parameter.Key.Id, null, parameter.CertificateGuid);
                    // A nullable parameter with a database null keeps no DataValue but is still
                    // added and still uses a column, so Parameters stays in the group's parameter
                    // order.
                    if (!parameter.Nullable || !reader.IsDBNull(i))
                    {
                        // Encrypted parameters are read with the declared ParameterType only when
                        // the gateway supports encryption; otherwise the RealParameterType read
                        // method is used.
                        linkParam.DataValue = parameter.Encrypted && gateway.EncryptionSupported
                            ? ParameterTypeInfo.GetReadMethod( parameter.ParameterType ).Invoke( reader, i )
                            : ParameterTypeInfo.GetReadMethod(parameter.RealParameterType).Invoke(reader, i);
                    }
                    linkData.Parameters.Add(linkParam);
                    i++;
                }
            }

            return linkData;
        }
    }
}
