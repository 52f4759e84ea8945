/*
 * Converts the numeric IsRequiredLink column of ParameterGroups into LinkRequired values. Run ends
 * at once if the column is missing. Otherwise it reads every group's key and IsRequiredLink value
 * and writes the converted value back to that same group's row, one update per group.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertLinkRequiredAction : SetupAction
    {
        private const string _isRequiredColumnName = "IsRequiredLink";

        protected override void Run(DatabaseSession session)
        {
            // Without the old column there is nothing to convert, so the action ends with no
            // changes.
            if (!TableColumnsExistCache.Instance.CheckColumnExists(Database, "ParameterGroups", _isRequiredColumnName, true))
                return;

            SelectQueryBuilder query = SelectQueryBuilder.Create(Table(SystemTables.ParameterGroups), Database);
            query.AddField(ParameterGroups.PK);
            query.AddField(_isRequiredColumnName);

            // Column 0, the key, becomes the dictionary key, so each group gets exactly one
            // update, filtered by its key.
            foreach (var item in query.ExecuteDictionary<int, int>(0, 1, true, false))
            {
                UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(Table(SystemTables.ParameterGroups), Database);
                updateQueryBuilder.Where.AddTerm(ParameterGroups.PK, "=", updateQueryBuilder.Escape(item.Key));

                updateQueryBuilder
                    .SetFieldValue(ParameterGroups.LinkRequired, updateQueryBuilder.Escape(ConvertFromIsRequiredLink(item.Value)))
                    .ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Any positive value maps to 3, and zero or negative maps to 0; for example, 1 gives 3 and
        /// 0 gives 0.
        /// </summary>
        private static int ConvertFromIsRequiredLink(int isRequiredLink)
        {
            if (isRequiredLink > 0)
                return 3;

            return 0;
        }

        /// <summary>
        /// Hidden action; its comment comes from resources.
        /// </summary>
        public override bool Visible
        {
            get { return false; }
        }

        public override string ActionComment
        {
            get { return Strings.Texts.ConvertLinkRequiredAction; }
        }
    }
}
