/*
 * Adds a Guid ParentStructureInstanceId column to the tables of reference parameter groups that
 * implement object instances and support structure types. It then copies each row's MasterId into
 * that column. All column additions are queued in one batch and all copies in another. The add
 * batch runs first, so every update finds its column. A fixed ActionGuid identifies the action.
 */
using System;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddInstanceGroupFieldAction : SetupAction
	{
		public AddInstanceGroupFieldAction()
		{
			ActionGuid = new Guid("EEAB0C82-E7FF-409E-BDFA-84D9E873512E");
		}

		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;
			var gateway = new ParameterGroupsGateway(database, DefaultSession);

			var instanceTables = gateway
				.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
				.Where(reference => reference.IsObjectsInstancesImpl && reference.SupportsStructureTypes);

			// Returns when no parameter group qualifies, so no empty batches are executed.
			if (instanceTables.IsNullOrEmpty())
			{
				return;
			}

			var defaultMasterBatch = new Batch(database);
			var setMasterValueBatch = new Batch(database);

			foreach (ParameterGroup reference in instanceTables)
			{
				// A table that already has the column is skipped for both the add and the copy, so
				// values already in it are left as they are.
				if (TableColumnsExistCache.Instance
						.CheckColumnExists(database, reference.TableName, SystemFields.ParentStructureInstanceId, true))
					continue;
				gateway.AppendCreateSystemFieldQueriesToBatch(
					SystemFields.ParentStructureInstanceId,
					ParameterTypeId.Guid,
					"'"
					+ ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Guid)
					+ "'",
					false,
					true,
					reference,
					defaultMasterBatch);
				// No term is added, so the update sets ParentStructureInstanceId from MasterId on
				// every row of the table.
				var query = UpdateQueryBuilder
					.Create(reference, database)
					.SetFieldValue(SystemFields.ParentStructureInstanceId, Field(SystemFields.MasterId));
				setMasterValueBatch.AddQuery(query);
			}

			defaultMasterBatch.Execute();
			setMasterValueBatch.Execute();
		}

		public override bool Visible => false;
		public override string ActionComment => Strings.Texts.AddInstanceGroupFieldAction;
	}
}
