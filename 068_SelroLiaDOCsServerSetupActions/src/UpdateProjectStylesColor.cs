/*
 * Clears two color parameters of project styles. Each parameter is set to the database null value
 * string in every record where it holds -1. The project styles group is loaded first and the
 * action stops if it is missing. Each parameter is looked up by a fixed Guid and handled on its
 * own, so one missing parameter does not stop the update of the other.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateProjectStylesColor : SetupAction
    {
        public override bool Visible => false;
        public override string ActionComment => Texts.UpdateProjectStylesColor;
        
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProjectStyles, true, true, true, true);
            if (parameterGroup == null)
                return;
            
            // Project color parameter; the update below is skipped if the group has no such
            // parameter.
            ParameterInfo projectColorParameter = parameterGroup.Parameters.Find(new Guid("c2302613-096a-408c-9bc5-774f4c001606"));
            if (projectColorParameter != null)
            {
                // Only records with the value -1 are changed; all other stored colors keep their
                // values.
                UpdateQueryBuilder.Create(parameterGroup, Database)
                    .SetFieldValue(projectColorParameter, Database.ValuesManager.NullValueString)
                    .WithTerm(projectColorParameter, OperationType.Equal, -1).ExecuteNonQuery();
            }

            // Object color parameter, updated by the same rule as the project color above.
            ParameterInfo objectColorParameter = parameterGroup.Parameters.Find(new Guid("799c669c-d999-4d9e-8e40-e0296abe5cd8"));
            if (objectColorParameter != null)
            {
                UpdateQueryBuilder.Create(parameterGroup, Database)
                    .SetFieldValue(objectColorParameter, Database.ValuesManager.NullValueString)
                    .WithTerm(objectColorParameter, OperationType.Equal, -1).ExecuteNonQuery();
            }
        }
    }
}
