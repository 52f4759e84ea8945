/*
 * Registers each given configuration name as a row in the setting parameter names table, one
 * insert per name, run inside the current setup session. Each insert runs straight away and
 * carries a select that matches existing rows with the same Name as its not-exists check.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class SaveConfigurationsAction : SetupAction
    {
        private readonly IEnumerable<string> _configurations;

        public SaveConfigurationsAction(IEnumerable<string> configurations)
        {
            _configurations = configurations;
        }

        protected override void Run(DatabaseSession session)
        {
            foreach (var configuration in _configurations)
            {
                // A fresh builder is made for every name, because the check select is attached to
                // the query itself and has to match that one name.
                var query = InsertQueryBuilder.Create(SystemTables.SettingParameterNames, Database);
                query.SetFieldValue(query.Field("Name"), query.Escape(configuration));

                query.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.SettingParameterNames, Database);
                query.CheckNotExistsSelect.AddField(query.Field("Name"));
                query.CheckNotExistsSelect.Where.AddTerm(query.Field("Name"), "=", query.CheckNotExistsSelect.Escape(configuration));
                query.ExecuteNonQuery();
            }
        }

        public override string ActionComment => Texts.UpdatingConfigurations;
    }
}
