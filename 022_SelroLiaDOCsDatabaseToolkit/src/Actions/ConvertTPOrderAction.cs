/*
 * Copies each row's system Order value into a numeration template ID parameter in two parameter
 * groups. Each group is loaded by a fixed key and converted only if it exists, supports order and
 * has the target parameter. Otherwise that part is skipped and the other part still runs.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Действие перезаполнения полей в объектах системы (изменение нумерации в объектах).
	/// </summary>
	public class ConvertTPOrderAction : SetupAction
    {
		/// <summary>
		/// Запускает действие.
		/// </summary>
		/// <param name="session">Сессия БД.</param>
		protected override void Run(DatabaseSession session)
        {
			var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

            #region ConvertDetailProcedureGroup

            var parameterGroup = parameterGroupsGateway.GetParameterGroup(new Guid("8f779dda-4f4f-498b-a91d-2f669a6e7a93"), true, true);
            // Only groups that report SupportsOrder are converted, since the update reads the
            // Order system field of the group.
            if (parameterGroup != null && parameterGroup.SupportsOrder)
            {
                var numerationTemplateIDParameter = parameterGroup.Parameters.Find(new Guid("dd917321-2c60-48dc-b9e4-63fd8529e659"));
                if (numerationTemplateIDParameter != null)
                {
                    // No where term is added, so every row is overwritten. For example, a row with
                    // Order 5 ends with template ID 5.
                    var updateQuery = UpdateQueryBuilder.Create(parameterGroup, Database);
                    updateQuery.SetFieldValue(numerationTemplateIDParameter, Field(SystemFields.Order));
                    updateQuery.ExecuteNonQuery();
                }
            }
            #endregion

            #region ConvertOperationProcedureGroup

            var operationProcedureGroup = parameterGroupsGateway.GetParameterGroup(new Guid("edc9f590-1b93-485e-b628-13dd41f01541"), true, true);
            if (operationProcedureGroup != null && operationProcedureGroup.SupportsOrder)
            {
                var numerationTemplateIDParameter = operationProcedureGroup.Parameters.Find(new Guid("abc643b2-df26-4c11-a94a-d2d2a268ccf3"));
                if (numerationTemplateIDParameter != null)
                {
                    // This is the same copy for the operation group, whose template parameter has
                    // a different key from the detail group's.
                    var updateQuery = UpdateQueryBuilder.Create(operationProcedureGroup, Database);
                    updateQuery.SetFieldValue(numerationTemplateIDParameter, Field(SystemFields.Order));
                    updateQuery.ExecuteNonQuery();
                }
            }
            #endregion
        }

		/// <summary>
		/// Возвращает значение, определяющее, видимо ли действие в списке.
		/// </summary>
		public override bool Visible => false;
	}
}
