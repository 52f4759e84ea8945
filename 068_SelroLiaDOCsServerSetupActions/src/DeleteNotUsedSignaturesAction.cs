/*
 * A hidden setup action that deletes signature rows belonging to reference parameter groups that
 * do not support signatures. It loads the reference groups through the gateway and collects the
 * IDs of those whose SupportsSignature is false. It then issues one delete that matches
 * Signatures.ReferenceID against that list.
 */
#nullable disable

using System.Collections.Generic;

using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class DeleteNotUsedSignaturesAction : SetupAction
    {
        public override string ActionComment => Texts.DeleteNotUsedSignaturesAction;

        public override bool Visible => false;

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            var list = gateway.GetParameterGroups(ParameterGroupType.Reference);
            // The capacity is the group count, which is the most IDs the list can receive.
            var forRemove = new List<int>(list.Count);
            foreach (var parameterGroup in list)
            {
                if (!parameterGroup.SupportsSignature)
                {
                    forRemove.Add(parameterGroup.Key.Id);
                }
            }

            // If every reference group supports signatures, it returns before building any query,
            // so no delete with an empty ID list is sent.
            if (forRemove.Count == 0)
            {
                return;
            }

            // Signatures are matched by ReferenceID against parameter-group IDs, not against
            // object IDs.
            DeleteQueryBuilder.Create(SystemTables.Signatures, session.Database)
                .WithOneOfTerm(Signatures.ReferenceID, forRemove)
                .ExecuteNonQuery(false);
        }
    }
}
