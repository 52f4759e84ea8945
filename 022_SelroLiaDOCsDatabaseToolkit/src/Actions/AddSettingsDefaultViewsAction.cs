using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class AddSettingsDefaultViewsAction : SetupAction
    {
        public AddSettingsDefaultViewsAction() { }

        /// <summary>
        /// Copies the settings row with Id 1 into the default-views table, with the user column set
        /// to an empty Guid and the grid view taken from that settings row.
        /// </summary>
        protected override void Run(DatabaseSession session)
        {
            InsertSelectQueryBuilder query =
                InsertSelectQueryBuilder.Create(Table(SystemTables.SettingsDefaultViews), Table(SystemTables.Settings), Database);
            query.SetFieldValue(SettingsDefaultViews.User, query.Escape(Guid.Empty));
            query.SetFieldValue(SettingsDefaultViews.GridView, Settings.GridView);
            query.Where.AddTerm(Settings.Id, "=", 1);
            // Only rows flagged IsDefault are copied, so running this with no such settings row
            // inserts nothing.
            query.Where.AddTerm(query.Field("IsDefault"), "=", 1);
            query.ExecuteNonQuery();
        }

        public override bool Visible => false;
    }
}
