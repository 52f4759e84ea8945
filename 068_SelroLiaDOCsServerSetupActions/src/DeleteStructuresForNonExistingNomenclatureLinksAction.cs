/*
 * Deletes UsingInStructures rows whose NomenclatureLinkId matches no LinkId in the nomenclature
 * hierarchy group. The action stops when that group is absent and is hidden.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteStructuresForNonExistingNomenclatureLinksAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			ParameterGroup nomenclatureHierarchyParameterGroup = gateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy);
			if (nomenclatureHierarchyParameterGroup == null)
			{
				return;
			}

			// Subquery of every current hierarchy LinkId; the delete spares rows whose
			// nomenclature link appears in it.
			SelectQueryBuilder subQueryBuilder = SelectQueryBuilder.Create(nomenclatureHierarchyParameterGroup, session.Database)
				.AddField(SystemFields.LinkId);

			DeleteQueryBuilder.Create(SystemTables.UsingInStructures, Database)
				.WithNotOneOfTerm(UsingInStructures.NomenclatureLinkId, subQueryBuilder)
				.TryExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.DeleteStructuresForNonExistingNomenclatureLinksAction;
	}
}
