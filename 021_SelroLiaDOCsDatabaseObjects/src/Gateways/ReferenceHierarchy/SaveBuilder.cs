/*
 * Saves a batch of hierarchy links between reference objects. The public SaveLinks either hands
 * nomenclature product-structure links to ProductStructuresGateway, or drops links with a zero
 * ObjectId or ParentId, prepares design contexts and default structure types, and runs the private
 * SaveLinks. That private pass checks access, loads link versions and fills PK and Id from the
 * database in CheckLinksState. It then splits the links into add, update and delete lists for the
 * insert, update and delete writers, after which default primary links are set. For the users
 * group it also tracks touched users and groups, rebuilds the session's access and sends
 * notifications; when asked, the saved links are read back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    /// <summary>
    /// Stateless helper: every member is static, and all shared data moves through parameters such
    /// as the gateway, the link lists and the ReferenceDataCache.
    /// </summary>
    internal static class SaveBuilder
    {
        /// <summary>
        /// Returns the saved links read back from the database when getResult is true, otherwise an
        /// empty list; a null dataCache is replaced by a fresh one so the helpers below can always
        /// ask it for gateways.
        /// </summary>
        public static List<HierarchyLinkData> SaveLinks(
            ComplexHierarchyReferenceGateway gateway,
            ICollection<HierarchyLinkData> links,
            bool getResult,
            bool changeStructureTypes,
            ImportContext importContext,
            List<int> editableStructures,
            ReferenceDataCache dataCache)
        {
            // The whole batch goes to the product-structure gateway only for the nomenclature
            // hierarchy and only if at least one link has a positive ProductStructure; its result
            // is returned as is, so getResult and every step below are not applied on that path.
            if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy && links.Any(l => l.ProductStructure > 0))
            {
                var productStructuresGateway = new ProductStructuresGateway(gateway);
                return productStructuresGateway.SaveLinks(links, importContext);
            }

            if (dataCache == null)
            {
                dataCache = new ReferenceDataCache();
            }

            // Tracking of users and groups runs only when the master group is the users group;
            // otherwise both lists stay null and are passed down as null.
            var trackChangedGroups = IsUsersParameterGroup(gateway);
            List<int> changedUserGroups = trackChangedGroups ? new List<int>() : null;
            List<int> processUsers = trackChangedGroups ? new List<int>() : null;

            if (trackChangedGroups)
            {
                // Collects each distinct user id that appears as object or parent, skipping links
                // with a zero end; for example links 3→1 and 4→1 give [3, 1, 4], sorted to [1, 3,
                // 4].
                foreach (var link in links)
                {
                    if (link.ObjectId == 0 || link.ParentId == 0)
                    {
                        continue;
                    }

                    if (!processUsers.Contains(link.ObjectId))
                    {
                        processUsers.Add(link.ObjectId);
                    }

                    if (!processUsers.Contains(link.ParentId))
                    {
                        processUsers.Add(link.ParentId);
                    }
                }

                processUsers.Sort();
            }

            var classesGateway = new ClassesGateway(gateway);

            // Existing links are left untouched, since SeparateLinks then drops every link with a
            // positive Id, only during an import that does not send versions and dates, runs in a
            // switched, Replace or Merge mode, appends objects, and has not yet marked this
            // hierarchy group as updated.
            var skipUpdate = importContext != null && !importContext.SendVersionAndDates
                                                   && (importContext.ModeSwitched != 0 || importContext.Mode == ImportMode.Replace || importContext.Mode == ImportMode.Merge)
                                                   && importContext.IsAppendMode(AppendModeOverride.Objects)
                                                   && !importContext.IsObjectUpdated(gateway.HierarchyGroup.Key.Guid);

            Dictionary<int, bool> objectsIsGroup = null;
            if (trackChangedGroups)
            {
                var users = new UsersGateway(gateway.Database, gateway.Session);
                // Maps each collected user id to whether it is a group; the keys are later
                // reported to the object cache as changed users.
                objectsIsGroup = users.GetIsGroupsInfo(processUsers);
            }

            // From here on, including the read-back result, only links with both ends set are
            // handled; the caller's original collection is still used for the logged objects,
            // notifications, the deleted check and credential checks.
            var linksToProcess = links.Where(link => link.ObjectId != 0 && link.ParentId != 0).ToList();
            var linkedObjectsData = default(ReferenceDataObjectCollection);
            if (gateway.MasterGroup.LogData)
            {
                // Loaded only when the master group logs data, and handed to the writers; it reads
                // objects for all input links, including those dropped above.
                linkedObjectsData = ReadAllLinkedObjects(gateway, links);
            }

            if (gateway.MasterGroup.SupportsDesignContexts)
            {
                // Design-context substitutes are checked before any writing, and only for master
                // groups that support design contexts.
                dataCache.GetDesignContextsGateway(gateway, gateway.MasterGroup.Key.Id).CheckCreatingSubstitutes(linksToProcess, importContext);
            }

            if (gateway.HierarchyGroup.SupportsStructureTypes)
            {
                // Empty structure types are filled with the default before SaveLinks, so the
                // writers see a type on every link.
                dataCache.GetStructureTypesGateway(gateway).SetDefaultStructureTypeIfEmpty(linksToProcess);
            }

            SaveLinks(gateway, linksToProcess, classesGateway, skipUpdate, objectsIsGroup, changeStructureTypes, changedUserGroups, linkedObjectsData, importContext, dataCache);

            // Runs on the filtered links after the writers have finished, and includes links that
            // are marked deleted.
            SetDefaultPrimaryLinks(gateway, linksToProcess);

            if (trackChangedGroups)
            {
                // Every tracked user or group id is reported to the object cache, whether or not
                // its own link changed.
                CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated(gateway.Database, gateway.MasterGroup.Key.Id, objectsIsGroup.Select(o => o.Key));

                if (links != null)
                {
                    // Each distinct object whose link in the batch has the administrators group as
                    // parent gets one access-rights notification, whether the link was added,
                    // updated or deleted.
                    links.Where(x => x.ParentId == UsersGateway.AdministratorsGroupId).Select(x => x.ObjectId).Distinct().ForEach(x => NotificationManager.NotifyAccessChanged(NotificationType.AccessRights, x));
                }

                // The current session's access is rebuilt when a user group changed or any input
                // link is deleted, so later rights checks in this session see the new membership.
                if (changedUserGroups.Count > 0 || links.Any(x => x.Deleted))
                {
                    gateway.Session.Access.Initialize(gateway.Session.UserId, gateway.Database);
                }

                if (importContext == null)
                {
                    // Outside imports only, credentials are checked for every object id in the
                    // input, including ids from dropped links.
                    AccessGateway.DisableBrokenCredentials(gateway.Database, links.Select(x => x.ObjectId).ToArray());
                }
            }

            // Cleared for every hierarchy group, not only the users group.
            AccessCache.Instance.ClearAccessRights();

            if (getResult)
            {
                // Deleted links are left out of the read-back except for the nomenclature master
                // group, where they are still requested.
                if (linksToProcess.Any(l => l.Deleted) && gateway.MasterGroup.Key.Guid != SystemParameterGroups.Nomenclature)
                {
                    linksToProcess = linksToProcess.Where(linkInfo => !linkInfo.Deleted).ToList();
                }

                var result = gateway.GetLinks(linksToProcess, true);

                // linksToProcess holds the same link objects as the input, so these Ids are the
                // ones as they stand after the save, and an Id assigned during the save counts
                // here too.
                var linksKeys = links.Select(x => x.Id).ToHashSet();

                foreach (var @group in result.Where(x => linksKeys.Contains(x.Id)))
                {
                    @group.ClearParameters();
                }

                return result;
            }

            // Callers that don't ask for a result still get a list, never null.
            return new List<HierarchyLinkData>(0);
        }

        private static bool IsUsersParameterGroup(ComplexHierarchyReferenceGateway gateway)
        {
            return gateway.MasterGroup.Key.Guid == SystemParameterGroups.Users;
        }

        /// <summary>
        /// Groups the links by ObjectId and asks PrimaryLinkBuilder to set a default primary link
        /// per object; empty input returns before any query is made.
        /// </summary>
        private static void SetDefaultPrimaryLinks(ComplexHierarchyReferenceGateway gateway, List<HierarchyLinkData> links)
        {
            if (links.Count == 0)
            {
                return;
            }

            // Keeps each object's links in input order.
            var objectIdMap = new Dictionary<int, List<HierarchyLinkData>>();
            foreach (var link in links)
            {
                if (!objectIdMap.TryGetValue(link.ObjectId, out var linksList))
                {
                    linksList = new List<HierarchyLinkData>();
                    objectIdMap[link.ObjectId] = linksList;
                }
                linksList.Add(link);
            }

            var existingPrimary = PrimaryLinkBuilder.PrimaryLinkExists(gateway, objectIdMap.Keys);
            // Every object in the batch is passed on, whether or not it already has a primary link.
            // For example, with links for objects 5, 5 and 7 and a primary found for 7 only, the
            // map holds 7 with its one link and 5 with its two links.
            var linksMap = existingPrimary.Count > 0
                ? existingPrimary.Union(objectIdMap.Keys).GroupBy(id => id).ToDictionary(id => id.First(), id => objectIdMap[id.First()])
                : links.GroupBy(link => link.ObjectId).ToDictionary(linksGroup => linksGroup.First().ObjectId, linksGroup => objectIdMap[linksGroup.First().ObjectId]);

            PrimaryLinkBuilder.SetDefaultPrimaryLink(gateway, linksMap, false);
        }

        /// <summary>
        /// Loads every object named as child or parent, deleted ones included, from the master
        /// group in one IsOneOf search; for example links 3→1 and 4→1 give the ids [3, 4, 1].
        /// </summary>
        private static ReferenceDataObjectCollection ReadAllLinkedObjects(ComplexHierarchyReferenceGateway gateway, ICollection<HierarchyLinkData> links)
        {
            var objectIds = links.Select(link => link.ObjectId).Concat(links.Select(link => link.ParentId)).Distinct().ToList();
            var loadSettings = new DataLoadSettings
            {
                Deleted = DeletedLoadSettings.Load,
                SearchTerms = new Data.Search.TermGroup(),
            };

            loadSettings.SearchTerms.AddTerm(gateway.MasterGroup.Key.Id, SystemFields.ObjectId, Data.Search.OperationType.IsOneOf, objectIds);
            loadSettings.LoadParameters.Groups.Add(gateway.MasterGroup.Key.Id);

            var gtw = new ReferenceGateway(gateway.Database, gateway.Session, gateway.MasterGroup.Key.Id);
            return gtw.GetReferenceData(loadSettings);
        }

        /// <summary>
        /// Order matters: access is validated before anything is read, PK and Id are filled by
        /// CheckLinksState before SeparateLinks relies on Id, and inserts and updates run before
        /// deletes.
        /// </summary>
        private static void SaveLinks(
            ComplexHierarchyReferenceGateway gateway,
            List<HierarchyLinkData> links,
            ClassesGateway classesGateway,
            bool skipUpdate,
            Dictionary<int, bool> objectsIsGroup,
            bool changeStructureTypes,
            List<int> changedUserGroups,
            ReferenceDataObjectCollection linkedObjectsData,
            ImportContext importContext,
            ReferenceDataCache dataCache)
        {
            ValidateAccess(gateway, links, dataCache);

            var parameterGroupsGateway = new ParameterGroupsGateway(gateway.Database, gateway.Session);

            var writeLinksGateway = new DataLogWriteLinksGateway(gateway, gateway.MasterGroup, gateway.HierarchyGroup);

            ParameterGroupCollection parameterGroups = null;
            Dictionary<Guid, HierarchyLinkData> linksParameters = null;

            if (gateway.MasterGroup.LogData)
            {
                // With logging on, the parameter group tree and each link's current parameters are
                // loaded before writing, so update and delete writers get the state before the
                // change; links not found by Guid are simply absent from the map.
                parameterGroups = parameterGroupsGateway.GetParameterGroupTree(gateway.MasterGroup.Key, LoadChildParameterGroupsMode.ReferencesOnly, true, true);

                var linksGateway = new ComplexHierarchyBasicReader(gateway.HierarchyGroup, gateway);
                linksParameters = new Dictionary<Guid, HierarchyLinkData>(links.Count);
                foreach (HierarchyLinkData link in links)
                {
                    HierarchyLinkData linkParameters = linksGateway.GetLinkParameters(link.Guid);
                    if (linkParameters != null)
                    {
                        linksParameters[link.Guid] = linkParameters;
                    }
                }
            }

            // Everything after this works on the links returned by LinksVersionReader, not on the
            // input list; if it returns none, nothing is checked or written.
            var linksVersion = LinksVersionReader.LoadLinksVersion(gateway, links, importContext);
            if (linksVersion.Count == 0)
            {
                return;
            }

            // Sets PK, and for Guid lookups also Id, on each link, which SeparateLinks then uses
            // to tell new links from existing ones.
            CheckLinksState(gateway, classesGateway, linksVersion, importContext);

            // разделяем ссылки на добавляемые, изменяемые и удаляемые
            SeparateLinks(gateway, linksVersion, skipUpdate, out var addingLinks, out var updatingLinks, out var deletingLinks);

            // Filled by the insert and delete writers; nothing here reads it afterwards.
            var changedUserObjects = new List<int>();
            var trackChangedGroups = IsUsersParameterGroup(gateway);

            // Если есть ссылки для добавления или изменения
            if (addingLinks.Count > 0 || updatingLinks.Count > 0)
            {
                // Проверяем комбинации Id и PK изменяемых и добавляемых ссылок
                var existingLinks = ExistingLinkChecker.GetAddedLinkGuids(gateway, linksVersion);

                // Добавляем ссылки
                InsertLinksWriter.Execute(gateway, addingLinks, existingLinks, trackChangedGroups, objectsIsGroup, changedUserGroups, changedUserObjects, linkedObjectsData, importContext, dataCache, parameterGroups, parameterGroupsGateway, writeLinksGateway);

                // Обновляем ссылки
                UpdateLinksWriter.Execute(gateway, updatingLinks, existingLinks, linkedObjectsData, importContext, dataCache, parameterGroups, parameterGroupsGateway, writeLinksGateway, linksParameters);
            }

            // Удаление ссылок
            DeleteLinksWriter.Execute(gateway, deletingLinks, parameterGroups, trackChangedGroups, objectsIsGroup, changedUserGroups, changedUserObjects, linkedObjectsData, writeLinksGateway, linksParameters, dataCache);
        }

        /// <summary>
        /// A link with Id &lt;= 0 is new and is added unless marked deleted, in which case it is
        /// dropped; a positive Id goes to deleting or updating, or nowhere when skipUpdate is set.
        /// For example, with skipUpdate false, Ids 0, 0 (deleted), 5 and 6 (deleted) give adding
        /// [0], updating [5] and deleting [6].
        /// </summary>
        private static void SeparateLinks(
            ComplexHierarchyReferenceGateway gateway,
            List<HierarchyLinkData> links,
            bool skipUpdate,
            out List<HierarchyLinkData> addingLinks,
            out List<HierarchyLinkData> updatingLinks,
            out List<HierarchyLinkData> deletingLinks)
        {
            addingLinks = new List<HierarchyLinkData>(links.Count);
            updatingLinks = new List<HierarchyLinkData>(links.Count);
            deletingLinks = new List<HierarchyLinkData>(links.Count);

            foreach (var link in links)
            {
                if (link.Id <= 0)
                {
                    if (!link.Deleted)
                    {
                        addingLinks.Add(link);
                    }
                }
                else
                {
                    if (skipUpdate)
                    {
                        continue;
                    }

                    if (link.Deleted)
                    {
                        deletingLinks.Add(link);
                    }
                    else
                    {
                        updatingLinks.Add(link);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the master objects once per distinct ObjectId and records for each whether its
        /// class supports multiple attachment; objects not returned get no entry.
        /// </summary>
        private static Dictionary<int, bool> GetSupportMultiAttachmentMap(ComplexHierarchyReferenceGateway gateway, ClassesGateway classesGateway, List<HierarchyLinkData> links)
        {
            var supportMultiAttachmentMap = new Dictionary<int, bool>(links.Count);

            var masterGroupGateway = new ReferenceGateway(gateway, gateway.MasterGroup);
            var masterObjects = masterGroupGateway.GetRecords(links.Select(l => l.ObjectId).Distinct().ToArray(), new DataLoadSettings());
            foreach (var masterObject in (List<ReferenceDataObject>)masterObjects.GetObjects())
            {
                var supportMultiAttachment = classesGateway.CheckSupportMultiAttachment(masterObject.ClassId);
                supportMultiAttachmentMap[masterObject.Key.Id] = supportMultiAttachment;
            }

            return supportMultiAttachmentMap;
        }

        private static bool GetSupportMultiAttachment(Dictionary<int, bool> supportMultiAttachmentMap, HierarchyLinkData link)
        {
            // A missing entry counts as false, so links of objects that weren't loaded are matched
            // by parent and object pair.
            return supportMultiAttachmentMap.TryGetValue(link.ObjectId, out var r) && r;
        }

        /// <summary>
        /// Picks how PK and Id are read back: imports always match by parent and object pair
        /// through CheckLinksStateCore; outside imports, nomenclature links and links whose class
        /// supports multiple attachment are matched by Id, and the rest by pair.
        /// </summary>
        private static void CheckLinksState(ComplexHierarchyReferenceGateway gateway, ClassesGateway classesGateway, List<HierarchyLinkData> links, ImportContext importContext)
        {
            if (importContext == null)
            {
                // Для объектов Номенклатуры делать запрос по идентификаторам самый быстрый
                if (gateway.MasterGroup.Key.Guid == SystemParameterGroups.Nomenclature)
                {
                    CheckLinksStateByIdCore(gateway, links);
                }
                else
                {
                    var supportMultiAttachmentMap = GetSupportMultiAttachmentMap(gateway, classesGateway, links);

                    foreach (var group in links.GroupBy(l => GetSupportMultiAttachment(supportMultiAttachmentMap, l)))
                    {
                        var subLinks = group.TakeCollection();
                        var supportMultiAttachment = group.Key;
                        if (supportMultiAttachment)
                        {
                            CheckLinksStateByIdCore(gateway, subLinks);
                        }
                        else
                        {
                            CheckLinksStateCore(gateway, subLinks);
                        }
                    }
                }
            }
            else
            {
                CheckLinksStateCore(gateway, links);
            }
        }

        /// <summary>
        /// Ids from all links, including non-positive ones, are split with Batch by the database's
        /// in-list limit, one query per batch; only links with a positive Id are in the map that
        /// results are written to.
        /// </summary>
        private static void CheckLinksStateByIdCore(ComplexHierarchyReferenceGateway gateway, ICollection<HierarchyLinkData> links)
        {
            var dataList = BuildIdMap(links);
            // Returns without any query when no link has a positive Id.
            if (dataList.Count == 0)
            {
                return;
            }

            foreach (var batch in links.Select(l => l.Id).Batch(gateway.Database.Features.MaxInListItemsCount))
            {
                var query = BuildLinkStateByIdQuery(gateway, batch.ToArray());
                ReadLinkStates(query, dataList);
            }
        }

        /// <summary>
        /// Matches by Guid in a single query with no batching; returns early only when the link
        /// collection is empty.
        /// </summary>
        private static void CheckLinksStateCore(ComplexHierarchyReferenceGateway gateway, ICollection<HierarchyLinkData> links)
        {
            var dataList = BuildGuidMap(links);
            if (dataList.Count == 0)
            {
                return;
            }

            var query = BuildLinkStateQuery(gateway, links);
            ReadLinkStates(query, dataList);
        }

        private static Dictionary<int, HierarchyLinkData> BuildIdMap(ICollection<HierarchyLinkData> links)
        {
            var dataList = new Dictionary<int, HierarchyLinkData>(links.Count);
            // для удаленных ссылок нужно игнорировать если Id = 0
            foreach (var link in links)
            {
                if (link.Id > 0)
                {
                    dataList[link.Id] = link;
                }
            }

            return dataList;
        }

        /// <summary>
        /// A later link with the same Guid replaces an earlier one, so only the last one gets its
        /// PK and Id set.
        /// </summary>
        private static Dictionary<Guid, HierarchyLinkData> BuildGuidMap(ICollection<HierarchyLinkData> links)
        {
            var dataList = new Dictionary<Guid, HierarchyLinkData>(links.Count);
            foreach (var link in links)
            {
                dataList[link.Guid] = link;
            }

            return dataList;
        }

        /// <summary>
        /// Sets only PK, on links found by Id; rows whose Id isn't in the map are ignored. The
        /// DatabaseSession is opened before the reader and disposed after it.
        /// </summary>
        private static void ReadLinkStates(SelectQueryBuilder query, Dictionary<int, HierarchyLinkData> dataList)
        {
            using (new DatabaseSession(query.Database))
            using (DbDataReader reader = query.ExecuteReader())
            {
                int pkOrdinal = reader.GetOrdinal(SystemFields.Id.EnumToString());
                int idOrdinal = reader.GetOrdinal(SystemFields.Id.EnumToString());

                while (reader.Read())
                {
                    var linkId = reader.GetInt32(idOrdinal);

                    if (dataList.TryGetValue(linkId, out var data))
                    {
                        data.PK = reader.GetInt32(pkOrdinal);
                    }
                }
            }
        }

        /// <summary>
        /// Sets both PK and Id on links found by Guid, which is how a link arriving without an Id
        /// can get the Id of an existing record.
        /// </summary>
        private static void ReadLinkStates(SelectQueryBuilder query, Dictionary<Guid, HierarchyLinkData> dataList)
        {
            using (new DatabaseSession(query.Database))
            using (DbDataReader reader = query.ExecuteReader())
            {
                int pkOrdinal = reader.GetOrdinal(SystemFields.Id.EnumToString());
                int idOrdinal = reader.GetOrdinal(SystemFields.Id.EnumToString());
                int guidOrdinal = reader.GetOrdinal(SystemFields.Guid.EnumToString());

                while (reader.Read())
                {
                    var linkGuid = reader.GetGuid(guidOrdinal);

                    if (dataList.TryGetValue(linkGuid, out var data))
                    {
                        data.PK = reader.GetInt32(pkOrdinal);
                        data.Id = reader.GetInt32(idOrdinal);
                    }
                }
            }
        }

        /// <summary>
        /// Shared base for both state queries: selects Id from the hierarchy table under the
        /// gateway's alias, adds the gateway's extra terms with deleted rows included so deleted
        /// links are found too, and takes over the gateway's encryption setting.
        /// </summary>
        private static SelectQueryBuilder BuildLinkStateQueryCore(ComplexHierarchyReferenceGateway gateway)
        {
            var alias = gateway.Alias(gateway.HierarchyGroup);
            var query = SelectQueryBuilder.Create(gateway.HierarchyGroup, alias, gateway.Database)
                                        .SetQueryName("A0DAFB24-3DB5-4E9B-8230-8ECB27B28BF7")
                                        .AddField(alias, SystemFields.Id)
                                        .WithContext();

            gateway.AddAdditionalTerms(query.Where, alias, DeletedLoadSettings.Load, 0);
            query.EncryptionSupported = gateway.EncryptionSupported;
            return query;
        }

        private static SelectQueryBuilder BuildLinkStateQuery(ComplexHierarchyReferenceGateway gateway, ICollection<HierarchyLinkData> links)
        {
            var logicalOperation = Data.Search.OperationType.Equal.GetOperation();

            // Distinct parent and object pairs, so a pair repeated in the batch yields one
            // constant row.
            var links2 = links.Select(x => new { ParentId = x.ParentId, ObjectId = x.ObjectId }).ToHashSet();

            var query = BuildLinkStateQueryCore(gateway);
            var alias = query.SelectAlias;

            query.AddField(alias, SystemFields.Guid);

            // Builds a constant row set named d with one row per pair, holding the parent as
            // SourceObjectId alongside the ObjectId.
            var data = ConstantSelectQueryBuilder.Create("d", query.Database, links2.Count, true);

            foreach (var link in links2)
            {
                data.SetFieldValue(SystemFields.SourceObjectId, link.ParentId);
                data.SetFieldValue(SystemFields.ObjectId, link.ObjectId);
            }

            // Joins the hierarchy rows to d on ParentId = SourceObjectId and ObjectId = ObjectId.
            var join = query.AddJoinQuery(data, "d", JoinType.LeftOuter);

            join.On.AddTerm(alias, SystemFields.ParentId, logicalOperation, "d", SystemFields.SourceObjectId);
            join.On.AddTerm(alias, SystemFields.ObjectId, logicalOperation, "d", SystemFields.ObjectId);

            return query;
        }

        private static SelectQueryBuilder BuildLinkStateByIdQuery(ComplexHierarchyReferenceGateway gateway, ICollection<int> ids)
        {
            var query = BuildLinkStateQueryCore(gateway);
            var alias = query.SelectAlias;
            // Limits rows to the given Ids, combined by And with the base terms.
            query.WithOneOfTerm(alias, SystemFields.Id, ids, LogicalOperatorType.And);

            return query;
        }

        /// <summary>
        /// Administrators skip all checks unless AccessGateway.AccessRightsChecksAdmins is set;
        /// otherwise each link is checked in order, and the first denial throws before any writer
        /// runs.
        /// </summary>
        private static void ValidateAccess(ComplexHierarchyReferenceGateway gateway, ICollection<HierarchyLinkData> links, ReferenceDataCache dataCache)
        {
            if (gateway.Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
            {
                return;
            }

            foreach (var link in links)
            {
                ValidateLinkAccess(gateway, link, dataCache);
            }

            // Nomenclature links also need access to their structure types.
            if (gateway.MasterGroup.Key.Guid == SystemParameterGroups.Nomenclature)
            {
                var structureTypeGateway = dataCache.GetStructureTypesGateway(gateway);
                structureTypeGateway.ValidateStructureTypesAccess(links);
            }
        }

        /// <summary>
        /// Without a design context the user needs ObjectDelete (for deleted links) or ObjectEdit
        /// on the parent object; with one, only ObjectRead on the design context is checked. Each
        /// denial is written to the access log before the fault is thrown.
        /// </summary>
        private static void ValidateLinkAccess(ComplexHierarchyReferenceGateway gateway, HierarchyLinkData link, ReferenceDataCache dataCache)
        {
            var masterGroupId = gateway.MasterGroup.Key.Id;
            AccessCommandId accessCommand;
            AllowedObjectInfo allowedObjectInfo;

            var designContextId = 0;
            // Design context ids are ignored for master groups that don't support them, so those
            // links always take the parent check.
            if (gateway.MasterGroup.SupportsDesignContexts)
            {
                designContextId = link.DesignContextId;
            }

            if (designContextId == 0)
            {
                accessCommand = link.Deleted ? AccessCommandId.ObjectDelete : AccessCommandId.ObjectEdit;
                if (!gateway.AccessGateway.IsCommandAllowed(accessCommand, masterGroupId, link.ParentId, out allowedObjectInfo))
                {
                    LogChangeReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId, gateway.MasterGroup.Key.Guid, link.ParentId);

                    // The message names the parent by its loaded name, or by its id when no object
                    // comes back.
                    string parentObjectName = ReferenceSimpleObjectsLoader.LoadSimpleObjects(gateway.Database, 0, masterGroupId, new[] { link.ParentId }).TryGetValue(link.ParentId, out var parentObject)
                        ? parentObject.Name
                        : link.ParentId.ToString();

                    var message = string.Format(Strings.Texts.NoRightsToEditStructureOfObject, parentObjectName);
                    throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
                }
            }
            else
            {
                var designContextsGroup = ParameterGroupCache.Get(SystemParameterGroups.DesignContexts);
                if (!gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectRead, designContextsGroup.Key.Id, designContextId, out allowedObjectInfo))
                {
                    LogChangeReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId, designContextsGroup.Key.Guid, designContextId);
                    var message = string.Format(Strings.Texts.NoRightsToEditObject, designContextId, designContextsGroup.Caption);
                    throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
                }
            }
        }

        /// <summary>
        /// Builds an access log record of type ChangeReferenceObjectDenied for the given user,
        /// host, group Guid and object id.
        /// </summary>
        private static void LogChangeReferenceObjectDenied(int userId, int hostId, Guid groupId, int objectId)
        {
            WriteToLog(new AccessesLogRecord(Data.Logging.AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied, userId, hostId, groupId, objectId));
        }

        private static void WriteToLog(AccessesLogRecord logRecord)
        {
            // A new writer is created for every record.
            var writer = new WriterAccessesLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
