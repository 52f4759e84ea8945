/*
 * Copies each row's system order ID into an ordinary parameter in two references, a structures
 * group and a sub-project group. A group is handled only if it exists, supports ordering and
 * contains the target parameter. The two groups are processed independently, each with one
 * unconditional bulk update.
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
	public class ConvertTPOrderAction : SetupAction
	{
		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.ConvertTPOrderAction;

		public ConvertTPOrderAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			ParameterGroup structuresGroup = parameterGroupsGateway.GetParameterGroup(new Guid("8f779dda-4f4f-498b-a91d-2f669a6e7a93"), true, true, true, true);
			if (structuresGroup != null && structuresGroup.SupportsOrder)
			{
				ParameterInfo parameter = structuresGroup.Parameters.Find(new Guid("dd917321-2c60-48dc-b9e4-63fd8529e659"));
				if (parameter != null)
				{
					UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(structuresGroup, Database);
					// The value is Field(SystemFields.OrderId) rather than an escaped constant, so
					// each row takes its own OrderId; no term is added, so every row in the group
					// is written.
					updateQueryBuilder.SetFieldValue(parameter, Field(SystemFields.OrderId)).ExecuteNonQuery();
				}
			}

			ParameterGroup subProjectGroup = parameterGroupsGateway.GetParameterGroup(new Guid("edc9f590-1b93-485e-b628-13dd41f01541"), true, true, true, true);
			if (subProjectGroup != null && subProjectGroup.SupportsOrder)
			{
				ParameterInfo parameter = subProjectGroup.Parameters.Find(new Guid("abc643b2-df26-4c11-a94a-d2d2a268ccf3"));
				if (parameter != null)
				{
					UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(subProjectGroup, Database);
					// Same copy as above, applied to the sub-project group's own target parameter.
					updateQueryBuilder.SetFieldValue(parameter, Field(SystemFields.OrderId)).ExecuteNonQuery();
				}
			}
		}
	}
}
