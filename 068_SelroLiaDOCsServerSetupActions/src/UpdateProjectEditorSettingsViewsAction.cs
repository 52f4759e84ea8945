/*
 * Migrates stored project editor settings rows in three steps. Run first resolves the project
 * management parameter group id and stops if that group is absent. It then gets the ids of the
 * project editor and time chart interface names through FindOrAddInterface, inserting either name
 * if it is missing. Project editor rows with group 0 are bound to that group, and time chart rows
 * are wrapped in a ProjectEditorSettingsData envelope and moved to the project editor interface.
 * Last, one data type name is renamed in the text of every project editor row. The helpers read
 * _database, which Run sets first, while FindOrAddInterface uses Database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SettingsFields = SelroLia.DOCs.DatabaseObjects.Fields.Settings;
using SettingParameterNameFields = SelroLia.DOCs.DatabaseObjects.Fields.SettingParameterNames;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Hidden setup action; every step works directly on the Settings system table, keyed by each
    /// row's Guid.
    /// </summary>
    public class UpdateProjectEditorSettingsViewsAction : SetupAction
    {
        #region Свойства
        
		/// <summary>
		/// Признак, показывать ли действие в графическом интерфейсе
		/// </summary>
		public override bool Visible => false;

        public override string ActionComment => Texts.UpdateProjectEditorSettingsViewsAction;

        #endregion

        #region Поля

        /// <summary>
        /// Formatted with {0} as the group id and {1} as the old settings text. Each doubled brace
        /// becomes one literal brace, so for group 12 the attribute comes out as
        /// ParameterGroupId="{{$12}}".
        /// </summary>
        private const string _settingsDataTemplate = 
            @"
            <ProjectEditorSettingsData>
              <InnerSettings>
                <Inner Interface=""SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.TimeChartProjectStructureViewModel"" Application=""DOCs.Client"" ParameterGroupId=""{{{{${0}}}}}"">
                    {1}
                </Inner>
              </InnerSettings>
            </ProjectEditorSettingsData>";

        /// <summary>
        /// Set at the start of Run and read by the update helpers, so they must not be called
        /// before Run.
        /// </summary>
        private DatabaseGateway _database;

        #endregion

        #region Методы

        /// <summary>
        /// Запускает обновление
        /// </summary>
        /// <param name="session">Сессия</param>
        protected override void Run(DatabaseSession session)
        {
            _database = session.Database;

            ParameterGroupsGateway parameterGroups = new ParameterGroupsGateway(_database, DefaultSession);
            // The null-conditional chain maps a missing group to -1.
            int idProjectManagementParameterGroup = parameterGroups.GetParameterGroup(SystemParameterGroups.ProjectManagement, true)?.Key.Id ?? -1;
            if (idProjectManagementParameterGroup == -1)
            {
                // Without the group nothing is changed, not even the interface names.
                return;
            }

            // May insert a new name row, so the id is always a positive key or an exception has
            // been thrown.
            int idProjectEditorViewModel = FindOrAddInterface(SettingParameterNameType.Interface, "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.ProjectEditorViewModel");

            int idTimeChartProjectStructureViewModel = FindOrAddInterface(SettingParameterNameType.Interface, "SelroLia.DOCs.Client.ViewModels.References.ProjectManagement.ProjectEditor.TimeChartProjectStructureViewModel");

            UpdatedProjectEditorSettingsViews(idProjectManagementParameterGroup, idProjectEditorViewModel);
            // Runs after the group binding above, so the moved time chart rows keep the group id
            // from the template. Those moved rows are not touched by the GroupID filter there.
            UpdateProjectTimeChartSettingsViews(idProjectManagementParameterGroup, idProjectEditorViewModel, idTimeChartProjectStructureViewModel);

            // Runs last, so the rows just moved to the project editor interface are included in
            // the rename.
            RenameSettingsDataType(idProjectEditorViewModel);
        }

        void UpdatedProjectEditorSettingsViews(int projectManagementParameterGroupId, int projectEditorInterfaceId)
        {
            // Устанавливает привязку настроек к проектному менеджементу для настроек проектного редактора.
            UpdateQueryBuilder update = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Settings, _database);
            // Rows are selected by interface and by GroupID 0 only; rows already bound to any
            // other group are left as they are.
            update.SetFieldValue(SettingsFields.GroupID, update.Escape(projectManagementParameterGroupId));

            update.Where.AddTerm(SettingsFields.InterfaceID, "=", update.Escape(projectEditorInterfaceId));
            update.Where.AddTerm(SettingsFields.GroupID, "=", update.Escape(0));
            update.ExecuteNonQuery();
        }

        void UpdateProjectTimeChartSettingsViews(int projectManagementParameterGroupId, int projectEditorInterfaceId, int projectTimeChartInterfaceId)
        {
            // Получаем тексты настроек.
            Dictionary<Guid, string> settingsDatas = new Dictionary<Guid, string>();

            SelectQueryBuilder select = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, _database)
                .AddFields(SettingsFields.Guid, SettingsFields.Data);
            select.WithTerm(SettingsFields.InterfaceID, "=", select.Escape(projectTimeChartInterfaceId));

            // All rows are read into memory and the reader is disposed before any update is
            // issued, so no update runs while the reader is open.
            using (DbDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Guid is column 0 and Data is column 1, matching the order in AddFields.
                    settingsDatas.Add(reader.GetGuid(0), reader.GetString(1));
                }
            }

            // Формируем новый текст настроек для записи с правильным типом интерфейса и привязкой к группе параметров.
            Dictionary<Guid, string> updatedSettingsDatas = new Dictionary<Guid, string>();

            foreach (KeyValuePair<Guid, string> pair in settingsDatas)
            {
                // The old text is placed unchanged inside the Inner element of the template.
                updatedSettingsDatas.Add(pair.Key, string.Format(_settingsDataTemplate, projectManagementParameterGroupId, pair.Value));
            }

            // Обновляет тип интерефейса для настроек с офомлением без перемещения.
            foreach (KeyValuePair<Guid, string> pair in updatedSettingsDatas)
            {
                UpdateQueryBuilder update = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Settings, _database);
                // Changing InterfaceID makes the row fall outside the select above, so a second
                // run does not wrap the same row twice.
                update.SetFieldValue(SettingsFields.InterfaceID, update.Escape(projectEditorInterfaceId));
                update.SetFieldValue(SettingsFields.Data, update.Escape(pair.Value));

                update.Where.AddTerm(SettingsFields.Guid, "=", update.Escape(pair.Key));
                update.ExecuteNonQuery();
            }
        }

        void RenameSettingsDataType(int projectEditorInterfaceId)
        {
            // Получаем тексты настроек.
            Dictionary<Guid, string> settingsDatas = new Dictionary<Guid, string>();

            SelectQueryBuilder select = SelectQueryBuilder.Create<SystemTables>(SystemTables.Settings, _database)
                .AddFields(SettingsFields.Guid, SettingsFields.Data);
            select.WithTerm(SettingsFields.InterfaceID, "=", select.Escape(projectEditorInterfaceId));

            using (DbDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                {
                    settingsDatas.Add(reader.GetGuid(0), reader.GetString(1));
                }
            }

            // Формируем новый текст настроек с переименованным типом данных настроек.
            Dictionary<Guid, string> updatedSettingsDatas = new Dictionary<Guid, string>();

            foreach (KeyValuePair<Guid, string> pair in settingsDatas)
            {
                // A null text stays null. Replace is ordinal and case-sensitive and changes every
                // occurrence. Because the new name contains "Project", not "Object", a second run
                // finds nothing more to replace.
                var newValue = pair.Value?.Replace("ObjectStructureSettingsData", "TimeChartProjectStructureSettingsData");

                updatedSettingsDatas.Add(pair.Key, newValue);
            }

            // Обновляет текст настроек.
            foreach (KeyValuePair<Guid, string> pair in updatedSettingsDatas)
            {
                UpdateQueryBuilder update = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Settings, _database);
                // Every project editor row is written back, including rows whose text did not
                // change.
                update.SetFieldValue(SettingsFields.Data, update.Escape(pair.Value));

                update.Where.AddTerm(SettingsFields.Guid, "=", update.Escape(pair.Key));

                update.ExecuteNonQuery();
            }
        }

        /// <summary>
		/// Находит или добавляет интерфейс
		/// </summary>
		/// <remarks>
		/// Если интерфейс с заданным именем не обнаружен, он будет добавлен
		/// </remarks>
		/// <param name="type">Тип добавляемых записей</param>
		/// <param name="name">Имя интерфейса</param>
        /// <returns>Идентификатор интерфейса</returns>
        int FindOrAddInterface(SettingParameterNameType type, string name)
        {
            // Matches on both the name, escaped to at most 255 characters, and the entry type.
            SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.SettingParameterNames, Database);
            select.AddField(SettingParameterNameFields.PK);
            select.WithTerm(SettingParameterNameFields.Name, "=", select.Escape(name, 255)).
                WithTerm(SettingParameterNameFields.Type, "=", (int)type);

            // A separate named session, committed only when a row is inserted.
            using (DatabaseSession session = new DatabaseSession(Database, "FindOrAddInterface"))
            {
                int id = select.ExecuteInt();
                // A result of zero or less is treated as not found.
                if (id <= 0)
                {
                    // не нашли интерфейса - создадим
                    InsertQueryBuilder insert = InsertQueryBuilder.Create(SystemTables.SettingParameterNames, Database);
                    // Makes ExecuteInt return the key of the inserted row.
                    insert.ReturnIdentity = true;
                    insert.SetFieldValue(SettingParameterNameFields.Name, insert.Escape(name, 255));
                    insert.SetFieldValue(SettingParameterNameFields.Type, (int)type);

                    id = insert.ExecuteInt();
                    // The session is left uncommitted when the insert yields no key.
                    if (id <= 0)
                        throw new System.InvalidOperationException(string.Format(Texts.InsertRecordError, name, type, SystemTables.SettingParameterNames.ToString()));
                    session.Commit();
                }

                return id;
            }
        }
        #endregion /Методы

    }
}
