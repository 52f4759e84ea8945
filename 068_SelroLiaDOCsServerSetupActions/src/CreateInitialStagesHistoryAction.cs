/*
 * Writes the initial stage-history records for every reference parameter group that supports
 * stages and has normal activity status. Groups whose table is missing are skipped with a warning
 * instead of failing the action. The insert query for each remaining group goes into a single
 * batch, which runs once at the end under this action's name.
 */
using System.Data;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Actions.Log;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class CreateInitialStagesHistoryAction : SetupAction
    {
        public CreateInitialStagesHistoryAction()
        {
            // The name set here is also returned as ActionComment.
            Name = Strings.Texts.CreateInitialStagesHistoryActionText;
        }

        public override bool Visible { get; } = true;

        protected override void Run(DatabaseSession session)
        {
            var groupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            var stagesGateway = new ObjectStagesGateway(session.Database, DefaultSession);
            var parameterGroups = groupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true);

            var batch = new Batch(Database);
            var allStagesGroups = parameterGroups.Where(x => x.SupportsStages && x.ActivityStatus == GroupActivityStatus.Normal);
            foreach (var group in allStagesGroups)
            {
                // Checking first keeps a missing table from making the whole batch fail, and the
                // warning records which group was skipped.
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(CreateInitialStagesHistoryAction)));
                    continue;
                }

                batch.AddQuery(stagesGateway.BuildInitialStagesHistoryInsertQuery(group));
            }

            batch.Execute(nameof(CreateInitialStagesHistoryAction));
        }

        public override string ActionComment => Name;
    }
}
