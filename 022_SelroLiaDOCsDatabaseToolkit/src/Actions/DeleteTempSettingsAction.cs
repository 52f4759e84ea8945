/*
 * Removes duplicate settings rows. It targets rows with ModelObjectDefinition above 0 and User
 * equal to 0 that agree on all seven key columns. The first query finds every such key group
 * having more than one row. For each group, a delete built on a subquery is added to a batch. The
 * batch is executed only when at least one delete was added, followed by an index rebuild of the
 * settings table, inside a FixValue scope over Database's CommandTimeout with the value 1800.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteTempSettingsAction : SetupAction
    {
        public DeleteTempSettingsAction() : base()
        { }

        protected override void Run(DatabaseSession session)
        {
            // Reader columns 0 to 6 are the seven grouping keys in this order, and column 7 is the
            // row count of the group.
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Settings, Database)
                .AddField(Settings.ModelObjectDefinition)
                .AddField(Settings.ModelObject)
                .AddField(Settings.UserGroup)
                .AddField(Settings.ProviderType)
                .AddField(Settings.Provider)
                .AddField(Settings.Type)
                .AddField(Settings.Guid)
                .AddField(SysFunc.Count(Field(Settings.Id)))
                .WithTerm(Settings.ModelObjectDefinition, ">", 0).WithTerm(Settings.User, "=", 0)
                .AddGroup(Settings.ModelObjectDefinition)
                .AddGroup(Settings.ModelObject)
                .AddGroup(Settings.UserGroup)
                .AddGroup(Settings.ProviderType)
                .AddGroup(Settings.Provider)
                .AddGroup(Settings.Type)
                .AddGroup(Settings.Guid);

            query.Having.AddTerm(SysFunc.Count(Field(Settings.Id)), ">", 1);

            Batch batch = new Batch(Database);

            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    query = SelectQueryBuilder.Create(SystemTables.Settings, Database)
                        .AddField(Settings.Id)
                        .WithTerm(Settings.ModelObjectDefinition, "=", reader.GetInt32(0))
                        .WithTerm(Settings.ModelObject, "=", reader.GetInt32(1))
                        .WithTerm(Settings.UserGroup, "=", reader.GetInt32(2))
                        .WithTerm(Settings.ProviderType, "=", reader.GetInt32(3))
                        .WithTerm(Settings.Provider, "=", reader.GetInt32(4))
                        .WithTerm(Settings.Type, "=", reader.GetInt32(5))
                        .WithTerm(Settings.Guid, "=", Database.Escape(reader.GetGuid(6)))
                        .AddOrder(Settings.Id, SortOrder.Descending);

                    // Top is count minus one over Id in descending order, so every row except the
                    // lowest Id is selected. Example: ids 5, 9 and 12 give a count of 3 and Top 2.
                    // The subquery returns 12 and 9, and row 5 remains.
                    query.Top = reader.GetInt32(7) - 1;

                    DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.Settings, Database);

                    // The id subquery is embedded in the delete's IN term rather than read here,
                    // so the selection happens when the batch runs.
                    deleteQuery.Where.AddOneOfTerm(Settings.Id, query);

                    batch.AddQuery(deleteQuery);
                }
            }

            // With no duplicate groups, neither the deletes nor the index rebuild run.
            if (batch.Count == 0)
            {
                return;
            }

            // The index rebuild is queued after all deletes, so it runs once at the end of the
            // batch.
            batch.AddQuery(new RebuildIndexesQuery(SystemTables.Settings.ToString(), Database));

            using (new FixValue<int>(Database, "CommandTimeout", 1800, true))
            {
                batch.Execute("ClearTempSettings");
            }
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }
    }
}
