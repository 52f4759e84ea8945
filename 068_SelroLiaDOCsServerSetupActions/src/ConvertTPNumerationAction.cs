/*
 * Sets an order mode parameter from a link flag in two references, a structures group and a
 * sub-project group, each fetched by GUID. A group is handled only if it exists and supports
 * ordering. Its link and order mode parameters must also both be found. For each group two bulk
 * updates run: link 1 gives order mode 0, and link 0 gives order mode 2. The two blocks repeat the
 * same steps with different GUIDs and are skipped independently.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertTPNumerationAction : SetupAction
	{
		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.ConvertTPNumerationAction;

		public ConvertTPNumerationAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			ParameterGroup structuresGroup = parameterGroupsGateway.GetParameterGroup(new Guid("8f779dda-4f4f-498b-a91d-2f669a6e7a93"), true, true, true, true);
			if (structuresGroup != null && structuresGroup.SupportsOrder)
			{
				ParameterInfo linkParameter = structuresGroup.Parameters.Find(new Guid("0ee5b1f6-1bed-474a-9e50-2918dc189f82"));
				ParameterInfo orderModeParameter = structuresGroup.Parameters.Find(new Guid("c5ef37d7-a33d-4374-bd53-63a9e34b0fa9"));

				if (linkParameter != null && orderModeParameter != null)
				{
					UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(structuresGroup, Database);
					// Example: a row with link 1 ends with order mode 0, a row with link 0 ends
					// with 2, and a row holding any other link value keeps its order mode.
					updateQueryBuilder.SetFieldValue(orderModeParameter, 0).WithTerm(linkParameter, OperationType.Equal, 1).ExecuteNonQuery();

					// A new builder is created so the second statement does not carry over the
					// first one's value and term.
					updateQueryBuilder = UpdateQueryBuilder.Create(structuresGroup, Database);
					updateQueryBuilder.SetFieldValue(orderModeParameter, 2).WithTerm(linkParameter, OperationType.Equal, 0).ExecuteNonQuery();
				}
			}

			// Processed whether or not the structures group was found or updated.
			ParameterGroup subProjectGroup = parameterGroupsGateway.GetParameterGroup(new Guid("edc9f590-1b93-485e-b628-13dd41f01541"), true, true, true, true);
			if (subProjectGroup != null && subProjectGroup.SupportsOrder)
			{
				ParameterInfo linkParameter = subProjectGroup.Parameters.Find(new Guid("92292b7c-865d-4a8e-bc3c-2fe43601e8fa"));
				ParameterInfo orderModeParameter = subProjectGroup.Parameters.Find(new Guid("8e413c08-abc5-4418-a756-9d8cd4510d70"));

				if (linkParameter != null && orderModeParameter != null)
				{
					UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(subProjectGroup, Database);
					updateQueryBuilder.SetFieldValue(orderModeParameter, 0).WithTerm(linkParameter, OperationType.Equal, 1).ExecuteNonQuery();

					updateQueryBuilder = UpdateQueryBuilder.Create(subProjectGroup, Database);
					updateQueryBuilder.SetFieldValue(orderModeParameter, 2).WithTerm(linkParameter, OperationType.Equal, 0).ExecuteNonQuery();
				}
			}
		}
	}
}
