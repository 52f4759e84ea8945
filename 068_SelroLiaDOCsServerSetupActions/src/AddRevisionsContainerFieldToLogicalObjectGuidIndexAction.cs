/*
 * Replaces the LogicalObjectGuid index on the table of every reference parameter group. The old
 * index is removed and the new one is added. A group whose table does not exist is logged as a
 * warning and skipped. Removals and creations are collected into separate batches, and all
 * removals run before any creation.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions.Log;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddRevisionsContainerFieldToLogicalObjectGuidIndexAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parameterGroups = gateway.GetParameterGroups(ParameterGroupType.Reference);

			var deleteBatch = new Batch(session.Database);
			var createBatch = new Batch(session.Database);

			foreach (ParameterGroup parameterGroup in parameterGroups)
			{
				if (!TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
				{
					// The warning names the group and this action, and setup carries on with the
					// next group instead of failing.
					DatabaseAction.ActionLogger.Warn(
						LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(
							parameterGroup,
							nameof(AddRevisionsContainerFieldToLogicalObjectGuidIndexAction)));
					continue;
				}

				ParameterGroupIndexesBuilder.RemoveOldLogicalObjectGuidIndex(
					session.Database,
					parameterGroup,
					deleteBatch);

				ParameterGroupIndexesBuilder.AddLogicalObjectGuidIndex(
					session.Database,
					parameterGroup,
					createBatch);
			}

			// Every removal finishes before any creation starts, so no new index is created while
			// an old one on the same table is still queued for removal.
			deleteBatch.Execute();
			createBatch.Execute();
		}

		public override bool Visible => false;

		public override string ActionComment =>
			Strings.Texts.AddRevisionsContainerFieldToLogicalObjectGuidIndexAction;
	}
}
