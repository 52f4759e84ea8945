/*
 * Points the three configuration page tables at one client configuration row by id. That row is
 * found by a Guid equal to Guid.Empty. Its primary key is written into ConfigurationID of every
 * page row whose ConfigurationGuid is also Guid.Empty. The base Run is called afterwards in all
 * cases, including when no matching configuration is found.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects;
    using static SelroLia.DOCs.DatabaseObjects.Fields;
    using SelroLia.DOCs.ServerSetup.Actions;
    using SelroLia.DOCs.Server.Common.Actions;    
    using ServerResources = ServerResources.Strings.Texts;

    /// <summary>
    /// Класс, чтобы дописать ссылки свойствам таблиц "Конфигурации: Типы страниц настроек подключения к БД", "Конфигурации: Типы рабочих страниц настроек подключения к БД"
    /// а также "Конфигурации: Типы страниц настроек" все настройки конфигурации по умолчанию
    /// </summary>
    public class UpdateDefaultConfigurationLinksAction : SetupAction
    {        
        protected override void Run(DatabaseSession session)
        {
            var query = SelectQueryBuilder.Create(SystemTables.ClientConfigurations, Database).AddField(ClientConfigurations.PK).
                                                                                                WithTerm(ClientConfigurations.Guid, OperationType.Equal, Database.Escape(Guid.Empty));

            // Only a positive id leads to the updates. Zero or below skips all three tables and
            // goes straight to the base Run.
            var defaultConfigurationId = query.ExecuteInt();

            if (defaultConfigurationId > 0)
            { 
                // Each of the three updates touches only rows whose ConfigurationGuid equals
                // Guid.Empty, so rows linked to other configurations keep their ConfigurationID.
                // Running the action again writes the same id over the same rows.
                UpdateQueryBuilder.Create(SystemTables.DialogPageConfigurations, Database).SetFieldValue(DialogPageConfigurations.ConfigurationID, defaultConfigurationId).
                                                                                            WithTerm(DialogPageConfigurations.ConfigurationGuid, "=", Database.Escape(Guid.Empty)).
                                                                                            ExecuteNonQuery();

                UpdateQueryBuilder.Create(SystemTables.WorkingPageConfigurations, Database).SetFieldValue(WorkingPageConfigurations.ConfigurationID, defaultConfigurationId).
                                                                                            WithTerm(WorkingPageConfigurations.ConfigurationGuid, "=", Database.Escape(Guid.Empty)).
                                                                                            ExecuteNonQuery();

                UpdateQueryBuilder.Create(SystemTables.SettingsConfigurations, Database).SetFieldValue(SettingsConfigurations.ConfigurationID, defaultConfigurationId).
                                                                                        WithTerm(SettingsConfigurations.ConfigurationGuid, "=", Database.Escape(Guid.Empty)).
                                                                                        ExecuteNonQuery();
            }

            // Sits outside the if, so the base setup logic runs whether or not any link was
            // written.
            base.Run(session);
        }

        public override bool Visible => false;

        public override string ActionComment => ServerResources.UpdateDefaultConfigurationLinksAction;
    }
}
