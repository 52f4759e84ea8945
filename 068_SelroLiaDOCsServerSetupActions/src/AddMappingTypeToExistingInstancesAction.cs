/*
 * Adds a MappingType system column, with default 0, to the table of every reference group that
 * implements object instances and supports structure types. Groups come from
 * ParameterGroupsGateway. A group whose table is missing is logged and skipped. Every other group
 * gets its instance mapping link data created before the column check, so that step runs even when
 * the column already exists. Column creation is queued in one Batch and executed after the loop.
 */
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class AddMappingTypeToExistingInstancesAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);
            var objectsGroups = gateway.GetParameterGroups(ParameterGroupType.Reference)
                .Where(reference => reference.IsObjectsInstancesImpl && reference.SupportsStructureTypes);

            // With no qualifying groups there is nothing to do, so no batch is created or
            // executed.
            if (objectsGroups.IsNullOrEmpty())
            {
                return;
            }

            var batch = new Batch(Database);

            foreach (var objectGroup in objectsGroups)
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, objectGroup.TableName))
                {
                    ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(objectGroup, nameof(AddMappingTypeToExistingInstancesAction)));
                    continue;
                }

                InstancesGateway.CreateInstancesMappingLinkData(gateway, objectGroup);

                if (TableColumnsExistCache.Instance.CheckColumnExists<SystemFields>(Database, objectGroup.TableName, SystemFields.MappingType, true))
                {
                    continue;
                }

                gateway.AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.MappingType, objectGroup, batch, "0");
            }

            batch.Execute();
        }

        public override string ActionComment => Texts.AddMappingTypeToExistingInstancesAction;
    }
}
