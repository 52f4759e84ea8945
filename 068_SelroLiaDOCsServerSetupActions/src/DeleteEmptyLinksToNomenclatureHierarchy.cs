/*
 * Removes orphaned rows from two link groups, identified by fixed guids, whose MasterID no longer
 * matches any LinkId in the nomenclature hierarchy group. Nothing runs without the hierarchy
 * group, and each link group is cleaned only when it exists. The action is hidden.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteEmptyLinksToNomenclatureHierarchy : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			ParameterGroup nomenclatureHierarchyParameterGroup = gateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy);
			if (nomenclatureHierarchyParameterGroup == null)
			{
				return;
			}

			ParameterGroup usingInStructuresParameterGroup = gateway.GetParameterGroup(_usingInStructures);
			if (usingInStructuresParameterGroup != null)
			{
				// Subquery of all hierarchy LinkIds; rows whose MasterID is not among them are
				// deleted.
				SelectQueryBuilder subQueryBuilder = SelectQueryBuilder.Create(nomenclatureHierarchyParameterGroup, session.Database)
					.AddField(SystemFields.LinkId);

				DeleteQueryBuilder.Create(usingInStructuresParameterGroup, Database)
					.WithNotOneOfTerm(LinkSystemFields.MasterID, subQueryBuilder)
					.TryExecuteNonQuery();
			}

			ParameterGroup categoriesParameterGroup = gateway.GetParameterGroup(_categories);
			if (categoriesParameterGroup != null)
			{
				// A new subquery is built for the second delete instead of reusing the first
				// builder.
				SelectQueryBuilder subQueryBuilder = SelectQueryBuilder.Create(nomenclatureHierarchyParameterGroup, session.Database)
					.AddField(SystemFields.LinkId);

				DeleteQueryBuilder.Create(categoriesParameterGroup, Database)
					.WithNotOneOfTerm(LinkSystemFields.MasterID, subQueryBuilder)
					.TryExecuteNonQuery();
			}
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.DeleteEmptyLinksToNomenclatureHierarchyAction;

		/// <summary>
		/// Guids of the two link groups that Run cleans.
		/// </summary>
		private static readonly Guid _usingInStructures = new Guid("77726357-b0eb-4cea-afa5-182e21eb6373");
		private static readonly Guid _categories = new Guid("707efe0e-5884-49b1-b9dc-37f1ec42175a");

	}
}
