/*
 * For each Reference-type parameter group, adds a logical-object GUID index keyed with the Id
 * field to the group's table. Groups whose table is missing are logged as a warning and skipped.
 * The index queries are collected in one batch that runs only after the loop has visited every
 * group.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class CreateLogicalObjectGuidIndexAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			ParameterGroupCollection parameterGroups = gateway.GetParameterGroups(ParameterGroupType.Reference);
			var batch = new Batch(session.Database);
			foreach (ParameterGroup parameterGroup in parameterGroups)
			{
				if (!TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
				{
					DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(parameterGroup,
						nameof(CreateLogicalObjectGuidIndexAction)));
					continue;
				}
				// This only adds queries to the batch; nothing reaches the database until the
				// Execute call after the loop.
				ParameterGroupIndexesBuilder.AddLogicalObjectGuidIndex(session.Database, parameterGroup, batch, new[] { SystemFields.Id });
			}
			batch.Execute();
		}

		public override bool Visible => false;
		public override string ActionComment => Texts.CreateLogicalObjectGuidIndexAction;
	}
}
