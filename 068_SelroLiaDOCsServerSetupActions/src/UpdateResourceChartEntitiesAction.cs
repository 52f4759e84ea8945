/*
 * Appends a <ChartEntities> element to the stored settings text of five client interfaces. Run
 * pairs each interface name with the settings element name at the same index. The first overload
 * resolves the interface id, reads all its Settings rows as Guid to Data, rewrites each text in
 * memory, and then updates only the rows that changed. The new element is built from the words of
 * the ResourcesEntities attribute, translated through two lookup tables into category Guids and
 * entity names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Autofac;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateResourceChartEntitiesAction : SetupAction
    {
        public override string ActionComment => Texts.UpdateResourcesChartEntitySettingsAction;

        protected override void Run(DatabaseSession session)
        {
            // The loop is bounded by _interfaceNames, so _settingsDataNames needs at least as many
            // entries, in the same order.
            for (int i = 0; i < _interfaceNames.Length; i++)
            {
                ReplaceChartEntityAttributeByTag(_interfaceNames[i], _settingsDataNames[i]);
            }
        }

        private void ReplaceChartEntityAttributeByTag(string interfaceName, string settingsDataName)
        {
            // GetInterfaceId gives -1 unless exactly one row carries the name, and such interfaces
            // are skipped.
            int interfaceId = UpdateSettingHelper.GetInterfaceId(Database, DOCs.DatabaseObjects.SettingParameterNameType.Interface, interfaceName);
            if (interfaceId < 0)
                return;

            Dictionary<Guid, string> source = SelectQueryBuilder.Create(DOCs.DatabaseObjects.SystemTables.Settings, Database)
                .AddFields(DOCs.DatabaseObjects.Fields.Settings.Guid, DOCs.DatabaseObjects.Fields.Settings.Data)
                .WithTerm(DOCs.DatabaseObjects.Fields.Settings.InterfaceID, OperationType.Equal, interfaceId)
                .ExecuteDictionary<Guid, string>();

            Dictionary<Guid, string> newSettingsData = new Dictionary<Guid, string>();
            foreach (var item in source)
            {
                string settingsDataEndTag = $"</{settingsDataName}>";
                // Only rows for which the rewrite returns true are stored, and only those are
                // later updated, each matched by its Guid.
                if (ReplaceChartEntityAttributeByTag(item.Value, settingsDataEndTag, out string changedData))
                    newSettingsData[item.Key] = changedData;
            }

            foreach (var item in newSettingsData)
            {
                UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(DOCs.DatabaseObjects.SystemTables.Settings, Database);
                ((FieldValuesQueryBuilder)updateQuery)
                    .SetFieldValue(DOCs.DatabaseObjects.Fields.Settings.Data, updateQuery.Escape(item.Value))
                    .WithTerm(DOCs.DatabaseObjects.Fields.Settings.Guid, OperationType.Equal, updateQuery.Escape(item.Key))
                    .ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns false with the text unchanged when an anchor is missing. Example: for '&lt;X
        /// ResourcesEntities="Plan Actual PlanFromComparedPlan"&gt;&lt;/X&gt;' with end tag
        /// '&lt;/X&gt;', the words map to the Guid of Plan with Workload, the Guid of Actual with
        /// Workload, and the Guid of Plan with FromComparedPlan. Two elements are then written just
        /// before '&lt;/X&gt;', with VisibleEntities "Workload FromComparedPlan" and "Workload".
        /// </summary>
        private bool ReplaceChartEntityAttributeByTag(string data, string settingsDataEndTag, out string changedData)
        {
            changedData = data;

            if (string.IsNullOrEmpty(data))
                return false;

            // Only the first match counts, and the value is the text between the next two double
            // quotes. The original attribute stays in the output.
            int entitiesIndex = data.IndexOf("ResourcesEntities");
            if (entitiesIndex < 0)
                return false;

            int startValueIndex = data.IndexOf('"', entitiesIndex + 1);
            if (startValueIndex < 0)
                return false;

            int endValueIndex = data.IndexOf('"', startValueIndex + 1);
            if (endValueIndex < 0)
                return false;

            // The length includes the opening quote, hence the +1 and -1 in Substring; an empty
            // value gives one empty word that matches no key.
            int lenghEntityValue = endValueIndex - startValueIndex;
            if (lenghEntityValue < 1)
                return false;

            string[] attributeValues = data.Substring(startValueIndex + 1, lenghEntityValue - 1).Split(' ');
            if (attributeValues.Length <= 0)
                return false;

            // The last closing tag is the insertion point, so the block becomes the element's
            // final child; a tag at index 0 is also rejected.
            int endSettingsDataTagIndex = data.LastIndexOf(settingsDataEndTag);
            if (endSettingsDataTagIndex < 1)
                return false;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(data.Substring(0, endSettingsDataTagIndex));
            sb.AppendLine("<ChartEntities>");

            List<(Guid categoryGuid, string entityName)> resourceChartEntity = new List<(Guid categoryGuid, string entityName)>();
            foreach (var attributeValue in attributeValues)
            {
                // A word is kept only when both tables know it, so unknown words and empty strings
                // from doubled spaces are dropped. With no match, an empty <ChartEntities> is
                // still written and true is returned.
                if (_categoryGuidByAttributeValue.TryGetValue(attributeValue, out Guid categoryGuid)
                    && _newEntityNameByAttributeValue.TryGetValue(attributeValue, out string entityName))
                {
                    resourceChartEntity.Add((categoryGuid, entityName));
                }
            }

            // Groups keep the order in which categories first appear and the word order within
            // each, so names sharing a Guid are joined in one element.
            foreach (var group in resourceChartEntity.GroupBy(x => x.categoryGuid, x => x.entityName))
            {
                Guid category = group.Key;
                string entities = string.Join(" ", group.ToList());
                sb.AppendLine($"<PlanningCategoryEntitiesSettingsData Category=\"{category}\" VisibleEntities=\"{entities}\" />");
            }

            sb.AppendLine("</ChartEntities>");
            sb.Append(data.Substring(endSettingsDataTagIndex));
            changedData = sb.ToString();
            return true;
        }

        private readonly string[] _interfaceNames = new string[]
        {
            "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.ProjectEditorViewModel",
            "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.ProjectResources.ProjectResourcesViewModel",
            "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ResourcesEditor.ProjectResourcesEditorViewModel",
            "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ResourcesEditor.ProjectTreeByResourceViewModel",
            "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ResourcesEditor.ResourceByProjectTreeViewModel"
        };

        private readonly string[] _settingsDataNames = new string[]
        {
            "ProjectResourcesSettingsData",
            "ProjectResourcesSettingsData",
            "ProjectResourcesEditorSettingsData",
            "ProjectResourcesEditorSettingsData",
            "ProjectResourcesEditorSettingsData"
        };

        /// <summary>
        /// Plan and the four keys ending in ComparedPlan share one Guid, so their entity names end
        /// up in the same element.
        /// </summary>
        private readonly Dictionary<string, Guid> _categoryGuidByAttributeValue = new Dictionary<string, Guid>()
        {
            { "Plan", new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441") },
            { "Actual", new Guid("75b36bd3-b0ab-4d52-80d8-c6af0af60cc7") },
            { "WorkTimeFund", new Guid("849ff16c-f8fa-4810-928e-2f1b423d09ee") },
            { "PlannedOverdraft", new Guid("b330cdc9-53d2-4578-9cda-18fc0629fa35") },
            { "ActualOverdraft", new Guid("40284c89-f889-42fa-90da-fcae4055e14b") },
            { "PlannedDowntime", new Guid("5d4dc09f-5575-48eb-8a22-b53fde7a9aaf") },
            { "ActualDowntime", new Guid("e8babba9-29ec-4db7-a90c-102839764473") },
            { "PlanFromComparedPlan", new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441") },
            { "PlanGreaterThanComparedPlan", new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441") },
            { "PlanLesserThanComparedPlan", new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441") },
            { "PlanDifferenceFromComparedPlan", new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441") },
        };

        /// <summary>
        /// Keys must match _categoryGuidByAttributeValue, since a word missing from either table is
        /// dropped.
        /// </summary>
        private readonly Dictionary<string, string> _newEntityNameByAttributeValue = new Dictionary<string, string>()
        {
            { "Plan", "Workload" },
            { "Actual", "Workload" },
            { "WorkTimeFund", "Workload" },
            { "PlannedOverdraft", "Workload" },
            { "ActualOverdraft", "Workload" },
            { "PlannedDowntime", "Workload" },
            { "ActualDowntime", "Workload" },
            { "PlanFromComparedPlan", "FromComparedPlan" },
            { "PlanGreaterThanComparedPlan", "GreaterThanComparedPlan" },
            { "PlanLesserThanComparedPlan", "LesserThanComparedPlan" },
            { "PlanDifferenceFromComparedPlan", "DifferenceFromComparedPlan" },
        };
    }
}
