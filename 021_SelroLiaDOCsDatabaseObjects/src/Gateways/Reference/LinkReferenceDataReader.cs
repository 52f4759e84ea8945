/*
 * Loads the records reachable from one record, either through a link group or through a
 * one-to-many child table, as a ReferenceDataObjectCollection. GetLinkReferenceData resolves the
 * link group and checks link read access. It then either hands an any-reference link to one of two
 * private helpers or builds one select over the target group joined to the link data. The sign of
 * the link group id picks the direction: its absolute value names the group, and a negative value
 * reads the opposite side. Every path adds rows to one ReferenceObjectsCollection through
 * DataObjectReader.Fill, inside one DatabaseSession.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

using OperationType = SelroLia.DOCs.Data.Search.OperationType;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    internal static class LinkReferenceDataReader
    {
        /// <summary>
        /// Возвращает коллекцию объектов, связанных выбранным объектом по выбранной ссылке.
        /// </summary>
        public static ReferenceDataObjectCollection GetLinkReferenceData(
            ReferenceGateway gateway, 
            DataLoadSettings loadSettings, 
            Int32 linkGroupId, 
            Int32 masterRecordId,
            SessionContext sessionContext)
        {
            // Record ids must be positive; a zero or negative master id is rejected before any
            // database work.
            if (masterRecordId <= 0)
                throw new ArgumentOutOfRangeException(nameof(masterRecordId));

            // Shared result buffer: every early return below still converts it, so a denied or
            // inactive link yields an empty collection rather than null.
            var result = new ReferenceObjectsCollection(4);

            // The session spans all queries of the call, including those the helper methods run,
            // and is disposed on every return path.
            using (var databaseSession = new DatabaseSession(gateway.Database))
            {
                var groupsGateway = new ParameterGroupsGateway(gateway);
                // Math.Abs strips the direction sign, so -7 and 7 both load group 7.
                var linkGroup = groupsGateway.GetParameterGroup(Math.Abs(linkGroupId), true, true, true);

                // The check runs only for link groups with access control enabled; a refused
                // LinkRead command for this master record returns the empty result instead of
                // throwing.
                if (linkGroup.IsLink && linkGroup.IsAccessEnabled() &&
                    !new AccessGateway(gateway.Database, gateway.Session)
                        .IsCommandAllowed(AccessCommandId.LinkRead, gateway.Group, masterRecordId, linkGroup.Key.Id, out _))
                {
                    return result.GetObjects();
                }

                // Any-reference links are dispatched before the activity check on the link group
                // below, so only the helpers' own activity checks apply to them.
                if (linkGroup.LinkType == LinkType.AnyReference)
                {
                    // A positive id reads the objects this record links to; a negative id treats
                    // this record as the slave and reads the master objects that link to it.
                    if (linkGroupId > 0)
                        FillAnyReferenceLinks(gateway, result, loadSettings, linkGroup, masterRecordId, sessionContext);
                    else
                        FillAnyReferenceLinkMasters(gateway, result, loadSettings, linkGroup, masterRecordId, groupsGateway.GetParameterGroups(loadSettings));

                    return result.GetObjects();
                }

                // Неактивная группа
                if (linkGroup.ActivityStatus != GroupActivityStatus.Normal)
                    return result.GetObjects();

                var groups = groupsGateway.GetParameterGroups(loadSettings);

                // Filled by ReferenceDataQueryBuilder.Build and then passed to
                // DataObjectReader.Fill with the same builder, so both must be used together.
                var loadInfo = new ReferenceLoadInfo();

                ParameterGroup additionalGroup;
                SelectQueryBuilder builder;

                if (linkGroup.IsLink)
                {
                    // Example: gateway group 10, link master group 10, slave group 12. With
                    // linkGroupId 7 the flag is true: the target group is 12, the record matches
                    // MasterID and target rows match SlaveID. With -7 it is false: the target
                    // group is 10, the record matches SlaveID and rows match MasterID. A gateway
                    // group other than the master group also gives false, even for a positive id.
                    var linkSlaveGroupId = linkGroupId > 0 && gateway.Group.Key.Id == linkGroup.MasterGroupId;

                    // Определить из какой таблицы видны получаемые данные
                    additionalGroup = groupsGateway.GetParameterGroup(linkSlaveGroupId ? linkGroup.SlaveGroupId : linkGroup.MasterGroupId, true, true, true);
                    // An inactive link group yields an empty result, but an inactive target group
                    // raises a fault that carries its caption.
                    if (additionalGroup.ActivityStatus != GroupActivityStatus.Normal)
                        throw Fault.Build(FaultType.ReferenceIsNotActiveError, additionalGroup.Caption);

                    builder = ReferenceDataQueryBuilder.Build(gateway, additionalGroup, loadSettings, loadInfo, groups, 0);

                    // These link columns are selected under "link"-prefixed aliases so that they
                    // come back with each target row beside the group's own fields.
                    builder.AddField("link", LinkSystemFields.AddedClientViewID, DatabaseEntityNameCreator.Alias("link", LinkSystemFields.AddedClientViewID));
                    builder.AddField("link", LinkSystemFields.DeletedClientViewID, DatabaseEntityNameCreator.Alias("link", LinkSystemFields.DeletedClientViewID));
                    builder.AddField("link", LinkSystemFields.Context, DatabaseEntityNameCreator.Alias("link", LinkSystemFields.Context));

                    // An inner join keeps only the target group's rows that a link row matches; the
                    // link system fields are read through the "link" alias.
                    var join = builder.AddJoin(linkGroup, "link", JoinType.Inner);
                    // Ties each target row to a link row by its id, on the side opposite to the
                    // given record.
                    join.On.AddTerm(
                        "link",
                        linkSlaveGroupId ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID, 
                        OperationType.Equal, 
                        gateway.Alias(additionalGroup), 
                        SystemFields.Id);
                    // Keeps only link rows whose other side is the given record.
                    join.On.AddTerm(
                        "link", 
                        linkSlaveGroupId ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID,
                        OperationType.Equal,
                        masterRecordId);

                    // Link rows removed by a changelist, meaning a nonzero DeletedChangelistID,
                    // are excluded.
                    join.On.AddTerm("link", LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);
                    // With a client view, links added globally (0) or in this view are visible.
                    // Links deleted in this view stay hidden unless deleted data is requested.
                    // Without a view, only global links count.
                    if (gateway.ClientViewId > 0)
                    {
                        join.On.AddOneOfTerm(
                            "link", 
                            LinkSystemFields.AddedClientViewID, 
                            new[] { 0, gateway.ClientViewId });
                        if (loadSettings.Deleted == DeletedLoadSettings.NotLoad)
                            join.On.AddTerm(
                                "link", 
                                LinkSystemFields.DeletedClientViewID, 
                                OperationType.NotEqual, 
                                gateway.ClientViewId);
                    }
                    else
                    {
                        join.On.AddTerm("link", LinkSystemFields.AddedClientViewID, OperationType.Equal, 0);
                    }

                    // The Direction value follows the same flag that chose the target group and
                    // the id columns above.
                    if (linkGroup.IsAsymmetricLink)
                    {
                        // ObjectId для получения направления с точки зрения объекта, открывшего ссылку: 1, если открывается ведущий, 2, если ведомый
                        join.On.AddTerm("link", LinkSystemFields.Direction, OperationType.Equal, linkSlaveGroupId ? 1 : 2);
                    }
                }
                else
                {
                    // Non-link groups are read as one-to-many child tables; any other group type
                    // is an error.
                    if (linkGroup.GroupType != ParameterGroupType.TableOneToMany)
                        throw new InvalidOperationException($"ParameterGroup '{linkGroup}' is not TableOneToMany");

                    // Определить из какой таблицы видны получаемые данные (из основной, так как это связанная таблица для получения значений из основной)
                    additionalGroup = linkGroup;
                    // Here the rows come from the child table itself, whose Link column holds the
                    // id of the owning root record.
                    builder = ReferenceDataQueryBuilder.Build(gateway, additionalGroup, loadSettings, loadInfo, groups, 0);

                    // Определить группу, по полю link которой получаем записи
                    var rootGroup = groupsGateway.GetParameterGroup(additionalGroup.MasterGroupId, true);

                    // Child rows join a root row only when its VersionNumber, MarkedToDelete and
                    // Hidden values equal their own, in addition to Id matching Link.
                    var join = builder.AddJoin(rootGroup, "master");
                    join.On.AddTerm("master", SystemFields.Id, OperationType.Equal, additionalGroup, SystemFields.Link);
                    join.On.AddTerm("master", SystemFields.VersionNumber, OperationType.Equal, additionalGroup, SystemFields.VersionNumber);
                    join.On.AddTerm("master", SystemFields.MarkedToDelete, OperationType.Equal, additionalGroup, SystemFields.MarkedToDelete);
                    join.On.AddTerm("master", SystemFields.Hidden, OperationType.Equal, additionalGroup, SystemFields.Hidden);
                    // Limits child rows to those owned by the given record.
                    builder.Where.AddTerm(additionalGroup, SystemFields.Link, OperationType.Equal, masterRecordId);
                }

                // Runs the query for the target group and appends its rows to result;
                // linkGroup.IsLink is passed through and is false for the child-table branch.
                DataObjectReader.Fill(gateway, builder, additionalGroup, loadInfo, result, loadSettings, linkGroup.IsLink);
            }

            return result.GetObjects();
        }

        /// <summary>
        /// Обработка ссылки типа "ссылка на произвольную группу"
        /// </summary>
        private static void FillAnyReferenceLinks(ReferenceGateway gateway,
            ReferenceObjectsCollection            result,
            DataLoadSettings                      loadSettings,
            ParameterGroup                        linkGroup,
            int                                   masterRecordId,
            SessionContext                        sessionContext)
        {
            var groupsGateway        = new ParameterGroupsGateway(gateway);
            // An any-reference link can point into different groups, so the distinct slave group
            // ids this record links to are first collected from the CrossLinks table.
            var linkSlaveGroupIdList = SelectQueryBuilder.Create(SystemTables.CrossLinks, gateway.Database);
            linkSlaveGroupIdList.EncryptionSupported = gateway.EncryptionSupported;
            linkSlaveGroupIdList.Distinct = true;
            linkSlaveGroupIdList.AddField(Fields.CrossLinks.SlaveGroupID);
            linkSlaveGroupIdList.Where.AddTerm(Fields.CrossLinks.LinkID,            OperationType.Equal, linkGroup.Key.Id);
            linkSlaveGroupIdList.Where.AddTerm(Fields.CrossLinks.MasterID,          OperationType.Equal, masterRecordId);
            linkSlaveGroupIdList.Where.AddTerm(Fields.CrossLinks.DeleteChangeListID,OperationType.Equal, 0);
            // These are the same visibility rules as the link join above. A ClientViewId of 0
            // gives the set {0, 0}, which matches only global rows.
            linkSlaveGroupIdList.Where.AddOneOfTerm(Fields.CrossLinks.AddedClientViewID, new[] { 0, gateway.ClientViewId });
            if (loadSettings.Deleted == DeletedLoadSettings.NotLoad)
                linkSlaveGroupIdList.Where.AddTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.NotEqual, gateway.ClientViewId);

            var slaveGroups = new List<int>();
            // All ids are read and the reader is disposed before any per-group query runs.
            using (var reader = linkSlaveGroupIdList.ExecuteReader())
                while(reader.Read())
                    slaveGroups.Add(reader.GetInt32(0));

            foreach (int linkId in slaveGroups)
            {
                var group = groupsGateway.GetParameterGroup(linkId, true, true, true);
                // Groups that cannot be loaded or are not active are skipped silently; the master
                // direction throws in the same case.
                if(group == null || group.ActivityStatus != GroupActivityStatus.Normal)
                    continue;

                // Overwrites the caller's LoadParameters so that only this slave group is loaded.
                // The change is replaced on each pass and remains after the method returns.
                loadSettings.LoadParameters = new LoadParameters();
                loadSettings.LoadParameters.Groups.Add(linkId);

                // Builds the query for rows of this group linked from the master record; the
                // reader is disposed after each group.
                using (var crossLinkReader = new AnyReferenceLinksReader(linkId, linkGroup.Key.Id, masterRecordId, loadSettings, sessionContext, gateway))
                {
                    var query = crossLinkReader.BuildQuery();
                    if(query == null)
                        return;
                    var loadInfo = crossLinkReader.LoadInfo;
                    // Uses the reader's own LoadInfo with its query. Rows are appended to the
                    // shared result, so the rows of several groups accumulate in one collection.
                    DataObjectReader.Fill(gateway, query, group, loadInfo, result, loadSettings, true);
                }                
            }
        }

        /// <summary>
        /// Получить список объектов-мастеров для объекта-слейва по ссылке
        /// </summary>
        private static void FillAnyReferenceLinkMasters(ReferenceGateway gateway,
            ReferenceObjectsCollection                               result,
            DataLoadSettings                                         loadSettings,
            ParameterGroup                                           linkGroup,
            int                                                      slaveObjectId,
            ParameterGroupCollection                                 groups)
        {
            // Проверяем доступ на мастера
            // (для нас Мастер для линка типа AnyReference - группа, с которой мы работаем --> У нее должен быть доступ на чтение)

            ParameterGroup masterGroup = groups.Find(linkGroup.MasterGroupId);
            // The master group is looked up in the preloaded collection; a missing group raises
            // the same fault with a null caption.
            if (masterGroup == null || masterGroup.ActivityStatus != GroupActivityStatus.Normal)
            {
                var groupName = masterGroup != null ? masterGroup.Caption : null;
                throw Fault.Build(FaultType.ReferenceIsNotActiveError, groupName);
            }

            // Here gateway.Group is the slave side of the link, and it must be active as well.
            if (gateway.Group.ActivityStatus != GroupActivityStatus.Normal)
                throw Fault.Build(FaultType.ReferenceIsNotActiveError, gateway.Group.Caption);

            // Строим запрос
            var loadInfo = new ReferenceLoadInfo();
            // Query over the master group; the link columns come from the CrossLinks join, under
            // "links"-prefixed aliases.
            var queryBuilder = ReferenceDataQueryBuilder.Build(gateway, masterGroup, loadSettings, loadInfo, groups, 0);
            queryBuilder.AddField("links", Fields.CrossLinks.AddedClientViewID ,    DatabaseEntityNameCreator.Alias("links", Fields.CrossLinks.AddedClientViewID));
            queryBuilder.AddField("links", Fields.CrossLinks.DeletedClientViewID ,  DatabaseEntityNameCreator.Alias("links", Fields.CrossLinks.DeletedClientViewID));
            queryBuilder.AddField("links", Fields.CrossLinks.Context ,               DatabaseEntityNameCreator.Alias("links", Fields.CrossLinks.Context));

            // Adds the gateway's extra conditions for the master group, with rights checking and
            // the deleted and state settings taken from loadSettings.
            gateway.AddAdditionalTerms( masterGroup, gateway.Alias(masterGroup), queryBuilder, queryBuilder.Where,
                                        masterGroup.SupportsDesktop, AccessRightsMode.CheckRights, loadSettings.Deleted, loadSettings.States, 0);

            // A left outer join by itself keeps master rows without a matching CrossLinks row;
            // their "links" columns are then null.
            var joinTerm = queryBuilder.AddJoin(SystemTables.CrossLinks, "links", JoinType.LeftOuter);

            // A matching link row must belong to this link, name the gateway group as slave group
            // and this object as slave, and point at the master row.
            joinTerm.On.AddTerm("links", Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id);
            joinTerm.On.AddTerm("links", Fields.CrossLinks.SlaveGroupID, OperationType.Equal, gateway.Group.Key.Id);
            joinTerm.On.AddTerm("links", Fields.CrossLinks.SlaveID, OperationType.Equal, slaveObjectId);
            joinTerm.On.AddTerm("links", Fields.CrossLinks.MasterID, OperationType.Equal, gateway.Alias(masterGroup), SystemFields.Id);
            // Same changelist and client view visibility rules as in FillAnyReferenceLinks.
            joinTerm.On.AddTerm("links", Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);
            joinTerm.On.AddOneOfTerm("links", Fields.CrossLinks.AddedClientViewID, new[] { 0, gateway.ClientViewId });
            if (loadSettings.Deleted == DeletedLoadSettings.NotLoad)
                joinTerm.On.AddTerm("links", Fields.CrossLinks.DeletedClientViewID, OperationType.NotEqual, gateway.ClientViewId);

            // Appends the master rows to the shared result, with the link flag passed as true.
            DataObjectReader.Fill(gateway, queryBuilder, masterGroup, loadInfo, result, loadSettings, true);
        }
    }
}
