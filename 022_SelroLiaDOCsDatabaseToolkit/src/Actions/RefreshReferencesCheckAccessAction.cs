/*
 * Variant of CreateReferencesFunctionsAction that gathers the IDs of active reference parameter
 * groups without the published filter. It stops early when none are found.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    internal class RefreshReferencesCheckAccessAction : CreateReferencesFunctionsAction
    {
        public RefreshReferencesCheckAccessAction(string name = null)
         : base(name)
        {
        }

        protected override void Run(DatabaseSession session)
        {
            // False skips the AccessType condition, so unpublished groups are counted as well.
            var sfuns = BuildSelectGroupsQuery(false);

            List<int> ids = new List<int>();
            using(var reader = sfuns.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(0));
                }
            }

            if (ids.Count == 0)
                return;

            new ParameterGroupsGateway(Database, DefaultSession);
        }
    }
}
