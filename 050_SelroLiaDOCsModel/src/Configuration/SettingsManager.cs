using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ServerSettings = SelroLia.DOCs.Data.Settings;
namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Предоставляет доступ к настройкам интерфейсов и представлениям.
    /// </summary>
    public class SettingsManager
    {
        private readonly ServerConnection _connection;

        #region Initialization

        /// <summary>
        /// Создает экземпляр класса с заданным подключением к серверу.
        /// </summary>
        /// <param name="connection">Подключение к серверу.</param>
        public SettingsManager(ServerConnection connection)
        {
            _connection = connection ?? throw new System.ArgumentNullException(nameof(connection));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Получает данные настроек интерфейса.
        /// </summary>
        /// <param name="settingsSharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="viewGuid">Уникальный идентификатор представления.</param>
        /// <returns>Данные настроек интерфейса из хранилища.</returns>
        public ValueTask<string> GetSettingsDataAsync(SettingsSharingType settingsSharingType, int groupId, string interfaceName,
            string appInstance, System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "",
            System.Guid viewGuid = default(System.Guid), CancellationToken cancellationToken = default)
        {
            // A non-empty view id reads that view directly. All other arguments, including the
            // sharing type, are then ignored.
            if (viewGuid != System.Guid.Empty)
            {
                return _connection.Server.GetViewDataAsync(viewGuid, cancellationToken);
            }
            else
            {
                // No view and an empty container id pair means the server resolves the settings by
                // group, interface, application, folder, object and context.
                ServerSettings requestSettings = ToServerSettings(settingsSharingType, default, (System.Guid.Empty, System.Guid.Empty), groupId, interfaceName, appInstance, folderGuid, objectId, context);

                ValueTask<ServerSettings> task = _connection.Server.GetSettingsAsync(requestSettings, true, cancellationToken);

                return ProcessTask(task);

                // The local function only unwraps Data. The request is built synchronously, so any
                // exception thrown while building it reaches the caller before a task exists.
                static async ValueTask<string> ProcessTask(ValueTask<ServerSettings> task) => (await task.ConfigureAwait(false)).Data;
            }
        }

        /// <summary>
        /// Получает данные настроек интерфейса.
        /// </summary>
        /// <param name="settingsSharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="viewGuid">Уникальный идентификатор представления.</param>
        /// <returns>Данные настроек интерфейса из хранилища.</returns>
        public string GetSettingsData(SettingsSharingType settingsSharingType, int groupId, string interfaceName,
            string appInstance, System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "",
            System.Guid viewGuid = default(System.Guid))
        {
            // Same rule as the asynchronous version: a non-empty view id bypasses the search by
            // group and interface.
            if (viewGuid != System.Guid.Empty)
            {
                return _connection.Server.GetViewData(viewGuid);
            }
            else
            {
                ServerSettings requestSettings = ToServerSettings(settingsSharingType, default, (System.Guid.Empty, System.Guid.Empty), groupId, interfaceName, appInstance, folderGuid, objectId, context);

                ServerSettings settings = _connection.Server.GetSettings(requestSettings, true);

                return settings.Data;
            }
        }

        /// <summary>
        /// Получает список представлений настроек интерфейса.
        /// </summary>
        /// <param name="settingsSharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <returns>Список представлений настроек интерфейса из хранилища.</returns>
        public IReadOnlyCollection<RawSettingsView> GetViews(SettingsSharingType settingsSharingType,
            int groupId, string interfaceName, string appInstance, System.Guid folderGuid = default(System.Guid),
            int objectId = 0, string context = "")
        {
            List<ServerSettings> serverSettings = _connection.Server.GetViews(groupId, interfaceName, appInstance, context,
                objectId, folderGuid, _connection.ClientView.UserId);

            // The configuration is read once, so every view in the result is compared against the
            // same configuration, even if it changes during the call.
            System.Guid currentConfiguration = _connection.CurrentConfiguration.Guid;
            List<RawSettingsView> rawSettingsViews = new List<RawSettingsView>();
            rawSettingsViews.AddRange(serverSettings.Select(v => new RawSettingsView(v, currentConfiguration)));
            return rawSettingsViews.AsReadOnly();
        }

        /// <summary>
        /// Получает список представлений настроек интерфейса.
        /// </summary>
        /// <param name="settingsSharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Список представлений настроек интерфейса из хранилища.</returns>
        public async ValueTask<IReadOnlyCollection<RawSettingsView>> GetViewsAsync(SettingsSharingType settingsSharingType,
            int groupId, string interfaceName, string appInstance, System.Guid folderGuid = default(System.Guid),
            int objectId = 0, string context = "", CancellationToken token = default)
        {
            // The views are filtered on the server for the current user's id, whatever sharing
            // type is passed.
            List<ServerSettings> serverSettings = await _connection.Server.GetViewsAsync(groupId, interfaceName,
                appInstance, context, objectId, folderGuid, _connection.ClientView.UserId, token).ConfigureAwait(false);

            System.Guid currentConfiguration = _connection.CurrentConfiguration.Guid;
            List<RawSettingsView> rawSettingsViews = new List<RawSettingsView>();
            rawSettingsViews.AddRange(serverSettings.Select(v => new RawSettingsView(v, currentConfiguration)));
            return rawSettingsViews.AsReadOnly();
        }

        /// <summary>
        /// Получает все представления указанной группы настроек.
        /// </summary>
        /// <param name="referenceGroup">Группа параметров.</param>
        /// <returns>Все представления указанной группы настроек.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <paramref name="referenceGroup"/> имеет значение <see langword="null"/>.
        /// </exception>
        public IReadOnlyCollection<RawSettingsView> GetAllViews(Structure.ParameterGroup referenceGroup)
        {
            if (referenceGroup == null)
            {
                throw new System.ArgumentNullException(nameof(referenceGroup));
            }

            // Returns the views of the whole group, with no filter by interface, user or context.
            List<ServerSettings> serverSettings = _connection.Server.GetAllViews(referenceGroup.Id);

            System.Guid currentConfiguration = _connection.CurrentConfiguration.Guid;
            List<RawSettingsView> rawSettingsViews = new List<RawSettingsView>();
            rawSettingsViews.AddRange(serverSettings.Select(v => new RawSettingsView(v, currentConfiguration)));
            return rawSettingsViews.AsReadOnly();
        }

        /// <summary>
        /// Получает все представления указанной группы настроек.
        /// </summary>
        /// <param name="referenceGroup">Группа параметров.</param>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Все представления указанной группы настроек.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <paramref name="referenceGroup"/> имеет значение <see langword="null"/>.
        /// </exception>
        public async ValueTask<IReadOnlyCollection<RawSettingsView>> GetAllViewsAsync(Structure.ParameterGroup referenceGroup,
            CancellationToken token = default)
        {
            if (referenceGroup == null)
            {
                throw new System.ArgumentNullException(nameof(referenceGroup));
            }

            List<ServerSettings> serverSettings = await _connection.Server.GetAllViewsAsync(referenceGroup.Id, token)
                .ConfigureAwait(false);

            System.Guid currentConfiguration = _connection.CurrentConfiguration.Guid;
            List<RawSettingsView> rawSettingsViews = new List<RawSettingsView>();
            rawSettingsViews.AddRange(serverSettings.Select(v => new RawSettingsView(v, currentConfiguration)));
            return rawSettingsViews.AsReadOnly();
        }

        /// <summary>
        /// Создает представление и сохраняет его в хранилище (асинхронно).
        /// </summary>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="data">Данные настроек интерфейса.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <returns>Представление.</returns>
        public async ValueTask<RawSettingsView> CreateViewAsync(string viewName, SettingsViewType type, ConfigurationUseType configurationUseType,
            List<System.Guid> configurations, bool inSettingsContext, SettingsSharingType sharingType, string data,
            int groupId, string interfaceName, string appInstance, System.Guid folderGuid = default(System.Guid),
            int objectId = 0, string context = "", CancellationToken cancellationToken = default)
        {
            // The view is built with an empty id, so the server treats it as new. The id it
            // returns is written back so that the returned RawSettingsView refers to the stored
            // record.
            ServerSettings settings = ToServerSettings(sharingType, (default, viewName, default), default, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, inSettingsContext, data);

            // Name, type and configurations are set after ToServerSettings, because SetViewType
            // depends on the UserId and DefaultConfigurations that it produced.
            settings.Name = viewName;
            SetViewType(type, settings, inSettingsContext, sharingType);
            settings.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
            settings.Configurations = configurations;

            ValueTask<System.Guid> task = _connection.Server.SaveSettingsAsync(settings, true, cancellationToken);

            System.Guid savedViewId = await task.ConfigureAwait(false);
            settings.Id = savedViewId;

            return new RawSettingsView(settings, _connection.CurrentConfiguration.Guid);
        }

        /// <summary>
        /// Создает представление и сохраняет его в хранилище.
        /// </summary>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="data">Данные настроек интерфейса.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <returns>Представление.</returns>
        public RawSettingsView CreateView(string viewName, SettingsViewType type, ConfigurationUseType configurationUseType,
            List<System.Guid> configurations, bool inSettingsContext, SettingsSharingType sharingType, string data,
            int groupId, string interfaceName, string appInstance, System.Guid folderGuid = default(System.Guid),
            int objectId = 0, string context = "")
        {
            ServerSettings settings = ToServerSettings(sharingType, (default, viewName, default), default, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, inSettingsContext, data);

            // The synchronous path shares its finishing steps with the internal overload, so both
            // produce the same stored view.
            return CreateView(settings, sharingType, viewName, type, configurationUseType, configurations, inSettingsContext);
        }

        /// <summary>
        /// Создает представление и сохраняет его в хранилище.
        /// </summary>
        /// <param name="settings">Настройки</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <returns>Представление.</returns>
        internal RawSettingsView CreateView(ServerSettings settings, SettingsSharingType sharingType, string viewName,
            SettingsViewType type, ConfigurationUseType configurationUseType, List<System.Guid> configurations,
            bool inSettingsContext)
        {
            // The settings object is changed in place. Callers passing their own instance will see
            // Name, UserId, DefaultConfigurations and Id changed.
            settings.Name = viewName;
            SetViewType(type, settings, inSettingsContext, sharingType);
            settings.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
            settings.Configurations = configurations;

            // The save passes true for copying, as the asynchronous creation does.
            settings.Id = _connection.Server.SaveSettings(settings, true);

            return new RawSettingsView(settings, _connection.CurrentConfiguration.Guid);
        }

        /// <summary>
        /// Обновляет представление, запрашивая как настройки, так и представление у сервера (асинхронно).
        /// </summary>
        /// <param name="viewId">Идентификатор представления.</param>
        /// <param name="data">Данные настроек.</param>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <returns>Уникальный идентификатор измененного представления.</returns>
        public ValueTask<System.Guid> UpdateViewAsync(System.Guid viewId, string data, string viewName, SettingsViewType type,
            ConfigurationUseType configurationUseType, List<System.Guid> configurations, bool inSettingsContext,
            SettingsSharingType sharingType, int groupId, string interfaceName, string appInstance,
            System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "",
            CancellationToken cancellationToken = default)
        {
            // The existing view id is kept, so the save overwrites that record instead of creating
            // a new one.
            ServerSettings settings = ToServerSettings(sharingType, (viewId, viewName, default), default, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, inSettingsContext, data);

            // The settings are built synchronously. Only the type rules and the save run in the
            // asynchronous local function, and the static modifier makes every captured value an
            // explicit argument.
            return ProcessTask(this, settings, inSettingsContext, sharingType, viewName, type, configurationUseType, configurations, cancellationToken);

            static async ValueTask<System.Guid> ProcessTask(SettingsManager @this, ServerSettings settings, bool inSettingsContext,
                SettingsSharingType sharingType, string viewName, SettingsViewType type, ConfigurationUseType configurationUseType,
                List<System.Guid> configurations, CancellationToken cancellationToken)
            {
                settings.Name = viewName;
                @this.SetViewType(type, settings, inSettingsContext, sharingType);
                settings.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
                settings.Configurations = configurations;

                ValueTask<System.Guid> task = @this._connection.Server.SaveSettingsAsync(settings, true, cancellationToken);

                return await task.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Обновляет представление (асинхронно).
        /// </summary>
        /// <param name="viewId">Идентификатор представления.</param>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <returns>Уникальный идентификатор измененного представления.</returns>
        public ValueTask<System.Guid> UpdateViewAsync(System.Guid viewId, string viewName, SettingsViewType type,
            ConfigurationUseType configurationUseType, List<System.Guid> configurations, bool inSettingsContext,
            SettingsSharingType sharingType, int groupId, string interfaceName, string appInstance,
            System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "",
            CancellationToken cancellationToken = default)
        {
            // Without data the request carries an empty Data string, and the save below passes
            // false for copying. Only the name, type and configurations of the view are meant to
            // change.
            ServerSettings settings = ToServerSettings(sharingType, (viewId, viewName, default), default, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, inSettingsContext);

            return ProcessTask(this, settings, inSettingsContext, sharingType, viewName, type, configurationUseType, configurations, cancellationToken);

            static async ValueTask<System.Guid> ProcessTask(SettingsManager @this, ServerSettings settings, bool inSettingsContext,
                SettingsSharingType sharingType, string viewName, SettingsViewType type, ConfigurationUseType configurationUseType,
                List<System.Guid> configurations, CancellationToken cancellationToken)
            {
                settings.Name = viewName;
                @this.SetViewType(type, settings, inSettingsContext, sharingType);
                settings.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
                settings.Configurations = configurations;

                // This overload passes false, unlike the overload that takes data, which passes
                // true.
                ValueTask<System.Guid> task = @this._connection.Server.SaveSettingsAsync(settings, false, cancellationToken);

                return await task.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Обновляет представление, запрашивая как настройки, так и представление у сервера.
        /// </summary>
        /// <param name="viewId">Идентификатор представления.</param>
        /// <param name="data">Данные настроек.</param>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <returns>Уникальный идентификатор измененного представления.</returns>
        public System.Guid UpdateView(System.Guid viewId, string data, string viewName, SettingsViewType type,
            ConfigurationUseType configurationUseType, List<System.Guid> configurations, bool inSettingsContext,
            SettingsSharingType sharingType, int groupId, string interfaceName, string appInstance,
            System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "")
        {
            ServerSettings settings = ToServerSettings(sharingType, (viewId, viewName, default), default, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, inSettingsContext, data);

            // true is passed because data was supplied with this request.
            return UpdateView(settings, sharingType, viewName, type, configurationUseType, configurations, inSettingsContext, true);
        }

        /// <summary>
        /// Обновляет представление.
        /// </summary>
        /// <param name="viewId">Идентификатор представления.</param>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <returns>Уникальный идентификатор измененного представления.</returns>
        public System.Guid UpdateView(System.Guid viewId, string viewName, SettingsViewType type, ConfigurationUseType configurationUseType,
            List<System.Guid> configurations, bool inSettingsContext, SettingsSharingType sharingType, int groupId, string interfaceName,
            string appInstance, System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "")
        {
            ServerSettings settings = ToServerSettings(sharingType, (viewId, viewName, default), default, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, inSettingsContext);

            // false is passed because no data was supplied, matching the asynchronous overload
            // without data.
            return UpdateView(settings, sharingType, viewName, type, configurationUseType, configurations, inSettingsContext, false);
        }

        /// <summary>
        /// Обновляет представление.
        /// </summary>
        /// <param name="settings">Настройки</param>
        /// <param name="sharingType">Тип совместного использования настроек.</param>
        /// <param name="viewName">Имя представления.</param>
        /// <param name="type">Тип представления.</param>
        /// <param name="configurationUseType">Режим использования указанных в списке конфигураций.</param>
        /// <param name="configurations">Список конфигураций, для которых используется представление.</param>
        /// <param name="inSettingsContext">Горизонтальное представления в окне настроек.</param>
        /// <param name="copySettings">Копировать настройки в представление.</param>
        /// <returns>Уникальный идентификатор измененного представления.</returns>
        internal System.Guid UpdateView(ServerSettings settings, SettingsSharingType sharingType, string viewName, SettingsViewType type,
            ConfigurationUseType configurationUseType, List<System.Guid> configurations, bool inSettingsContext, bool copySettings)
        {
            // Returns whatever id the server reports. The value of settings.Id is not replaced
            // here, unlike in CreateView.
            settings.Name = viewName;
            SetViewType(type, settings, inSettingsContext, sharingType);
            settings.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
            settings.Configurations = configurations;

            System.Guid savedViewId = _connection.Server.SaveSettings(settings, copySettings);

            return savedViewId;
        }

        /// <summary>
        /// Удаляет представление.
        /// </summary>
        /// <param name="id">Уникальный идентификатор.</param>
        /// <returns><see langword="true"/> — если удаление выполнено успешно, иначе <see langword="false"/>.</returns>
        public bool DeleteView(System.Guid id)
        {
            // The server result is returned as is. false is the only failure signal this method
            // gives.
            return _connection.Server.DeleteSettings(id);
        }

        /// <summary>
        /// Удаляет представление (асинхронно)
        /// </summary>
        /// <param name="id">Уникальный идентификатор представления.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        public async ValueTask<bool> DeleteViewAsync(System.Guid id, CancellationToken cancellationToken = default)
        {
            return await _connection.Server.DeleteSettingsAsync(id, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Сохраняет данные настроек (асинхронно).
        /// </summary>
        /// <param name="data">Данные настроек.</param>
        /// <param name="settingsSharingType">Тип совместного использования настроек.</param>
        /// <param name="groupId">Идентификатор группы настроек.</param>
        /// <param name="interfaceName">Имя интерфейса настроек.</param>
        /// <param name="appInstance">Экземпляр приложения.</param>
        /// <param name="folderGuid">Уникальный идентификатор папки, в которой находится справочник.</param>
        /// <param name="objectId">Идентификатор объекта настроек.</param>
        /// <param name="context">Контекст использования объекта настроек.</param>
        /// <param name="viewGuid">Уникальный идентификатор представления.</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <returns>Уникальный идентификатор сохраненных настроек.</returns>
        public async ValueTask<System.Guid> SaveSettingsDataAsync(string data, SettingsSharingType settingsSharingType, int groupId,
            string interfaceName, string appInstance, System.Guid folderGuid = default(System.Guid), int objectId = 0, string context = "",
            System.Guid? viewGuid = default, CancellationToken cancellationToken = default)
        {
            (System.Guid viewId, string viewName, System.Collections.Generic.IReadOnlyCollection<System.Guid> defaultConfigurations)? viewInfo = default;
            (System.Guid containerId, System.Guid viewId)? containerInfo = default;

            // A null view id saves plain settings into the container identified by empty ids. A
            // value saves the data into that view with an empty name.
            if (!viewGuid.HasValue)
            {
                containerInfo = (System.Guid.Empty, System.Guid.Empty);
            }
            else
            {
                viewInfo = (viewGuid.Value, string.Empty, default);
            }

            // withContext is true, so the object and context are stored even when the data goes
            // into a view.
            ServerSettings settings = ToServerSettings(settingsSharingType, viewInfo, containerInfo, groupId, interfaceName,
                appInstance, folderGuid, objectId, context, true, data);

            // The save always passes true for copying here.
            ValueTask<System.Guid> task = _connection.Server.SaveSettingsAsync(settings, true, cancellationToken);

            return await task.ConfigureAwait(false);
        }

        #endregion

        #region Service methods
        /// <summary>
        /// Builds the request object that every read and save sends to the server. viewSettings
        /// takes precedence over containerSettings: when both are given, the container ids are
        /// ignored. When neither is given, Id and ViewId keep their default values. A null data or
        /// name is stored as an empty string.
        /// </summary>
        internal ServerSettings ToServerSettings(SettingsSharingType sharingType, (System.Guid viewId, string viewName, System.Collections.Generic.IReadOnlyCollection<System.Guid> defaultConfigurations)? viewSettings,
            (System.Guid containerId, System.Guid viewId)? containerSettings, int groupId, string interfaceName, string appInstance,
            System.Guid folderGuid = default, int objectId = 0, string context = "", bool withContext = true, string data = null)
        {
            ServerSettings settings = new ServerSettings()
            {
                IsView = false,
                GroupId = groupId,
                Interface = interfaceName,
                FolderGuid = folderGuid,
                Data = data ?? string.Empty ,
            };

            // The settings are user-bound for every sharing type except AllUsersOnly. SetViewType
            // may later overwrite UserId, so the value set here is not final for views.
            if (sharingType != SettingsSharingType.AllUsersOnly)
            {
                settings.UserId = _connection.ClientView.UserId; // Конкретному пользователю и всем пользователям
            }

            if (viewSettings.HasValue)
            {
                var (viewId, viewName, defaultConfigurations) = viewSettings.Value;

                settings.Id = viewId;
                // A null name is normalized, so the server never receives a null view name.
                settings.Name = viewName ?? string.Empty;
                settings.IsView = true;

                // Defaults are copied into a new list, so later Remove and Add calls in the view
                // handlers never change the caller's collection.
                if (defaultConfigurations != null)
                {
                    // ToList makes a separate list, so the handlers can add and remove ids without
                    // touching the caller's collection.
                    settings.DefaultConfigurations = defaultConfigurations.ToList();
                }
            }
            else if (containerSettings.HasValue)
            {
                var (containerId, viewId) = containerSettings.Value;

                settings.Id = containerId;
                settings.ViewId = viewId;
            }

            settings.Application = appInstance ?? string.Empty;
            // ObjectId and Context are always sent for non-view settings. For a view they are sent
            // only when withContext is true. This lets an update through UpdateView leave a view
            // bound to no object or context.
            if (!viewSettings.HasValue || withContext)
            {
                settings.ObjectId = objectId;
                settings.Context = context ?? string.Empty;
            }

            return settings;
        }

        /// <summary>
        /// Applies ownership and default-configuration rules to settings that are about to be
        /// saved. It must run after ToServerSettings, because it overwrites the UserId chosen
        /// there. A type other than the three handled ones leaves the settings unchanged.
        /// </summary>
        internal void SetViewType(SettingsViewType type, ServerSettings settings, bool inSettingsContext, SettingsSharingType sharingType)
        {
            switch (type)
            {
                case SettingsViewType.Private:
                    HandlePrivateView(settings, sharingType);
                    break;

                case SettingsViewType.Shared:
                    HandleSharedView(settings, sharingType);
                    break;

                case SettingsViewType.Default:
                    HandleDefaultView(settings, sharingType, inSettingsContext);
                    break;
            }
        }

        /// <summary>
        /// A private view always belongs to the current user, except when the sharing type is
        /// AllUsersOnly: then there is no user to own it, so the view is passed on to the shared
        /// handling. This hand-off cannot loop back, because HandleSharedView only redirects for
        /// ExplicitUserOnly.
        /// </summary>
        private void HandlePrivateView(ServerSettings settings, SettingsSharingType sharingType)
        {
            if (sharingType == SettingsSharingType.AllUsersOnly)
            {
                // Совместное представление не может быть личным, пользователя нет
                HandleSharedView(settings, sharingType);
                return;
            }

            // Представление принадлежит, конкретному пользователю
            settings.UserId = _connection.ClientView.UserId;

            // Если указывали ранее, что представление совместное и сохраняли его у себя в личных настройка, то
            // нужно удалить указание, что оно совместное, т.е. убрать конфигурацию
            settings.DefaultConfigurations?.Remove(_connection.CurrentConfiguration.Guid);
        }

        /// <summary>
        /// A shared view never has an owner, except when the sharing type is ExplicitUserOnly: then
        /// it is handled as private. HandlePrivateView only redirects for AllUsersOnly, so the two
        /// handlers never call each other in a cycle.
        /// </summary>
        private void HandleSharedView(ServerSettings settings, SettingsSharingType sharingType)
        {
            if (sharingType == SettingsSharingType.ExplicitUserOnly)
            {
                // Если представление загружается у конкретного пользователя, то совместным оно не может быть в
                // любом случае, обрабатываем его как личное
                HandlePrivateView(settings, sharingType);
                return;
            }

            // Удаляем конфигурации из настроек (если они там были), если они явно там были
            settings.DefaultConfigurations?.Remove(_connection.CurrentConfiguration.Guid);
            // An empty Guid in the list marks no configuration, so it is dropped together with the
            // current one. List.Remove takes out only the first match, so a value stored twice
            // would leave one copy behind.
            settings.DefaultConfigurations?.Remove(System.Guid.Empty);

            // Это общие настройки для всех - поэтому обнуляем UserId
            settings.UserId = default;
        }

        /// <summary>
        /// A default view is tied to the current configuration through DefaultConfigurations and
        /// has no owner. There are two exceptions: with ExplicitUserOnly it is handled as private,
        /// and inside the settings window it is handled as shared.
        /// </summary>
        private void HandleDefaultView(ServerSettings settings, SettingsSharingType sharingType, bool inSettingsContext)
        {
            if (sharingType == SettingsSharingType.ExplicitUserOnly)
            {
                // Если представление загружается у конкретного пользователя, то совместным оно не может быть в любом случае,
                // обрабатываем его как личное
                HandlePrivateView(settings, sharingType);
                return;
            }

            if (inSettingsContext)
            {
                // Если представление горизонтальное, обрабатываем его как общее
                HandleSharedView(settings, sharingType);
                return;
            }

            // After this check the current configuration appears in the list exactly once. For
            // example, a null list becomes [current]; [A] becomes [A, current]; [A, current] is
            // left unchanged.
            if (settings.DefaultConfigurations == null)
            {
                // Если список конфигураций, для которых представление используется по умолчанию равен null,
                // значит, оно общее и сейчас это специально задали. Указываем конфигурацию в списке конфигураций, для
                // которых представление общеее.
                settings.DefaultConfigurations = new List<System.Guid>
                {
                    _connection.CurrentConfiguration.Guid
                };
            }
            else if (!settings.DefaultConfigurations.Contains(_connection.CurrentConfiguration.Guid))
            {
                // Если список конфигураций, для которых представление используется по умолчанию не содержит
                // конфигурацию, для которой просят в указать текущую, добавляем эту конфигурацию
                settings.DefaultConfigurations.Add(_connection.CurrentConfiguration.Guid);
            }

            // Это общие настройки для всех, но данную настройку могут использовать и другие
            // конфигурации. Поэтому обнуляем UserId
            settings.UserId = default;
        }
        #endregion
    }
}
