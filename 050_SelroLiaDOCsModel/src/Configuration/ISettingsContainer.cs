using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using System.Collections.ObjectModel;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Представляет контейнер, в котором располагаются представления.
    /// </summary>
    public interface ISettingsContainer
    {
        /// <summary>
        /// Наименование приложения для разделения настроек в аспекте разных типов приложений.
        /// </summary>
        string Application { get; }

        /// <summary>
        /// Получает контекст, в котором хранится это представление.
        /// </summary>
        string Context { get; }

        /// <summary>
        /// Получает данные, которые содержит это представление.
        /// </summary>
        object Data { get; set; }

        /// <summary>
        /// Asynchronous form of the Data getter. The result is a ValueTask, so await it only once
        /// and do not read it again after awaiting. Keep the value in a variable if it is needed
        /// later.
        /// </summary>
        ValueTask<object> GetDataAsync(CancellationToken token = default);
        /// <summary>
        /// Asynchronous form of the Data setter. The default token never cancels. Default argument
        /// values are compiled into each caller, so changing a default here takes effect only after
        /// the callers are rebuilt.
        /// </summary>
        ValueTask SetDataAsync(object data, CancellationToken token = default);

        /// <summary>
        /// Получает существует ли данное представление уже в базе.
        /// </summary>
        bool Exists { get; }

        /// <summary>
        /// Получает интерфейс в аспекте которого хранится данное представление.
        /// </summary>
        string Interface { get; }

        /// <summary>
        /// Заблокирован ли контейнер для модификаций.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Получает данная объект был создан как новый, и не загружался из базы.
        /// </summary>
        bool IsNew { get; }

        /// <summary>
        /// Получает общесистемный ли контейнер.
        /// Общесистемные настройки действуют на всех пользователей сервера.
        /// </summary>
        bool IsCommon { get; }

        /// <summary>
        /// Получает данный объект был загружен из базы. Это означает, что загруженные данные становятся недоступны при изменении источника.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Получает идентификатор объекта, на котором сохраняются настройки.
        /// Если -1, то настройки не привязаны к объкту.
        /// </summary>
        int ObjectId { get; }

        /// <summary>
        ///  Получает идентификатор группы параметров, в котором хранятся настройки.
        /// </summary>
        int ParameterGroupId { get; }

        /// <summary>
        /// Получает guid рабочей области, в которой хранится это представление.
        /// </summary>
        Guid FolderGuid { get; }

        /// <summary>
        /// Получает метод работы с шарингом настроек.
        /// </summary>
        SettingsSharingType SharingType { get; }

        /// <summary>
        /// Получает поддерживает ли контейнер представления.
        /// </summary>
        bool SupportsViews { get; }

        /// <summary>
        /// Блокирует контейнер для модификаций.
        /// </summary>
        void Lock();

        /// <summary>
        /// Отменяет блокировку контейнера для модификаций.
        /// </summary>
        void Unlock();

        /// <summary>
        /// Очищает данные контейнера.
        /// </summary>
        void Clear();

        /// <summary>
        /// Сбрасывает контейнер.
        /// </summary>
        void Reset();

        /// <summary>
        /// Сохраняет данные контейнера в базу данных.
        /// </summary>
        void Save();
        /// <summary>
        /// Asynchronous form of Save. The same await-once rule applies as for the other ValueTask
        /// members. A caller that needs the write to be finished before going on must await the
        /// task, because the write is not done when the method returns.
        /// </summary>
        ValueTask SaveAsync(CancellationToken token = default);

        /// <summary>
        ///  Загружает данные контейнера из базы данных.
        /// </summary>
        /// <returns></returns>
        bool Load();
        /// <summary>
        /// Asynchronous form of Load. The result carries the same flag that Load returns. Since the
        /// value is a ValueTask&lt;bool&gt;, check the result once after awaiting instead of
        /// awaiting again to read it.
        /// </summary>
        ValueTask<bool> LoadAsync(CancellationToken token = default);

        /// <summary>
        ///  Удаляет данные контейнера из базы данных.
        /// </summary>
        /// <returns></returns>
        bool Remove();

        /// <summary>
        /// Перепроверяет наличие данных в базе, обновляет статус загрузки, перезагружает данные.
        /// </summary>
        /// <returns>Существуют ли данные представления.</returns>
        bool Reload(bool reloadViews = true);
        /// <summary>
        /// Asynchronous form of Reload. reloadViews defaults to true here as well, so leaving it
        /// out also reloads the view list; pass false to refresh only the data. The result tells
        /// whether the view data exists, as documented on Reload.
        /// </summary>
        ValueTask<bool> ReloadAsync(bool reloadViews = true, CancellationToken token = default);

        /// <summary>
        /// Перезагружает список представлений.
        /// </summary>
        void ReloadViews();

        /// <summary>
        /// Применяет представление к данной конфигурации во время загрузки данных элемента настройки.
        /// </summary>
        void ApplyViewOnLoading(ISettingsView view);

        /// <summary>
        /// Применяет представление к данной конфигурации.
        /// </summary>
        void ApplyView(ISettingsView view);

        /// <summary>
        /// Создает представление.
        /// </summary>
        /// <param name="name">Наименование</param>
        /// <param name="type">Тип представления</param>
        /// <param name="inSettingsContext">Находится ли в аспекте настроек</param>
        /// <param name="copySettings">Копировать ли настройки из текущего представления</param>
        /// <returns></returns>
        ISettingsView CreateView(string name, SettingsViewType type, bool inSettingsContext, bool copySettings);

        /// <summary>
        /// Создает представление.
        /// </summary>
        /// <param name="name">Наименование</param>
        /// <param name="type">Тип представления</param>
        /// <param name="inSettingsContext">Находится ли в аспекте настроек</param>
        /// <param name="copySettings">Копировать ли настройки из текущего представления</param>
        /// <param name="configurationUseType">Использование представления для конфигураций:</param>
        /// <param name="configurations">Список конфигураций.</param>
        /// <param name="accessType">Конфигурации</param>
        /// <param name="users">Пользователи</param>
        /// <param name="showOpenAsCommand">Вывести команды открытия элемента настройки для каждого представления</param>
        /// <param name="comment">Комментарий</param>
        /// <returns></returns>
        ISettingsView CreateView(string name, SettingsViewType type, bool inSettingsContext,
                                 bool copySettings, ConfigurationUseType configurationUseType, List<Guid> configurations,
                                 SettingsViewAccessType accessType, List<Guid> users,
                                 bool showOpenAsCommand = false, string comment = null);

        /// <summary>
        /// Текущее представление.
        /// </summary>
        ISettingsView CurrentView { get; }

        /// <summary>
        /// Представление по умолчанию.
        /// </summary>
        ISettingsView DefaultView { get; }

        /// <summary>
        /// Получает список представлений.
        /// </summary>
        ReadOnlyCollection<ISettingsView> Views { get; }

        /// <summary>
        /// Удаляет указанное представление.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        bool DeleteView(ISettingsView view);

        /// <summary>
        /// Обновляет представление.
        /// </summary>
        /// <param name="view">Обновляемое представление</param>
        /// <param name="name">Наименование</param>
        /// <param name="type">Тип представления</param>
        /// <param name="inSettingsContext">Находится ли в аспекте настроек</param>
        /// <param name="copySettings">Копировать ли настройки из текущего представления</param>
        void UpdateView(ISettingsView view, string name, SettingsViewType type, bool inSettingsContext, bool copySettings);

        /// <summary>
        /// Обновляет представление.
        /// </summary>
        /// <param name="view">Обновляемое представление</param>
        /// <param name="name">Наименование</param>
        /// <param name="type">Тип представления</param>
        /// <param name="inSettingsContext">Находится ли в аспекте настроек</param>
        /// <param name="copySettings">Копировать ли настройки из текущего представления</param>
        /// <param name="configurationUseType">Использование представления для конфигураций:</param>
        /// <param name="configurations">Список конфигураций.</param>
        /// <param name="accessType">Конфигурации</param>
        /// <param name="users">Пользователи</param>
        /// <param name="showOpenAsCommand">Вывести команды открытия элемента настройки для каждого представления</param>
        /// <param name="comment">Комментарий</param>
        void UpdateView(ISettingsView view, string name, SettingsViewType type, bool inSettingsContext, bool copySettings,
                        ConfigurationUseType configurationUseType, List<Guid> configurations,
                        SettingsViewAccessType accessType, List<Guid> users,
                        bool showOpenAsCommand = false, string comment = null);
    }
}
