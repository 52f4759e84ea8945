/*
 * For the same qualifying reference groups as the parent-instance action, adds an NVarChar(255)
 * Number column whose default is the database's empty-string value. It then fills the column with
 * the query built by InstancesGateway.GenerateInstanceSequenceNumberQuery. Additions and fills go
 * into two batches, and the additions run first.
 */
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddInstanceSequenceNumbersFieldAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;
			var gateway = new ParameterGroupsGateway(database, DefaultSession);

			var instanceTables = gateway
				.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
				.Where(reference => reference.IsObjectsInstancesImpl && reference.SupportsStructureTypes);

			if (instanceTables.IsNullOrEmpty())
			{
				return;
			}

			var addFieldBatch = new Batch(database);
			var setDefaultValueBatch = new Batch(database);

			foreach (ParameterGroup reference in instanceTables)
			{
				// Only tables that exist are processed. Column existence is not checked here, so
				// the add query is queued for every existing table.
				if(!TableExistCache.Instance
						.CheckTableExists(Database, reference.TableName))
					continue;
				gateway.AppendCreateSystemFieldQueriesToBatch(
					SystemFields.Number,
					ParameterTypeId.NVarChar,
					Database.ValuesManager.EmptyStringValue,
					false,
					false,
					reference,
					addFieldBatch,
					255);
				var query = InstancesGateway.GenerateInstanceSequenceNumberQuery(Database, reference);
				setDefaultValueBatch.AddQuery(query);
			}

			// Must run before the fill batch, because every fill query writes to the Number column
			// this batch adds.
			addFieldBatch.Execute();
			setDefaultValueBatch.Execute();
		}

		public override bool Visible => false;
		public override string ActionComment => Strings.Texts.AddInstanceSequenceNumbersFieldAction;
	}
}
