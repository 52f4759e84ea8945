/*
 * Deletes every record of the reference group with the applicability Guid whose class has the
 * applicability set type Guid. Run stops quietly when the group is absent or when no such records
 * exist. Otherwise GetExistingObjectIds first reads the class's primary key from the Classes table
 * by its Guid, then selects the ids of the group's records carrying that ClassId.
 * ReferenceGateway.DeleteRecords then removes them all in one call. The inherited Database and
 * DefaultSession are used, not the session argument.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class DeleteApplicabilityConditionSetObjectsAction : SetupAction
    {
        private static readonly Guid _applicabilityGroupGuid = new Guid("c9a48b8e-8af4-483e-8c92-f0f39f3df65f");
        private static readonly Guid _applicabilitySetTypeGuid = new Guid("64cf8f3c-269d-499a-ade1-d75ce2ac01d0");

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

            ParameterGroup applicabilityGroup =
                parameterGroupsGateway.GetParameterGroup(_applicabilityGroupGuid, true, true, true, true);

            if (applicabilityGroup == null)
            {
                return;
            }

            List<int> existingObjectsIds = GetExistingObjectIds(applicabilityGroup, Database);

            // Returning on an empty list keeps DeleteRecords from being called with no ids.
            if (existingObjectsIds.Count == 0)
            {
                return;
            }

            ReferenceGateway referenceGateway = new ReferenceGateway(parameterGroupsGateway, applicabilityGroup);
            referenceGateway.DeleteRecords(existingObjectsIds);
        }

        private static List<int> GetExistingObjectIds(ParameterGroup parameterGroup, DatabaseGateway database)
        {
            // Whatever ExecuteInt returns for this Guid becomes the ClassId filter of the second
            // query, so only records of that one class are collected.
            int classId = SelectQueryBuilder.Create(database.Naming.GetTableName(SystemTables.Classes), database)
                .AddField(Classes.PK)
                .WithTerm(Classes.Guid, OperationType.Equal, database.Escape(_applicabilitySetTypeGuid))
                .ExecuteInt();

            List<int> result = SelectQueryBuilder.Create(parameterGroup, database)
                .AddField(SystemFields.Id)
                .WithTerm(SystemFields.ClassId, OperationType.Equal, classId)
                .ExecuteList<int>();

            return result;
        }
    }
}
