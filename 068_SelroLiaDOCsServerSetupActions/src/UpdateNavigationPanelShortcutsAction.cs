/*
 * Rewrites the Data parameter of navigation panel shortcut objects, replacing
 * MdiWindow14Description markers for given MdiType values with image names supplied to the
 * constructor. Run turns each (iconId, imageName) pair into the exact marker text.
 * ReplaceWindowTypeInNavigationPanelItemsData then loads the navigation panel parameter group,
 * selects shortcut rows whose data mentions the marker, replaces the text in memory and writes
 * each row back by Id. A missing group or Data parameter ends the action without changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateNavigationPanelShortcutsAction : SetupAction
    {
        /// <summary>
        /// Pairs are kept in caller order, and replacements are applied to each row in that order.
        /// </summary>
        private readonly (int iconId, string imageName)[] _replacementMap;

        public UpdateNavigationPanelShortcutsAction((int iconId, string imageName)[] replacemenMap) =>
            _replacementMap = replacemenMap;

        protected override void Run(Database.DatabaseSession session)
        {
            // Example: (3, "Img") becomes ("MdiWindow14Description MdiType=&quot;3&quot;", "Img"),
            // so the whole marker plus attribute is swapped for "Img".
            var replacemenMap = _replacementMap.Select(t => (substring: GetSubstring(t.iconId), t.imageName))
                .ToArray();

            ReplaceWindowTypeInNavigationPanelItemsData(Database, DefaultSession, replacemenMap);
        }

        /// <summary>
        /// Quotes are written as &amp;quot; entities. Data storing the attribute with literal quote
        /// characters does not match.
        /// </summary>
        private static string GetSubstring(int mdiWindow14Type) =>
            $"MdiWindow14Description MdiType=&quot;{mdiWindow14Type}&quot;";

        private static class Keys
        {
            public static readonly Guid NavigationPanelParameterGroup =
                new Guid("a08bf795-c2ac-4306-9028-b35ae7d4f788");

            public static readonly Guid NavigationPanelShortcutClass = new Guid("e81b71dc-1585-4db5-876c-576b1d395ebe");

            public static readonly Guid DataParameter = new Guid("39429ef3-57d9-4383-b576-cfb5406473ec");
        }

        private static void ReplaceWindowTypeInNavigationPanelItemsData(DatabaseGateway database,
            ClientSessionData session, (string substring, string imageName)[] replacemenMap)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(database, session);
            var parameterGroup = parameterGroupsGateway.GetParameterGroup(Keys.NavigationPanelParameterGroup, true,
                signatureTypes: true, checkEmptyTableName: true, logIfNotFound: true);
            if (parameterGroup == null)
                return;

            var dataParameter = parameterGroup.Parameters.Find(Keys.DataParameter);
            if (dataParameter == null)
                return;

            var classesGateway = new ClassesGateway(database, session);
            // The select later keeps only rows whose ClassIdentifier is one of the classes in this
            // tree.
            var navigationPanelShortcutClassTree = classesGateway.GetClassTree(new GuidKey(Keys.NavigationPanelShortcutClass), parameterGroup.Key.Id);

            var selectQuery = SelectQueryBuilder.Create(parameterGroup, database)
                .AddField(SystemFields.Id)
                .AddField(dataParameter)
                .WithOneOfTerm(SystemFields.ClassIdentifier, navigationPanelShortcutClassTree);
            // The %...% pattern only narrows the rows read. The actual replacement still needs the
            // exact substrings built in Run.
            selectQuery.WithTerm(dataParameter, QueryConstants.Operation.Contains,
                selectQuery.Escape("%MdiWindow14Description%"));
            var table = selectQuery.ExecuteDictionary<int, string>();
            // Rewritten values are collected before any update runs, so writing starts only after
            // the select result has been fully consumed.
            var map = new Dictionary<int, string>();

            foreach (var kvp in table)
            {
                var xmlData = kvp.Value;
                // Empty or null data is skipped. A non-empty row is added and written back even
                // when no substring matched, and its text is then unchanged.
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    foreach (var (substring, imageName) in replacemenMap)
                        xmlData = xmlData.Replace(substring, imageName);

                    map.Add(kvp.Key, xmlData);
                }
            }

            // One update per row, keyed by Id, with the new text passed through Escape.
            foreach (var kvp in map)
            {
                var updateQuery = UpdateQueryBuilder.Create(parameterGroup, database);
                updateQuery.SetFieldValue(dataParameter, updateQuery.Escape(kvp.Value))
                    .WithTerm(SystemFields.Id, QueryConstants.Operation.Equal, updateQuery.Escape(kvp.Key));
                updateQuery.ExecuteNonQuery();
            }
        }

        public override string ActionComment =>
			ServerResources.Strings.Texts.UpdateNavigationPanelShortcutsAction;
    }
}
