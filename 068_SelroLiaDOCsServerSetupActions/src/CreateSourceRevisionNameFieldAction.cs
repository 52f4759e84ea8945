/*
 * Adds the SourceRevisionName system field to the table of every reference parameter group that
 * supports revisions. Groups whose table does not exist are logged and skipped. The create-field
 * queries for each group are appended to one batch and run together. The field is NVarChar with
 * the database's null value as its default.
 */
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Actions.Log;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class CreateSourceRevisionNameFieldAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            var groupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var parameterGroups = groupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
                .Where(gr => gr.SupportsRevisions);

            var batch = new Batch(Database);
            foreach (var group in parameterGroups)
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(CreateSourceRevisionNameFieldAction)));
                    continue;
                }

                // Appends the queries that create this group's field to the shared batch, which
                // runs once after the loop.
                groupsGateway.AppendCreateSystemFieldQueriesToBatch(SystemFields.SourceRevisionName, ParameterTypeId.NVarChar, Database.ValuesManager.NullValueString, true, false, group, batch);
            }

            batch.Execute();
        }

        /// <summary>
        /// The action is hidden from the visible list.
        /// </summary>
        public override bool Visible => false;

        public override string ActionComment => Strings.Texts.CreateSourceRevisionNameFieldAction;
    }
}
