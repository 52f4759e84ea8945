/*
 * Adds the ActualRevisionNumber system field to the table of every reference parameter group that
 * supports revisions. The queries for all tables are collected into one batch and executed
 * together at the end. A group whose table is missing is logged as a warning and skipped.
 */
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Expressions;
using SelroLia.DOCs.Database.QueryFormat;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Actions;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Actions.Log;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class CreateActualRevisionFieldAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupService = new ParameterGroupsGateway(Database, DefaultSession);

            // The groups of reference type are loaded first and then filtered in memory by
            // SupportsRevisions.
            var revisableTypes =
                parameterGroupService.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
                    .Where(gr => gr.SupportsRevisions);

            var batch = new Batch(Database);

            foreach (var group in revisableTypes)
            {
                // Checked through the shared table-existence cache, so a missing table produces a
                // warning rather than a failing query in the batch.
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(CreateActualRevisionFieldAction)));
                    continue;
                }

                // Queues the field as Float with the default value "1" for this group's table.
                parameterGroupService.AppendCreateSystemFieldQueriesToBatch(SystemFields.ActualRevisionNumber, ParameterTypeId.Float, "1", false, false, group, batch);
            }
            
            // Runs once after the loop, so nothing is sent to the database until every group has
            // been examined.
            batch.Execute();
        }

        public override bool Visible => false;
        public override string ActionComment => Strings.Texts.CreateActualRevisionFieldAction;
    }
}
