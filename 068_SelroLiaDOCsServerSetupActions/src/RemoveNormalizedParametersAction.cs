/*
 * Turns normalized parameters back into denormalized ones for reference parameter groups that have
 * at least one parameter with CanBeNormalized set. Run checks that the database platform is
 * supported and collects the ids of such groups. It then reloads those groups by id, asks
 * NormalizedParametersGateway for one denormalize batch per group, and executes all the batches
 * together at the end.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;

using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Select;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    [DatabasePlatform(DatabaseEngine.AllSupported)]
    public class RemoveNormalizedParametersAction : SetupAction
    {
        public override string Name { get; set; } = global::SelroLia.DOCs.ServerResources.Strings.Texts.BuildDenormalizeGroupParameters;

        public RemoveNormalizedParametersAction()
        {

        }
        protected override void Run(DatabaseSession session)
        {
            var database = session.Database;

            // Throws rather than returning when the database server is not supported, so no batch
            // is ever built in that case.
            DatabasePlatformValidator.ThrowIfPlatformNotSupportType(this.GetType(), this.Database.DatabaseServer);

            List<Database.Batch> queries = new List<Database.Batch>();

            var gateway = new ParameterGroupsGateway(database, DefaultSession);

            // Union removes duplicate ids, so each group appears once; groups whose Parameters is
            // null or empty are dropped by the Any check before Exists is evaluated.
            var groupIds = gateway.GetParameterGroups(ParameterGroupType.Reference, 0, true, true)
                .Where(x => x.Parameters?.Any() == true && x.Parameters.Exists(parameter => parameter.CanBeNormalized)).Select(x => x.Key.Id)
                .Union(gateway.GetParameterGroups(ParameterGroupType.Reference, 0, true, true)
                        .Where(x => x.Parameters?.Any() == true && x.Parameters.Exists(parameter => parameter.CanBeNormalized)).Select(x => x.Key.Id)

                ).Union(gateway.GetParameterGroups(ParameterGroupType.Reference, 0, true, true)
                        .Where(x => x.Parameters?.Any() == true && x.Parameters.Exists(parameter => parameter.CanBeNormalized)).Select(x => x.Key.Id));

            var parameterGroups = gateway.GetParameterGroups(groupIds, true, true, true, false);

            var normalizedGateway = new NormalizedParametersGateway(gateway);
            foreach (var parameterGroup in parameterGroups)
            {
                queries.Add(normalizedGateway.BuildDenormalizeGroupParametersBatch(parameterGroup));
            }

            // All batches are collected before any of them runs, so none is executed if building
            // one of them throws.
            queries.Execute(true);
        }

        public override bool Visible => true;

        public override string ActionComment => Name;
    }


}
