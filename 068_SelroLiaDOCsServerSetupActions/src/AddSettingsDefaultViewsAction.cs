/*
 * Fills the default-views table during setup with one INSERT ... SELECT over the settings table,
 * so every qualifying settings row yields one default-view row in a single statement.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Marks every view setting flagged IsDefault as a default view, keyed by the empty configuration Guid.
    /// </summary>
    public class AddSettingsDefaultViewsAction : SetupAction
    {
        protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
        {
            var builder = InsertSelectQueryBuilder.Create(Table(SystemTables.SettingsDefaultViews), Table(SystemTables.Settings), Database);
            builder.SetFieldValue(SettingsDefaultViews.ConfigurationGuid, builder.Escape(Guid.Empty));
            // SettingsGuid is filled from each selected row's Guid column, not from a literal
            // value.
            builder.SetFieldValue(SettingsDefaultViews.SettingsGuid, Settings.Guid);
            // Both terms must hold, so a setting needs IsView = 1 and IsDefault = 1 to be copied.
            builder.Where.AddTerm(Settings.IsView, "=", 1);
            // IsDefault is addressed by its raw column name through builder.Field rather than
            // through a Fields constant.
            builder.Where.AddTerm(builder.Field("IsDefault"), "=", 1);
            builder.ExecuteNonQuery();
        }

        public override bool Visible => false;
        public override string ActionComment => Strings.Texts.AddSettingsDefaultViewsAction;
    }
}
