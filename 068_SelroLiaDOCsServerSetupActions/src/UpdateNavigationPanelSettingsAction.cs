/*
 * Rewrites stored client settings from NavigationBar names to NavigationPanel names in three
 * interface records: the main window, the compact navigation panel and the full navigation panel.
 * Each record is looked up by interface name through UpdateSettingHelper.GetInterfaceId, and a
 * result of -1 skips that step. For both panel records the stored interface name is renamed first,
 * then a single substring in the settings data is replaced. The action is hidden.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateNavigationPanelSettingsAction : SetupAction
    {
        public override bool Visible => false;

        protected override void Run(DatabaseSession session)
        {
            var database = session.Database;

            // NavigationBarMode is a prefix of NavigationBarModeBeforeHiding. With plain substring
            // replacement, the shorter entry already turns "NavigationBarModeBeforeHiding" into
            // "NavigationPanelModeBeforeHiding", so either order yields the same text.
            var oldToNewSubstringMap = new (string oldStr, string newStr)[]
            {
                (oldStr: "MdiNavigationBarDescription", newStr: "MdiNavigationPanelDescription"),
                (oldStr: "SharedNavigationBarSettings", newStr: "SharedNavigationPanelSettings"),
                (oldStr: "NavigationBarMode", newStr: "NavigationPanelMode"),
                (oldStr: "NavigationBarModeBeforeHiding", newStr: "NavigationPanelModeBeforeHiding"),
            };

            // Свойства главного окна по умолчанию
            var interfaceId = UpdateSettingHelper.GetInterfaceId(database, SettingParameterNameType.Interface,
                "SelroLia.DOCs.Client.ViewModels.MainViewModel");
            // -1 marks a missing record. The main window's interface name is kept and only its
            // data is rewritten.
            if (interfaceId != -1)
                UpdateSettingHelper.ReplaceSubstringsInSettingsData(database, interfaceId, oldToNewSubstringMap, null);

            // Свойства панели навигации в свёрнутом режиме
            interfaceId = UpdateSettingHelper.GetInterfaceId(database, SettingParameterNameType.Interface,
                "SelroLia.DOCs.Client.ViewModels.NavigationBar.CompactMode.CompactNavigationBarViewModel");
            if (interfaceId != -1)
            {
                // The row keeps its id when renamed, so the following data replacement still
                // targets the same interfaceId.
                SetInterfaceName(database, interfaceId,
                    "SelroLia.DOCs.Client.ViewModels.NavigationPanel.CompactMode.CompactNavigationPanelViewModel");

                UpdateSettingHelper.ReplaceSubstringInSettingsData(database, interfaceId,
                    "CompactNavigationBarSettingsData",
                    "CompactNavigationPanelSettingsData",
                    null);
            }

            // Свойства панели навигации в полном режиме
            interfaceId = UpdateSettingHelper.GetInterfaceId(database, SettingParameterNameType.Interface,
                "SelroLia.DOCs.Client.ViewModels.NavigationBar.NavigationBarViewModel");
            // Same sequence as the compact record: rename the interface, then replace its
            // settings-data key.
            if (interfaceId != -1)
            {
                SetInterfaceName(database, interfaceId,
                    "SelroLia.DOCs.Client.ViewModels.NavigationPanel.NavigationPanelViewModel");

                UpdateSettingHelper.ReplaceSubstringInSettingsData(database, interfaceId,
                    "NavigationBarSettingsData",
                    "NavigationPanelSettingsData",
                    null);
            }
        }

        /// <summary>
        /// Updates Name of the SettingParameterNames row whose primary key equals interfaceId. Both
        /// the new name and the id go through the builder's Escape before entering the query. Zero
        /// rows change if the id no longer exists.
        /// </summary>
        private static void SetInterfaceName(DatabaseGateway database, int interfaceId, string newName)
        {
            var updateQuery = UpdateQueryBuilder.Create(SystemTables.SettingParameterNames, database);
            updateQuery.SetFieldValue(DatabaseObjects.Fields.SettingParameterNames.Name, updateQuery.Escape(newName));
            updateQuery.WithTerm(DatabaseObjects.Fields.SettingParameterNames.PK, "=",
                updateQuery.Escape(interfaceId));
            updateQuery.ExecuteNonQuery();
        }

        public override string ActionComment =>
            ServerResources.Strings.Texts.UpdateNavigationPanelSettingsAction;
    }
}
