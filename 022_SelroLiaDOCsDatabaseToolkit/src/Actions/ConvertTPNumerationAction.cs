/*
 * Rewrites numeration values in two parameter groups, each loaded by a fixed key and handled only
 * when it exists and supports order. The detail group gets its qualifier parameter derived from
 * its special numeration class ID. The operation group gets the reverse: its class ID is derived
 * from its qualifier. In both groups the mapping is 1 to 0 and 0 to 2. Each conversion runs two
 * updates on the same group, and rows with any other source value are left as they are.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ConvertTPNumerationAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			#region ConvertDetailProcedureGroup

			var parameterGroup = parameterGroupsGateway.GetParameterGroup(new Guid("8f779dda-4f4f-498b-a91d-2f669a6e7a93"), true, true);
			if (parameterGroup != null && parameterGroup.SupportsOrder)
			{
				var specialNumerationClassIDParameter = parameterGroup.Parameters.Find(new Guid("0ee5b1f6-1bed-474a-9e50-2918dc189f82"));
				var numerationQualifierParameter = parameterGroup.Parameters.Find(new Guid("c5ef37d7-a33d-4374-bd53-63a9e34b0fa9"));
				if (specialNumerationClassIDParameter != null && numerationQualifierParameter != null)
				{
					// The filter column differs from the written column, so the two updates cannot
					// affect each other. A row with class ID 1 gets qualifier 0, and a row with
					// class ID 0 gets qualifier 2.
					UpdateQueryBuilder.Create(parameterGroup, Database)
						.SetFieldValue(numerationQualifierParameter, 0)
						.WithTerm(specialNumerationClassIDParameter, "=", 1)
						.ExecuteNonQuery();
					UpdateQueryBuilder.Create(parameterGroup, Database)
						.SetFieldValue(numerationQualifierParameter, 2)
						.WithTerm(specialNumerationClassIDParameter, "=", 0)
						.ExecuteNonQuery();
				}
			}
			#endregion

			#region ConvertOperationProcedureGroup

			var operationProcedureGroup = parameterGroupsGateway.GetParameterGroup(new Guid("edc9f590-1b93-485e-b628-13dd41f01541"), true, true);
			if (operationProcedureGroup != null && operationProcedureGroup.SupportsOrder)
			{
				var qualifierParameter = operationProcedureGroup.Parameters.Find(new Guid("92292b7c-865d-4a8e-bc3c-2fe43601e8fa"));
				var specialNumerationClassIDParameter = operationProcedureGroup.Parameters.Find(new Guid("8e413c08-abc5-4418-a756-9d8cd4510d70"));
				if (qualifierParameter != null && specialNumerationClassIDParameter != null)
				{
					// This is the same mapping as the detail group with the roles swapped:
					// qualifier 1 gives class ID 0, and qualifier 0 gives class ID 2.
					UpdateQueryBuilder.Create(operationProcedureGroup, Database)
						.SetFieldValue(specialNumerationClassIDParameter, 0)
						.WithTerm(qualifierParameter, "=", 1)
						.ExecuteNonQuery();
					UpdateQueryBuilder.Create(operationProcedureGroup, Database)
						.SetFieldValue(specialNumerationClassIDParameter, 2)
						.WithTerm(qualifierParameter, "=", 0)
						.ExecuteNonQuery();
				}
			}
			#endregion

		}

		/// <summary>
		/// Hidden from the action list.
		/// </summary>
		public override bool Visible => false;
	}
}
