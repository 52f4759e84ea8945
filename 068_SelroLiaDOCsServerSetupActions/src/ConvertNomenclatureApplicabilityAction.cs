/*
 * Copies nomenclature hierarchy object GUIDs onto applicability-in-products rows during server
 * setup. Run loads three parameter groups and stops if any of them is absent. It then reads pairs
 * of link ObjectId and hierarchy ObjectGuid through an inner join. Each GUID is written into the
 * ObjectGuid field of the applicability-in-products row that has the same ObjectId, with one
 * update query per pair.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertNomenclatureApplicabilityAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(Database, DefaultSession);

			ParameterGroup nomenclatureHierarchyParameterGroup = gateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, true);
			ParameterGroup applicabilityByDesignContextParameterGroup = gateway.GetParameterGroup(new Guid("fff32559-ef02-4e31-88fa-da36c23985da"), true);
			ParameterGroup applicabilityInProductsParameterGroup = gateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true);

			// If any group is missing there is nothing to convert, so the action ends without
			// changes.
			if (nomenclatureHierarchyParameterGroup == null || applicabilityByDesignContextParameterGroup == null || applicabilityInProductsParameterGroup == null)
				return;

			SelectQueryBuilder applicabilityInProductsQuery =
				SelectQueryBuilder.Create(nomenclatureHierarchyParameterGroup, _nomenclatureHierarchyAlias, Database)
					.AddField(_applicabilityLinkAlias, SystemFields.ObjectId)
					.AddField(_nomenclatureHierarchyAlias, SystemFields.ObjectGuid);

			// Only hierarchy rows whose LinkId equals a link row's ParentObjectId survive the
			// inner join, so hierarchy rows without such a link yield no pair.
			applicabilityInProductsQuery.AddJoin(applicabilityByDesignContextParameterGroup, _applicabilityLinkAlias, JoinType.Inner).On
				.AddTerm(_nomenclatureHierarchyAlias, SystemFields.LinkId, OperationType.Equal.GetOperation(), _applicabilityLinkAlias, LinkSystemFields.ParentObjectId);

			// Column 0, the link ObjectId, becomes the key and column 1, the hierarchy ObjectGuid,
			// becomes the value.
			Dictionary<int, Guid> applicabilityData = applicabilityInProductsQuery.ExecuteDictionary<int, Guid>(0, 1);

			foreach (KeyValuePair<int, Guid> applicability in applicabilityData)
			{
				// The field name is passed through the database naming rules and the GUID is
				// escaped as a literal before it is placed in the update.
				var query =
					UpdateQueryBuilder.Create(applicabilityInProductsParameterGroup, Database)
						.SetFieldValue(Database.Naming.GetFieldName(_objectGuidFieldName),
									   Database.ValuesManager.Escape(applicability.Value))
						.WithTerm(SystemFields.ObjectId, OperationType.Equal.GetOperation(), applicability.Key);

				query.ExecuteNonQuery();
			}
		}

		public override bool Visible
		{
			get { return false; }
		}

		public override string ActionComment
		{
			get { return Texts.ConvertNomenclatureApplicabilityAction; }
		}

		private static readonly string _objectGuidFieldName = "ObjectGuid";
		private static readonly string _nomenclatureHierarchyAlias = "NomenclatureHierarchy";
		private static readonly string _applicabilityLinkAlias = "ApplicabilityLink";
	}
}
