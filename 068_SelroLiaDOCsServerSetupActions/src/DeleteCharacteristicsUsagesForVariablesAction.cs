/*
 * Removes CharacteristicsUsage rows belonging to characteristic objects whose IsVariable parameter
 * is true. Run builds a distinct select over the characteristic objects group, inner-joined to
 * CharacteristicsUsage on CharacteristicID equal to the object Id, and reads the usage primary
 * keys as longs. The ids are then split into segments sized by Database.Features.MaxRowsPerDelete.
 * Each segment is removed with its own delete query that matches the primary key against that
 * segment's ids.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class DeleteCharacteristicsUsagesForVariablesAction : SetupAction
    {
        public override string ActionComment
        {
            get { return Strings.Texts.DeleteCharacteristicsUsagesForVariablesText; }
        }

        protected override void Run(DatabaseSession session)
        {
            // One alias is built for the joined table and used both in the selected field and in
            // the join condition, so both refer to the same table instance.
            string joinTableAlias =
                AliasBuilder.BuildForEnumTable(SystemTables.CharacteristicsUsage);

            var pGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ParameterGroup characteristicObjects =
                pGateway.GetParameterGroup(SystemParameterGroups.CharacteristicObjects, true, true, true, true);

            ParameterInfo isVariableParameter =
                characteristicObjects.Parameters.Find(SystemObjects.CharacteristicObjectsIsVariable);

            string characteristicObjectsAlias = Alias(characteristicObjects);
            
            var selectQuery = SelectQueryBuilder
                .Create(characteristicObjects, characteristicObjectsAlias, Database)
                .AddField(joinTableAlias, CharacteristicsUsage.PK)
                .WithTerm(isVariableParameter, OperationType.Equal, Database.Escape(true));

            // Distinct keeps each usage id only once in the list that feeds the delete batches.
            selectQuery.Distinct = true;

            selectQuery.AddJoin(SystemTables.CharacteristicsUsage, joinTableAlias,
                JoinType.Inner, false)
                .On
                .AddTerm(joinTableAlias, CharacteristicsUsage.CharacteristicID, OperationType.Equal,
                    characteristicObjectsAlias, SystemFields.Id);

            List<long> usageIds = selectQuery.Get<List<long>>();
            // A null or empty result ends the action before any delete query is built.
            if (usageIds == null || usageIds.Count <= 0)
            {
                return;
            }

            string fieldName = Field(CharacteristicsUsage.PK);
            // Segmenting keeps each delete's id list within the database limit. For example, 2,500
            // ids with a limit of 1,000 would give three deletes of 1,000, 1,000 and 500 ids.
            IEnumerable<IReadOnlyList<long>> usageIdSegments =
                usageIds.SplitBySegments(Database.Features.MaxRowsPerDelete);
            foreach (IReadOnlyList<long> usageIdSegment in usageIdSegments)
            {
                var deleteQuery = DeleteQueryBuilder.Create(SystemTables.CharacteristicsUsage, Database);

                // The empty alias matches a delete query built on the bare table. The field name
                // comes from Field(CharacteristicsUsage.PK), computed once before the loop.
                deleteQuery.Where.AddOneOfTerm(string.Empty, fieldName, usageIdSegment);

                deleteQuery.ExecuteNonQuery();
            }
        }
    }
}
