/*
 * Clears AccessObjectIdentifier to 0 on selected parameter groups with a single update. It first
 * builds a key list: groups whose Type equals 1, unioned with every InstancesReferenceID from
 * ObjectsInstances. That list then serves as the subquery for the update's one-of term.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class UpdateInstancesReferencesAccessAction : SetupAction
    {
        protected override void Run(Database.DatabaseSession session)
        {
            var referencesQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                .AddField(ParameterGroups.PK)
                .WithTerm(ParameterGroups.Type, QueryConstants.Operation.Equal, 1);
            referencesQuery.All = true;
            // A group qualifies by its type or by being referenced from any object instance. A key
            // repeated in the list still matches its row only once.
            referencesQuery.AddUnion(true)
                .AddSelectQuery(SelectQueryBuilder.Create(SystemTables.ObjectsInstances, Database)
                                                  .AddField(ObjectsInstances.InstancesReferenceID), true);

            UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                .SetFieldValue(Field("AccessObjectIdentifier"), 0)
                .WithOneOfTerm(ParameterGroups.PK, referencesQuery)
                .ExecuteNonQuery();
        }

        public override string ActionComment =>
            ServerResources.Strings.Texts.UpdateInstancesReferencesAccessAction;
    }
}
