/*
 * Deletes nomenclature hierarchy links that refer to design contexts missing from the design
 * contexts group. The constructor fixes the name of the context-id column from the database
 * version. Run uses that name both to find orphaned context IDs and to tell DesignContextsGateway
 * which column the deleted links are matched on.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class DeleteHierarchyLinksOfNonExistentContextsAction : SetupAction
	{
		private static readonly string _nomenclatureHierarchyAlias = "NomenclatureHierarchy";
		private static readonly string _designContextsAlias = "DesignContexts";

		private readonly string _designContextIdParameterField;

		/// <summary>
		/// Versions above 170400001 take the name from the DesignContextId enum member via
		/// EnumToString. Version 170400001 itself and lower versions use the literal
		/// "DesignContextId".
		/// </summary>
		public DeleteHierarchyLinksOfNonExistentContextsAction(int dbVersion)
		{
			if (dbVersion > 170400001)
				_designContextIdParameterField = SystemFields.DesignContextId.EnumToString();
			else _designContextIdParameterField = "DesignContextId";
		}

		public override bool Visible => false;

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var designContextParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts);
			// Without a design contexts group there is nothing to compare against, so the action
			// stops.
			if (designContextParameterGroup is null)
				return;
			var nomenclatureParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true, true, true);
			var nomenclatureGateway = new DesignContextsGateway(parameterGroupsGateway, nomenclatureParameterGroup.Key.Id);

			// Reads context IDs from the hierarchy rows, skipping 0, and keeps only those for
			// which the joined DesignContexts ID is null.
			var subquery = SelectQueryBuilder.Create(nomenclatureGateway.HierarchyGroup, _nomenclatureHierarchyAlias, Database)
				.AddField(_nomenclatureHierarchyAlias, _designContextIdParameterField)
				.WithTerm(_nomenclatureHierarchyAlias, _designContextIdParameterField, OperationType.NotEqual, Database.ValuesManager.Escape(0))
				.WithTerm(_designContextsAlias, SystemFields.ID, OperationType.Is, Database.ValuesManager.NullValueString);

			// The join pairs each hierarchy context ID with a design context of the same ID; the
			// null term above depends on this pairing.
			_ = subquery.AddJoin(designContextParameterGroup, _designContextsAlias)
				.On.AddTerm(_nomenclatureHierarchyAlias, _designContextIdParameterField, OperationType.Equal, _designContextsAlias, SystemFields.ID);

			// Distinct passes each orphaned context ID to the delete only once.
			_ = subquery.Distinct();

			List<int> deletedIds = subquery.ExecuteList<int>(0, false);
			nomenclatureGateway.DeleteDesignContextLinks(deletedIds, _designContextIdParameterField);
		}

		public override string ActionComment => Texts.DeleteHierarchyLinksOfNonExistentContextsAction;
	}
}
