/*
 * Creates an ascending index on LogicalObjectGuidValue in the table of each reference group that
 * supports revisions. Groups whose table does not exist are skipped without logging. Where the
 * database supports included columns, ID is included in the index.
 */
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal sealed class AddIndexForLogicalObjectGuidFieldAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			List<ParameterGroup> referenceGroups = parameterGroupsGateway.
				GetParameterGroups(ParameterGroupType.Reference).FindAll(d => d.SupportsRevisions);

			foreach (ParameterGroup referenceGroup in referenceGroups)
			{
				if (!TableExistCache.Instance.CheckTableExists(Database, referenceGroup.TableName))
					continue;

				CreateIndexQueryBuilder createIndex = CreateIndexQueryBuilder
					.Create<SystemFields>(referenceGroup, SystemFields.LogicalObjectGuidValue, Database, "ASC", false)
					.SetShowIndexExistsAssert(false);

				// Included columns depend on the server feature; without it, the index holds only
				// LogicalObjectGuidValue.
				if(Database.Features.IsSupported_IncludeInIndexes)
				{
					createIndex.AddIncludeFields(SystemFields.ID);
				}

				// Each index is executed as its own statement, one per group.
				createIndex.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		public override string ActionComment => Texts.CreateIndexOnLogicalObjectColumn;
	}
}
