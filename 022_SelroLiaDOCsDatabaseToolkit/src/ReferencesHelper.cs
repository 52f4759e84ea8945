/*
 * Loads the parameter groups that act as hierarchies. Their ids are first selected by hierarchy
 * type, then the groups are fetched by those ids through ParameterGroupsGateway.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class ReferencesHelper
    {
        public static ParameterGroupCollection GetHierarchyReferences(DatabaseGateway database)
        {
            // The id query opens and closes its own session before the second session is created.
            var hierarchiesIds = GetHierarchyIds(database);

            using (database.CreateSession())
            {
                return new ParameterGroupsGateway(database, null).GetParameterGroups(hierarchiesIds, false, false, true);
            }
        }

        public static List<int> GetHierarchyIds(DatabaseGateway database)
        {
            using (database.CreateSession())
            {
                // Only rows whose hierarchy type is 1 or 2 are selected.
                int[] types = { 1, 2 };
                return SelectQueryBuilder.Create(SystemTables.ParameterGroups, database)
                    .AddField(ParameterGroups.PK)
                    .WithOneOfTerm(ParameterGroups.HierarchyType, types)
                    .ExecuteList<int>();
            }
        }
    }
}
