/*
 * Rewrites the stored style settings text of element styles. Run loads the element style parameter
 * group and its style settings parameter by fixed Guids, and stops without changes if either is
 * missing. It then reads every record's main key with that parameter's text and applies each pair
 * of _replaceMap as a substring replacement. Each non-blank result is written back by main key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateProjectElementStylesSettings : SetupAction
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public UpdateProjectElementStylesSettings()
        {
            // Fixed Guid that identifies this action.
            this.ActionGuid = new Guid("c511cf29-fa0c-4093-a1d8-2319c5384b72");
            this.ActionComment = Texts.UpdateProjectElementStyleSettingsAction;
        }
        
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway pGroupGw = new ParameterGroupsGateway(this.Database, DefaultSession);

            ParameterGroup pGroup = pGroupGw.GetParameterGroup(_elementStylesGroupGuid, parameters: true);

            if (pGroup == null)
                return;

            ParameterInfo sParameter = pGroup.Parameters.Find(_styleSettingsParameterGuid);

            if (sParameter == null)
                return;

            // Column 0 (main key) becomes the dictionary key and column 1 (settings text) the
            // value.
            var settings = SelectQueryBuilder.Create(pGroup, this.Database)
                .AddField(SystemFields.MainKey)
                .AddField(sParameter)
                .ExecuteDictionary<int, string>(0, 1);

            var settingsToSave = new Dictionary<int, string>();

            foreach (var ss in settings)
            {
                var ssValue = new StringBuilder(ss.Value);

                // Blank or whitespace-only texts are skipped and never written back.
                if (string.IsNullOrWhiteSpace(ss.Value))
                    continue;

                // Each pair replaces all ordinal matches, so "CompareToPlan" becomes "Compare".
                // The corrected "VisualType" no longer contains "VisaulType", so a repeated run
                // leaves it alone.
                foreach (var m in _replaceMap)
                {
                    ssValue.Replace(m.Key, m.Value);
                }

                settingsToSave.Add(ss.Key, ssValue.ToString());
            }

            // All non-blank rows are updated, whether or not a replacement changed them.
            foreach (var s in settingsToSave)
            {
                UpdateQueryBuilder ub = UpdateQueryBuilder.Create(pGroup, this.Database);
                ub.SetFieldValue(sParameter, ub.Escape(s.Value));
                ub.Where.AddTerm(SystemFields.MainKey, OperationType.Equal, ub.Escape(s.Key));
                ub.ExecuteNonQuery();
            }
        }

        public override bool Visible => false;
        
        /// <summary>
        /// Key is the old substring and value is its replacement.
        /// </summary>
        private Dictionary<string, string> _replaceMap = new Dictionary<string, string>
        {
            {"VisaulType", "VisualType" },
            {"CompareToPlan", "Compare" }
        };

        /// <summary>
        /// Идентификатор группы параметров вида элемента.
        /// </summary>
        private static readonly Guid _elementStylesGroupGuid = new Guid("DDAFD37C-49E2-42CA-B0EA-BA56D32847E6");
        
        /// <summary>
        /// Идентификатор параметра вида элемента содержащего настройки стилей.
        /// </summary>
        private static readonly Guid _styleSettingsParameterGuid = new Guid("72C2C01A-62FD-4721-94BB-9FA6B31B270D");

    }
}
