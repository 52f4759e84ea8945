using System;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Действие для очистки информации о выполнении действий внутри конфигурационных настроек справочников
    /// </summary>
    public class ClearReferenceSettingsAction : SetupAction
    {
        private Guid _guid;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="guid">Guid папки</param>
        public ClearReferenceSettingsAction(Guid guid)
        {
            _guid = guid;
        }

        /// <summary>
        /// Запуск выполнения <see cref="SetupAction"/>.
        /// </summary>
        /// <param name="session">Сеанс работы с базой данных</param>
        protected override void Run(DatabaseSession session)
        {
            var parameterGroupGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

            // Loads the folder with all nested children so their settings are cleared too; an
            // unknown guid yields an empty collection and nothing is done.
            ParameterGroupCollection groups = parameterGroupGateway.GetParameterGroupTree(new GuidKey(0, _guid),
                LoadChildParameterGroupsMode.All, true, true);

            if (groups.Count == 0)
            {
                return;
            }

            new SettingsGateway(parameterGroupGateway)
                .ClearReferenceSettings(groups.Select(gr => gr.Key.Id), true);
        }

        /// <summary>
        /// Возвращает строку, представляющую текущий объект
        /// </summary>
        /// <returns>Строка, представляющая текущий объект</returns>
        public override string ToString()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Следует ли отображать действие
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => string.Format(Texts.ClearReferenceSettingsAction, _guid.ToString());
    }
}
