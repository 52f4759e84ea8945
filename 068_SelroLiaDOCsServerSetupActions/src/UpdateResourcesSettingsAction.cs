/*
 * Hidden setup action that rewrites the settings text of two client interfaces, swapping each
 * boolean IsProjectRepresentation attribute for a ViewMode attribute.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateResourcesSettingsAction : SetupAction
    {
        public override bool Visible => false;

        protected override void Run(DatabaseSession session)
        {
            DatabaseGateway database = session.Database;
            string[] interfaceNames = new string[]
            {
                "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.ProjectEditorViewModel",
                "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.ProjectResources.ProjectResourcesViewModel"
            };

            // The pairs are applied in order as plain text replacements of every occurrence, so a
            // match must be exact, including quotes and case; any other spelling of the attribute
            // is left as it is.
            var setings = new (string original, string replace)[]
            {
                (original: @"IsProjectRepresentation=""true""", replace: @"ViewMode=""ProjectTreeByResource"""),
                (original: @"IsProjectRepresentation=""false""", replace: @"ViewMode=""ProjectByResource"""),
            };

            foreach (var interfaceName in interfaceNames)
            {
                int id = UpdateSettingHelper.GetInterfaceId(database, DOCs.DatabaseObjects.SettingParameterNameType.Interface, interfaceName);
                // An interface whose name matches no row, or more than one, yields -1 and is
                // skipped.
                if (id != -1)
                    UpdateSettingHelper.ReplaceSubstringsInSettingsData(database, id, setings);
            }
        }

        public override string ActionComment => Texts.UpdateResourcesSettingsAction;
    }
}
