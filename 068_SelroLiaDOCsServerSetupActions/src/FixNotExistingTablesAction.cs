/*
 * Hidden setup step that marks parameter groups whose backing table is absent. It reads groups
 * from ParameterGroups and keeps those whose TableName neither starts with NoTableRequired nor
 * names an existing table. It then sets Type to 1 on the kept groups in one UPDATE. Groups already
 * of Type 1, or with LinkType 5 or 6, are not read, so a second run finds nothing new to change.
 */
using System.Data;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.ServerResources.Strings;
using DatabaseObjects = SelroLia.DOCs.DatabaseObjects;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class FixNotExistingTablesAction : SetupAction
    {
        public FixNotExistingTablesAction()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            FixNotExistingTables(session.Database);
        }

        private static void FixNotExistingTables(DatabaseGateway database)
        {
            if (!TableExistCache.Instance.CheckTableExists(database, DatabaseObjects.SystemTables.ParameterGroups))
                return;

            // Refreshes the table cache after the ParameterGroups check, so the per-group checks
            // below see the tables present now rather than a cached list.
            TableExistCache.Instance.ReloadCache(database);

            // Maps each group's primary key to its table name, for example {3: "Docs", 7:
            // "NoTableRequired_Tmp"}.
            var tables = SelectQueryBuilder.Create(DatabaseObjects.SystemTables.ParameterGroups, database)
                .AddFields(new []{Fields.ParameterGroups.PK, Fields.ParameterGroups.TableName})
                .WithTerm(Fields.ParameterGroups.Type, "<>", 1)
                .WithNotOneOfTerm(Fields.ParameterGroups.LinkType, new[] {5, 6})
                .ExecuteDictionary<int, string>();

            // The prefix test ignores case. With the example above, if Docs is missing only key 3
            // is selected, and key 7 is never marked whether or not such a table exists.
            var notExistsTablesPk = tables.Where(table =>
                    !table.Value.StartsWith("NoTableRequired",
                        System.StringComparison.OrdinalIgnoreCase)
                    && !TableExistCache.Instance.CheckTableExists(database, table.Value))
                .Select(table => table.Key);

            // Skips the UPDATE entirely when every table is present.
            if (notExistsTablesPk.Any())
            {
                UpdateQueryBuilder.Create(DatabaseObjects.SystemTables.ParameterGroups, database)
                    .WithOneOfTerm(Fields.ParameterGroups.PK, notExistsTablesPk)
                    .SetFieldValue(Fields.ParameterGroups.Type, 1, ParameterTypeId.Int)
                    .ExecuteNonQuery();
            }
        }

        public override bool Visible => false;

        public override string ActionComment => Texts.FixNotExistingTablesAction;
    }
}
