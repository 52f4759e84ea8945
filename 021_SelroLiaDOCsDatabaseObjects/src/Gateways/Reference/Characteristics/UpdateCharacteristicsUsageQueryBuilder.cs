/*
 * Turns a saved reference record's added and removed links to characteristic objects into
 * characteristics-usage inserts and deletes on the context's batch. The record-level Build finds
 * the record's outgoing link groups and loads the characteristic objects group. It then keeps only
 * link groups that point at that group, checks add or remove access once per link group, and
 * queues one query per linked id. The map-level Build passes each record of a link-data map
 * through the record-level one, using the map key's master group id.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Characteristics
{
    internal static class UpdateCharacteristicsUsageQueryBuilder
    {
        public static void Build(
            BatchBuildersContext context,
            ReferenceDataObject dataObject,
            int mainGroupId
        )
        {
            ReferenceGateway referenceGateway = context.ReferenceGateway;

            var parameterGroupsGateway = new ParameterGroupsGateway( referenceGateway );
            // Link groups come from the context when it already carries parameter groups;
            // otherwise they come from the data cache.
            List<ParameterGroup> linkGroups = ( context.ParameterGroups ??
                                                context.DataCache.ParameterGroups.GetOrAdd( parameterGroupsGateway, dataObject ) )
                .GetLinks( mainGroupId );

            if ( linkGroups == null || linkGroups.Count <= 0 ) // нет исходящих связей -> нечего работать
                return;

            Guid characteristicObjectsGuid = SystemParameterGroups.CharacteristicObjects;
            // parameters: true matters because the CharacteristicsUsageQueryBuilder constructor
            // throws when the IsVariable parameter is absent; a missing group ends the method
            // without queuing anything.
            ParameterGroup characteristicsGroup = parameterGroupsGateway.GetParameterGroup(
                characteristicObjectsGuid,
                parameters: true
            );
            if ( characteristicsGroup == null )
                return;

            Batch batch = context.Batch;
            ParameterGroup mainGroup = referenceGateway.Group;
            var accessGateway = referenceGateway.AccessGateway;

            var characteristicsQueryBuilder = new CharacteristicsUsageQueryBuilder( referenceGateway.Database, characteristicsGroup );

            int dataObjectId = ( dataObject.Key as PrimaryKey ).Id;
            foreach ( ParameterGroup linkGroup in linkGroups )
            {
                if ( !LinkGroupIsToCharacteristics( linkGroup, characteristicsGroup ) )  // нужны только исходящие связи со справочником Характеристики
                    continue;

                int linkGroupId = ( linkGroup.Key as PrimaryKey ).Id;
                List<int> linkedIds = dataObject.GetLinks( linkGroupId );

                // Access is checked once per link group, so a refused check skips all of that
                // group's inserts; the insert query itself still drops variable characteristics.
                if ( linkedIds != null &&
                     linkedIds.Count > 0 &&
                     LinkActionMapBuilder.CheckAddAccess( accessGateway, mainGroup, linkGroup, mainGroupId, false, dataObjectId )
                   )
                {
                    foreach ( int slaveId in linkedIds )
                        characteristicsQueryBuilder.BuildInsertCharacteristicsUsage(
                            batch,
                            dataObject,
                            linkGroup,
                            slaveId
                        );
                }

                // Deletes for a link group are queued after its inserts, and their access check is
                // separate from the add check.
                List<int> deletedLinkedIds = dataObject.GetDeletedLinks( linkGroupId );
                if ( deletedLinkedIds != null &&
                     deletedLinkedIds.Count > 0 &&
                     LinkActionMapBuilder.CheckRemoveAccess( accessGateway, mainGroup, linkGroup, mainGroupId, dataObjectId )
                   )
                {
                    foreach ( int slaveId in deletedLinkedIds )
                        characteristicsQueryBuilder.BuildDeleteCharacteristicsUsage(
                            batch,
                            dataObject,
                            linkGroup,
                            slaveId
                        );
                }
            }
        }

        /// <summary>
        /// Records without a DataObject are skipped; every other record goes through the full
        /// record-level lookup again.
        /// </summary>
        public static void Build( BatchBuildersContext context, Dictionary<ParameterGroup, List<TempDataObject>> linksDataMap )
        {
            foreach ( KeyValuePair<ParameterGroup, List<TempDataObject>> entry in linksDataMap )
            {
                int masterGroupId = entry.Key.MasterGroupId;

                foreach ( TempDataObject data in entry.Value )
                {
                    ReferenceDataObject dataObject = data.DataObject;
                    if ( dataObject == null )
                        continue;

                    Build( context, dataObject, masterGroupId );
                }
            }
        }

        /// <summary>
        /// Only active link groups that are not many-to-many and whose slave group is the
        /// characteristic objects group qualify.
        /// </summary>
        private static bool LinkGroupIsToCharacteristics( ParameterGroup linkGroup, ParameterGroup characteristicsGroup )
        {
            return linkGroup.ActivityStatus == GroupActivityStatus.Normal &&
                   linkGroup.LinkType != LinkType.ManyToMany &&
                   linkGroup.SlaveGroupId == ( characteristicsGroup.Key as PrimaryKey ).Id;
        }
    }
}
