/*
 * Adds the ActivityDatesContainerKey system column, with default 0, to the table of every
 * reference group that supports revisions. A group with no table is logged as a warning and
 * skipped. A table that already has the column is left alone, so running the action again adds
 * nothing. The creation queries for all groups are collected into one Batch and executed together
 * at the end.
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
    public sealed class AddRevisionsContainerFieldAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);
            var objectsGroups = gateway.GetParameterGroups(ParameterGroupType.Reference)
                .Where(reference => reference.SupportsRevisions);

            if (objectsGroups.IsNullOrEmpty())
            {
                return;
            }

            // One batch is shared by all groups, so the column is added to every table in a single
            // execution instead of one per table.
            var batch = new Batch(Database);

            foreach (var objectGroup in objectsGroups)
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, objectGroup.TableName))
                {
                    ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(objectGroup, nameof(AddRevisionsContainerFieldAction)));
                    continue;
                }

                if (TableColumnsExistCache.Instance.CheckColumnExists<SystemFields>(Database, objectGroup.TableName, SystemFields.ActivityDatesContainerKey, true))
                {
                    continue;
                }

                gateway.AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.ActivityDatesContainerKey, objectGroup, batch, "0");
            }

            batch.Execute();
        }

        public override string ActionComment => Texts.AddRevisionsContainerFieldAction;
    }
}
