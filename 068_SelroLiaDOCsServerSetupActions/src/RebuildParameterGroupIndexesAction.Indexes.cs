/*
 * Rebuilds selected indexes on system parameter group tables. Each step looks up its group through
 * the parameter groups gateway and passes it, a name and column lists to CreateNonUniqueIndex. The
 * steps with empty bodies leave their tables' indexes unchanged. Only the nomenclature hierarchy
 * step checks the group before building, so the steps can be called in any order without depending
 * on one another.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Stand-ins for the index steps of RebuildParameterGroupIndexesAction.Run that no other file
	/// defines. Where the product defines the same index elsewhere (ParameterGroupIndexesBuilder,
	/// SystemObjectsActionsFactory.Tables.TechnologicalProcesses), the step rebuilds it with those
	/// columns; the other steps leave the table's indexes as they are.
	/// </summary>
	internal partial class RebuildParameterGroupIndexesAction
	{
		/// <summary>
		/// The body is empty, so neither gateway is used and the applicability tables keep their
		/// current indexes.
		/// </summary>
		private void CreateApplicabilityInProductsOptA01(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway) { }

		private void CreateApplicabilityInProductsOptA02(ParameterGroupsGateway parameterGroupsGateway, ParametersGateway parametersGateway) { }

		private void CreateChangeNotificationsOptA03(ParameterGroupsGateway parameterGroupsGateway) { }

		// Same columns as the ParAverViewDel index that ParameterGroupIndexesBuilder gives
		// hierarchical groups.
		private void CreateChangeNotificationsParAverViewDel(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ModificationNotices, false);
			// Passing null as the last argument builds an index with only the key columns, unlike
			// the technological processes step, which also passes Card and Login. The keys are
			// listed parent first, then creation time, view and deleted flag.
			CreateNonUniqueIndex(parameterGroup, "ParAverViewDel",
				new[] { SystemFields.ParentId, SystemFields.ObjectCreationTime, SystemFields.ObjectViewID, SystemFields.ObjectDeleted }, null);
		}

		/// <summary>
		/// Like the other empty steps, calling it changes nothing, so removing or reordering these
		/// calls has no effect on the tables.
		/// </summary>
		private void CreateDocumentsOptA07(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateFilesOptA01(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureNA02(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureOptA25(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureOptA80(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyNA02(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyNA03(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA21(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA22(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA23(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA24(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA81(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA82(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA90(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA92(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateNomenclatureHierarchyOptA93(ParameterGroupsGateway parameterGroupsGateway) { }

		// Same columns as the OptA94 index that ParameterGroupIndexesBuilder gives link groups with
		// configuration settings.
		private void CreateNomenclatureHierarchyOptA94(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, false);
			// This step skips the group when it is missing or has no configuration settings, so
			// OptA94 (changeset, parent, object) is never requested for a hierarchy that does not
			// support them.
			if (parameterGroup == null || !parameterGroup.SupportsConfigurationSettings)
				return;

			CreateNonUniqueIndex(parameterGroup, "OptA94", new[] { SystemFields.ChangesetId, SystemFields.ParentId, SystemFields.ObjectID }, null);
		}

		// Same columns as SystemObjectsActionsFactory.Tables.TechnologicalProcesses.CreateOptA10Index.
		private void CreateTechnologicalProcessesOptA10(ParameterGroupsGateway parameterGroupsGateway)
		{
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.TechnologicalProcesses, false);
			// The first array holds the four key columns. The second array names Card and Login,
			// which are passed where the other steps pass null.
			CreateNonUniqueIndex(parameterGroup, "OptA10",
				new[] { SystemFields.IsPrototype, SystemFields.Name, SystemFields.IsInherit, SystemFields.PartGuid },
				new[] { SystemFields.Card, SystemFields.Login });
		}

		/// <summary>
		/// Both remaining technological processes steps are empty, so only OptA10 is rebuilt on
		/// that table.
		/// </summary>
		private void CreateTechnologicalProcessesOptA11(ParameterGroupsGateway parameterGroupsGateway) { }

		private void CreateTechnologicalProcessesOptA12(ParameterGroupsGateway parameterGroupsGateway) { }
	}
}
