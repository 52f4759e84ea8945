/*
 * Finds every row of the project-management common parameters whose start-fixed flag is true,
 * clears that flag, and sets the offset type of the matching control points to a fixed value. Both
 * parameter groups and both parameters are looked up first, and if any one of them is missing the
 * action returns without changing anything. The ids of the flagged rows are read once and then
 * drive two updates. The first resets the flag on the common rows. The second changes the offset
 * on control-point rows whose ParentId is one of those ids.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System;
    using System.Collections.Generic;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.ServerSetup.Actions;
    using SelroLia.DOCs.Server.Common.Actions;
    using ServerResources = ServerResources.Strings.Texts;

    public class UpdateControlPointOffsetType : SetupAction
    {
        private static readonly Guid _startFixedParameterGuid = new Guid("7ab508fa-14cf-4679-9ea7-86ec803b8203");
        private static readonly Guid _offsetTypeParameterGuid = new Guid("21cac069-e8cf-4ece-8c91-08ab3fd97073");
        /// <summary>
        /// Offset type value written to every matched control-point row.
        /// </summary>
        private const int _dateOffsetTypeNew = 10;

        protected override void Run(DatabaseSession session)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var commonParameters = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProjectManagementCommonParameters, parameters: true);
            if (commonParameters == null)
            {
                return;
            }

            var controlPointParameters = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProjectManagementControlPointParameters, parameters: true);
            if (controlPointParameters == null)
            {
                return;
            }

            var startFixedParameter = commonParameters.Parameters.Find(_startFixedParameterGuid);
            if (startFixedParameter == null)
            {
                return;
            }

            var offsetTypeParameter = controlPointParameters.Parameters.Find(_offsetTypeParameterGuid);
            if (offsetTypeParameter == null)
            {
                return;
            }

            // Selects the Id of each common-parameter row whose start-fixed parameter equals true.
            // These ids are the only link between the two updates below.
            var nonEmptyExpectedDtarts = SelectQueryBuilder.Create(commonParameters, Database)
                .AddField(SystemFields.Id)
                .AddField(startFixedParameter)
                .WithTerm(startFixedParameter, OperationType.Equal, Database.Escape(true));

            var ids = nonEmptyExpectedDtarts.Get<List<Int32>>();

            UpdateQueryBuilder.Create(commonParameters, Database)
                .WithOneOfTerm(SystemFields.Id, ids)
                .SetFieldValue(startFixedParameter, Database.Escape(false))
                .ExecuteNonQuery();

            // Runs after the flag reset but reuses the ids captured beforehand, so the control
            // points are still matched even though their parent rows no longer carry the flag.
            UpdateQueryBuilder.Create(controlPointParameters, Database)
                .WithOneOfTerm(SystemFields.ParentId, ids)
                .SetFieldValue(offsetTypeParameter, Database.Escape(_dateOffsetTypeNew))
                .ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => ServerResources.UpdateControlPointOffsetType;
    }
}
