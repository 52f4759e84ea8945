/*
 * Removes the parameter with ID -41, held in contextParameterId, from the unique indexes of
 * hierarchy tables that support design contexts, and saves each index it changes.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal sealed class DeleteIndexForDesignContextInComplexHierarchyFieldAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			IndexesGateway indexGateway = new IndexesGateway(Database, DefaultSession);
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(Database, DefaultSession);
			// Only hierarchy tables (stored with hierarchy type None) that support design
			// contexts are checked, and only when their table exists.
			foreach (ParameterGroup complexHierarchy in gateway.GetParameterGroups(ParameterGroupType.HierarchyTable, 0, false, true)
				.FindAll(g => g.HierarchyType == ParameterGroupHierarchyType.None && g.SupportsDesignContexts))
			{
				if (TableExistCache.Instance.CheckTableExists(Database, complexHierarchy.TableName))
				{
					// Only unique-key indexes are edited; the table's other indexes stay as they
					// are.
					var indexes = indexGateway.GetGroupIndexes(complexHierarchy.Key.Id)
						.Where(i => i.UniqueKey)
						.ToList();

					// The same ID is checked in every unique index of every matching table.
					int contextParameterId = -41;
					foreach (Index index in indexes)
					{
						IndexParameter indexParameter = index.Parameters.FirstOrDefault(p => p.ParameterId == contextParameterId);
						// Remove returns true only when the parameter was taken out, so an index
						// is saved only if it actually held that parameter.
						if (!(indexParameter is null) && index.Parameters.Remove(indexParameter))
						{
							indexGateway.SaveIndex(index, null);
						}
					}
				}
			}
		}

		public override string ActionComment => Texts.DeleteIndexForDesignContextInComplexHierarchyField;
	}
}
