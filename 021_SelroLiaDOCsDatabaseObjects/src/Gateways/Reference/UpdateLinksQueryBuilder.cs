/*
 * Appends queries to context.Batch that add or delete link records when reference objects are
 * saved, either for one object or for lists of objects grouped by link parameter group. The
 * single-object Build walks the link groups under the main group and picks a path by link type:
 * any-reference cross links, desktop links that carry versions, or plain links. Plain links are
 * sorted by BuildLinksMap into direction buckets, and each bucket is cut into packets sized by
 * database row limits. The list Build makes a context per parameter group and hands each one to
 * BuildCore, which picks its path by link type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    /// <summary>
    /// Holds no state. Every call takes its gateways and its target batch from the context it
    /// receives.
    /// </summary>
    internal static class UpdateLinksQueryBuilder
    {
        /// <summary>
        /// Построение запросов для обновления в конкретном объекте из списка (вызывается при сохранении объекта)
        /// </summary>
        public static void Build(BatchBuildersContext context, bool adding, ReferenceDataObject dataObject, int mainGroupId)
        {
            Database.DatabaseGateway database = context.ReferenceGateway.Database;
            ClientSessionData session = context.ReferenceGateway.Session;
            ParameterGroup group = context.ReferenceGateway.Group;
            int clientViewId = context.ReferenceGateway.ClientViewId;
            bool encryptionSupported = context.ReferenceGateway.EncryptionSupported;

            // One builder is created per call and shared by every link group processed below.
            LinkQueriesBuilder linksBuilder = new LinkQueriesBuilder(database, session, group, clientViewId, encryptionSupported);
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(context.ReferenceGateway);
            AccessGateway accessGateway = new AccessGateway(database, session);

            // Only the link groups that belong to mainGroupId are visited.
            List<ParameterGroup> links = context.ParameterGroups.GetLinks(mainGroupId);

            int objectId = dataObject.Key.Id;

            foreach (ParameterGroup linkGroup in links)
            {
                // Any group that is not a Link group aborts the whole build. Queries already
                // appended to context.Batch for earlier groups stay in the batch.
                if (linkGroup.GroupType != ParameterGroupType.Link)
                    throw new InvalidOperationException("Save links queries build error");

                // Groups with any other activity status are skipped without producing queries.
                if (linkGroup.ActivityStatus == GroupActivityStatus.Normal)
                {
                    if (linkGroup.LinkType == LinkType.AnyReference)
                    {

                        List<AnyReferenceLink> reverseLinks = dataObject.GetAnyReferenceLinks(linkGroup.Key.Id);

                        if (!reverseLinks.IsNullOrEmpty())
                        {
                            foreach (AnyReferenceLink anyReferenceLink in reverseLinks)
                            {
                                // A link with a zero group id or zero object id is incomplete and
                                // is ignored.
                                if (anyReferenceLink.GroupId == 0 || anyReferenceLink.ObjectId == 0)
                                    continue;

                                // A deleted link produces delete queries only when an existing
                                // object is updated, since a newly added object has nothing stored
                                // to delete. The continue keeps a deleted link from reaching the
                                // add call.
                                if (anyReferenceLink.Deleted)
                                {
                                    if (!adding)
                                        linksBuilder.BuildDeleteCrossLinkQueries(context.Batch, linkGroup, anyReferenceLink, mainGroupId, objectId);

                                    continue;
                                }

                                linksBuilder.BuildAddCrossLinkQueries(context.Batch, linkGroup, anyReferenceLink, mainGroupId, objectId, adding);
                            }
                        }
                    }
                    else if (linkGroup.SupportsDesktop)
                    {
                        List<ObjectVersion> links2 = dataObject.GetDesktopLinks(linkGroup.Key.Id);

                        if (!links2.IsNullOrEmpty())
                        {
                            // The check runs only for objects of the gateway's own group whose
                            // link group has access enabled. A denial of LinkRemove hits continue,
                            // which skips the rest of this link group, deleted links included.
                            if (!adding && group.Key.Id == mainGroupId && linkGroup.IsAccessEnabled() && !accessGateway.IsCommandAllowed(AccessCommandId.LinkRemove, group, objectId, linkGroup.Key.Id, out AllowedObjectInfo _))
                                continue;

                            // Zero ids are dropped, because their sign cannot carry a direction
                            // and they name no object.
                            var commands = links2.Where(o => o.ObjectId != 0);

                            foreach (ObjectVersion command in commands)
                            {
                                // The link is stored in reverse when this group is not the link's
                                // master, or when the id is negative. Math.Abs then gives the real
                                // id. Example: mainGroupId 5, MasterGroupId 5, ObjectId -12 gives
                                // reverse true and slave id 12.
                                bool reverse = linkGroup.MasterGroupId != mainGroupId || (command.ObjectId < 0);
                                linksBuilder.BuildAddLinkQueries(context.Batch, adding, linkGroup, reverse, objectId, Math.Abs(command.ObjectId), dataObject.Version, command.Version, false);
                            }
                        }

                        if (!adding)
                        {
                            List<ObjectVersion> deletedLinks = dataObject.GetDeletedDesktopLinks(linkGroup.Key.Id);

                            if (!deletedLinks.IsNullOrEmpty())
                            {
                                // A denial here also skips to the next link group.
                                if (group.Key.Id == mainGroupId && linkGroup.IsAccessEnabled() && !accessGateway.IsCommandAllowed(AccessCommandId.LinkRemove, group, objectId, linkGroup.Key.Id, out AllowedObjectInfo _))
                                    continue;

                                var commands = deletedLinks.Where(o => o.ObjectId != 0);

                                foreach (ObjectVersion command in commands)
                                {
                                    bool reverse = linkGroup.MasterGroupId != mainGroupId || (command.ObjectId < 0);
                                    linksBuilder.BuildDeleteLinkQueries(context.Batch, linkGroup, reverse, objectId, Math.Abs(command.ObjectId), dataObject.Version, command.Version, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        List<int> linkObjects = dataObject.GetLinks(linkGroup.Key.Id);

                        if (!linkObjects.IsNullOrEmpty())
                        {
                            //проверяем прав доступа на добавления ссылок
                            if (!LinkActionMapBuilder.CheckAddAccess(context.ReferenceGateway.AccessGateway, context.ReferenceGateway.Group, linkGroup, mainGroupId, adding, objectId))
                                continue;

                            // A link whose master is a Table group is measured against that
                            // table's own master. Example: MasterGroupId 7 is a Table whose
                            // MasterGroupId is 3, so masterMainGroupId becomes 3 and direction is
                            // decided against 3.
                            ParameterGroup linkParameterGroup = parameterGroupsGateway.GetParameterGroup(linkGroup.MasterGroupId, true);
                            int masterMainGroupId = linkParameterGroup.GroupType == ParameterGroupType.Table ? linkParameterGroup.MasterGroupId : linkGroup.MasterGroupId;
                            BuildAddLinks(context, mainGroupId, masterMainGroupId, adding, linkGroup, linksBuilder, objectId, linkObjects);
                        }

                        if (!adding)
                        {
                            //проверяем прав доступа на удаление ссылок
                            linkObjects = dataObject.GetDeletedLinks(linkGroup.Key.Id);

                            // Delete queries are built only when there are deleted ids and removal
                            // is allowed for this object.
                            if (!linkObjects.IsNullOrEmpty() && LinkActionMapBuilder.CheckRemoveAccess(context.ReferenceGateway.AccessGateway, context.ReferenceGateway.Group, linkGroup, mainGroupId, objectId))
                            {
                                BuildDeleteLinks(context, mainGroupId, linkGroup, linksBuilder, objectId, linkObjects);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every packet in each direction bucket, a single link goes to the per-link builder
        /// with both versions 0. Larger packets go to one multi-row builder call.
        /// </summary>
        private static void BuildAddLinks(BatchBuildersContext context, int mainGroupId, int masterMainGroupId, bool adding, ParameterGroup linkGroup, LinkQueriesBuilder linksBuilder, int objectId, List<int> linkObjects)
        {
            // Packets are capped by the database's maximum rows per insert.
            var map = BuildLinksMap(mainGroupId, masterMainGroupId, objectId, linkObjects, context.Database.Features.MaxRowsPerInsert);

            foreach (var keyValue in map)
            {
                bool reverse = keyValue.Key;

                foreach (List<LinkSaveData> links in keyValue.Value)
                {
                    if (links.Count == 1)
                    {
                        var link = links[0];
                        linksBuilder.BuildAddLinkQueries(context.Batch, adding, linkGroup, reverse, link.MasterId, link.SlaveId, 0, 0, false);
                    }
                    else
                    {
                        new MultipleLinkQueriesBuilder(context.ReferenceGateway).BuildAddLinkQueries(linkGroup, context.Batch, adding, reverse, links, false, false, false);
                    }
                }
            }
        }

        private static void BuildDeleteLinks(BatchBuildersContext context, int mainGroupId, ParameterGroup linkGroup, LinkQueriesBuilder linksBuilder, int objectId, List<int> linkObjects)
        {
            // Deletion compares direction against linkGroup.MasterGroupId directly, without the
            // Table lookup used for additions, and caps packets by the maximum rows per delete.
            var map = BuildLinksMap(mainGroupId, linkGroup.MasterGroupId, objectId, linkObjects, context.Database.Features.MaxRowsPerDelete);

            foreach (var keyValue in map)
            {
                bool reverse = keyValue.Key;

                foreach (List<LinkSaveData> links in keyValue.Value)
                {
                    if (links.Count == 1)
                    {
                        LinkSaveData link = links[0];
                        linksBuilder.BuildDeleteLinkQueries(context.Batch, linkGroup, reverse, link.MasterId, link.SlaveId, 0, 0, false);
                    }
                    else
                    {
                        new MultipleLinkQueriesBuilder(context.ReferenceGateway).BuildDeleteLinkQueries(linkGroup, context.Batch, reverse, links, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at most two entries, keyed by direction. Each entry is a list of packets holding
        /// at most packetSize links. Example: packetSize 2, main and master group equal, ids [4, 0,
        /// -6, 8, 9]. The 0 is dropped, false maps to [[4, 8], [9]], and true maps to [[6]].
        /// </summary>
        private static Dictionary<bool, List<List<LinkSaveData>>> BuildLinksMap(int mainGroupId, int masterMainGroupId, int objectId, List<int> linkObjects, int packetSize)
        {
            Dictionary<bool, List<List<LinkSaveData>>> map = new Dictionary<bool, List<List<LinkSaveData>>>(2);

            var objects = linkObjects.Where(id => id != 0);

            foreach (int linkObject in objects)
            {
                // A negative id forces reverse even when this group is the master, as in the
                // desktop path.
                bool reverse = (masterMainGroupId != mainGroupId) || (linkObject < 0);

                if (!map.TryGetValue(reverse, out List<List<LinkSaveData>> links))
                    map.Add(reverse, links = new List<List<LinkSaveData>>());

                // Only the last packet is filled. A new packet starts when there is none yet or
                // the last one has reached packetSize.
                var bindings = links.LastOrDefault();

                if (bindings == null || bindings.Count == packetSize)
                    links.Add(bindings = new List<LinkSaveData>(packetSize));

                // The stored id is made positive, because the direction now lives in the map key.
                bindings.Add(new LinkSaveData(objectId, Math.Abs(linkObject), reverse));
            }

            return map;
        }

        /// <summary>
        /// Построение запросов для обновления списка объектов
        /// </summary>
        public static void Build(BatchBuildersContext context, bool adding, int mainGroupId, Dictionary<ParameterGroup, List<TempDataObject>> linksDataMap)
        {
            // When the gateway ignores links, no queries are built for any group.
            if (context.ReferenceGateway.IgnoreLinks)
                return;

            foreach (var keyValue in linksDataMap)
            {
                // Each parameter group gets its own context, which carries the import context
                // along.
                BuildCore(new BatchBuildersContext(context, keyValue.Key, context.ImportContext), adding, mainGroupId, keyValue.Value);
            }
        }

        private static void BuildCore(BatchBuildersContext context, bool adding, int mainGroupId, List<TempDataObject> dataList)
        {
            MultipleLinkQueriesBuilder linksBuilder = new MultipleLinkQueriesBuilder(context.ReferenceGateway);

            // Search-query links produce no queries.
            if (context.ParameterGroup.LinkType == LinkType.SearchQuery)
                return;

            if (context.ParameterGroup.LinkType == LinkType.AnyReference)
            {
                // The action map builder returns two maps keyed by int. They are passed on as
                // destination-to-source and source-to-destination maps.
                var linkMap = AnyReferenceLinkActionMapBuilder.BuildLinkMaps(context.ParameterGroup, adding, dataList);
                Dictionary<int, List<AnyReferenceLink>> linksDestinationToSourceIds = linkMap.Item1;
                Dictionary<int, List<AnyReferenceLink>> linksSourceToDestinationIds = linkMap.Item2;

                linksBuilder.BuildCrossLinkQueries(context.ParameterGroup, context.Batch, adding, mainGroupId, linksDestinationToSourceIds, linksSourceToDestinationIds);

                return;
            }

            if (context.ParameterGroup.SupportsDesktop)
            {
                ParameterGroup group = context.ReferenceGateway.Group;
                LinkQueriesBuilder linksBuilder2 = new LinkQueriesBuilder(context.ReferenceGateway);

                foreach (TempDataObject tempData in dataList)
                {
                    ReferenceDataObject dataObject = tempData.DataObject;

                    List<ObjectVersion> links = dataObject.GetDesktopLinks(context.ParameterGroup.Key.Id);

                    if (!links.IsNullOrEmpty())
                    {
                        // Unlike the single-object path, a denial here skips only this data object
                        // and its deleted links. The loop then moves on to the next object in the
                        // list.
                        if (!adding && group.Key.Id == mainGroupId && context.ParameterGroup.IsAccessEnabled() && !context.ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.LinkRemove, group, dataObject.Key.Id, context.ParameterGroup.Key.Id, out AllowedObjectInfo _))
                            continue;

                        var commands = links.Where(o => o.ObjectId != 0);

                        foreach (ObjectVersion command in commands)
                        {
                            // Direction follows the same rule as for a single object: a foreign
                            // master or a negative id means reverse.
                            bool reverse = context.ParameterGroup.MasterGroupId != mainGroupId || (command.ObjectId < 0);
                            linksBuilder2.BuildAddLinkQueries(context.Batch, adding, context.ParameterGroup, reverse, dataObject.Key.Id, Math.Abs(command.ObjectId), dataObject.Version, command.Version, false);
                        }
                    }

                    if (!adding)
                    {
                        links = dataObject.GetDeletedDesktopLinks(context.ParameterGroup.Key.Id);

                        if (!links.IsNullOrEmpty())
                        {
                            // A denial here also moves on to the next data object.
                            if (group.Key.Id == mainGroupId && context.ParameterGroup.IsAccessEnabled() && !context.ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.LinkRemove, group, dataObject.Key.Id, context.ParameterGroup.Key.Id, out AllowedObjectInfo _))
                                continue;

                            var commands = links.Where(o => o.ObjectId != 0);

                            foreach (ObjectVersion command in commands)
                            {
                                bool reverse = context.ParameterGroup.MasterGroupId != mainGroupId || (command.ObjectId < 0);
                                linksBuilder2.BuildDeleteLinkQueries(context.Batch, context.ParameterGroup, reverse, dataObject.Key.Id, Math.Abs(command.ObjectId), dataObject.Version, command.Version, false);
                            }
                        }
                    }
                }
            }
            else
            {
                // Both maps are keyed by direction and then by an int id, with lists of int ids as
                // values.
                var linkMaps = LinkActionMapBuilder.BuildLinkMaps(context.ReferenceGateway, mainGroupId, context.ParameterGroup, adding, dataList);
                Dictionary<bool, Dictionary<int, List<int>>> linkMasterToSlaveMap = linkMaps.Item1;
                Dictionary<bool, Dictionary<int, List<int>>> linkSlaveToMasterMap = linkMaps.Item2;

                // Merge mode is taken from the import context and is false when there is no import
                // context.
                linksBuilder.BuildLinkQueries(context.ParameterGroup, context.Batch, adding, linkMasterToSlaveMap, linkSlaveToMasterMap, false, context.ImportContext?.IsMergeMode ?? false);
            }
        }
    }
}
