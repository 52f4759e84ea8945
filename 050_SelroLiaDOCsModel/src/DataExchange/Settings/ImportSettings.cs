using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
    /// <summary>
    /// Представляет настройки для импорта объектов класса.
    /// </summary>
    public sealed class ImportClassSettings
    {
        /// <summary>
        /// Internal so that instances come only from ImportReferenceSettings.AddClass, which
        /// already filters out Guid.Empty. The check here still guards any other internal caller.
        /// </summary>
        internal ImportClassSettings(Guid guid)
        {
            // An empty GUID cannot name a class, so it is rejected before the instance exists, not
            // left for the server to find.
            if (guid == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(guid));

            Guid = guid;
        }

        /// <summary>
        /// Уникальный идентификатор класса.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Only the class GUID is sent; this type has no other state to carry.
        /// </summary>
        internal Data.ImportClassSettings ToServerSettings() =>
            new Data.ImportClassSettings(Guid);
    }

    /// <summary>
    /// Представляет настройки для импорта окон диалога.
    /// </summary>
    public sealed class ImportDialogGroupSettings
    {
        /// <summary>
        /// A set, so adding the same page twice is a no-op, and AddDialogPage reports that through
        /// its return value.
        /// </summary>
        private readonly HashSet<Guid> _dialogPages = new HashSet<Guid>();

        /// <summary>
        /// Reached from ImportReferenceSettings.AddDialogGroup, which passes the GUID through
        /// unchecked. For that caller, an empty GUID surfaces here as ArgumentOutOfRangeException.
        /// </summary>
        internal ImportDialogGroupSettings(Guid guid)
        {
            if (guid == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(guid));

            Guid = guid;
        }

        /// <summary>
        /// Уникальный идентификатор группы экранов.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// The server object gets the live set through the read-only view, not a snapshot. Pages
        /// added after conversion may therefore still be visible to it.
        /// </summary>
        internal Data.ImportDialogGroupSettings ToServerSettings() =>
            new Data.ImportDialogGroupSettings(Guid)
            {
                DialogPages = DialogPages,
            };


        /// <summary>
        /// Возвращает коллекцию GUID экранов диалога.
        /// </summary>
        public IReadOnlyCollection<Guid> DialogPages => _dialogPages;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы один экран диалога.
        /// </summary>
        public bool HasDialogPages => _dialogPages.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанный экран диалога.
        /// </summary>
        /// <param name="guid">GUID экрана диалога.</param>
        /// <returns>True - если экран диалога был добавлен.</returns>
        public bool AddDialogPage(Guid guid)
        {
            // HashSet.Add returns false for a duplicate, so callers can tell a new page from one
            // already present.
            return _dialogPages.Add(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные экраны диалога.
        /// </summary>
        /// <param name="guids">Массив GUID'ов экранов диалога.</param>
        public void AddDialogPages(params Guid[] guids)
        {
            // A null array reference from a caller throws here. Only the IEnumerable overload
            // tolerates null.
            foreach (Guid guid in guids)
                AddDialogPage(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список экранов диалога.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов экранов диалога.</param>
        public void AddDialogPages(IEnumerable<Guid> guids)
        {
            // A null sequence is treated as nothing to add, not as an error.
            if (guids == null)
                return;

            // Each element goes through AddDialogPage, so duplicates inside the sequence collapse
            // into one entry.
            foreach (Guid guid in guids)
                AddDialogPage(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка экран диалога с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор экрана диалога.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsDialogPage(Guid guid)
        {
            // Membership test only; it does not tell whether the group itself is part of the
            // reference settings.
            return _dialogPages.Contains(guid);
        }

        /// <summary>
        /// Удаляет из настроек экран диалога с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор.</param>
        /// <returns>True - если указанный экран диалога был успешно удалён.</returns>
        public bool RemoveDialogPage(Guid guid)
        {
            // Returns false when the page was never added, so removing twice is harmless.
            return _dialogPages.Remove(guid);
        }
    }

    /// <summary>
    /// Представляет настройки для импорта объектов связи.
    /// </summary>
    public sealed class ImportLinkSettings
    {
        /// <summary>
        /// Holds only properties accepted by AddProperty, which filters against
        /// ExportProperties.Parameter.
        /// </summary>
        private readonly HashSet<ParameterProperties> _properties = new HashSet<ParameterProperties>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все свойства параметра.
        /// </summary>
        public bool IncludeAllProperties { get; set; } = true;

        /// <summary>
        /// Created only through ImportReferenceSettings.AddLink, which caches one instance per
        /// GUID.
        /// </summary>
        internal ImportLinkSettings(Guid guid)
        {
            // An empty GUID is rejected here. AddLink itself does not pre-check it, so the
            // exception reaches AddLink's caller.
            if (guid == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(guid));

            Guid = guid;
        }

        /// <summary>
        /// Уникальный идентификатор параметра.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Only the link GUID goes to the server object; IncludeAllProperties and the property set
        /// are not part of what this method builds.
        /// </summary>
        internal Data.ImportLinkSettings ToServerSettings() =>
            new Data.ImportLinkSettings(Guid);

        /// <summary>
        /// Возвращает коллекцию свойств объектов связи, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<ParameterProperties> Properties => _properties;


        /// <summary>
        /// Добавляет в настройки указанное свойство ссылочного объекта.
        /// </summary>
        /// <param name="property">Свойство.</param>
        /// <returns>True - если свойство было добавлено.</returns>
        public bool AddProperty(ParameterProperties property)
        {
            // The whitelist check runs first, so a property outside ExportProperties.Parameter is
            // never stored and the call returns false. A duplicate also returns false, through
            // HashSet.Add.
            return ExportProperties.Parameter.Contains(property) && _properties.Add(property);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные указанные свойства ссылочного объекта.
        /// </summary>
        /// <param name="properties">Массив свойств ссылочных объектов.</param>
        public void AddProperties(params ParameterProperties[] properties)
        {
            // Properties outside the allowed set are dropped silently; the individual results are
            // not reported.
            foreach (ParameterProperties property in properties)
                AddProperty(property);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список свойств ссылочного объекта.
        /// </summary>
        /// <param name="properties">Коллекция свойств ссылочных объектов.</param>
        public void AddProperties(IEnumerable<ParameterProperties> properties)
        {
            // Null means nothing to add, matching the other collection overloads in this file.
            if (properties == null)
                return;

            // Filtering and de-duplication are applied per element by AddProperty.
            foreach (ParameterProperties property in properties)
                AddProperty(property);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка указанное свойство ссылочного объекта.
        /// </summary>
        /// <param name="property">Свойство.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsProperty(ParameterProperties property)
        {
            // True only for properties that both passed the whitelist and were added.
            return _properties.Contains(property);
        }

        /// <summary>
        /// Удаляет из настроек указанное свойство ссылочного объекта.
        /// </summary>
        /// <param name="property">Свойство.</param>
        /// <returns>True - если указанное свойство успешно удалено.</returns>
        public bool RemoveProperty(ParameterProperties property)
        {
            // False when the property was absent, including one earlier rejected by the whitelist.
            return _properties.Remove(property);
        }
    }

    /// <summary>
    /// Представляет настройки для импорта группы параметров.
    /// </summary>
    public sealed class ImportParameterGroupSettings
    {
        /// <summary>
        /// Created only by AddParameterGroup, which returns null for an empty GUID before reaching
        /// this constructor.
        /// </summary>
        internal ImportParameterGroupSettings(Guid guid)
        {
            // Unlike the sibling settings types, this one throws ArgumentException with the
            // parameter name passed as the message.
            if (guid == Guid.Empty)
                throw new ArgumentException(nameof(guid));

            Guid = guid;
        }

        /// <summary>
        /// Уникальный идентификатор группы параметров.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Only the group GUID is sent to the server.
        /// </summary>
        internal Data.ImportParameterGroupSettings ToServerSettings() =>
            new Data.ImportParameterGroupSettings(Guid);
    }

    /// <summary>
    /// Представляет настройки для импорта параметра.
    /// </summary>
    public sealed class ImportParameterSettings
    {
        /// <summary>
        /// Created only through AddParameter, which screens out Guid.Empty beforehand.
        /// </summary>
        internal ImportParameterSettings(Guid guid)
        {
            // Rejects an empty GUID for any internal caller that skips AddParameter's check.
            if (guid == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(guid));

            Guid = guid;
        }

        /// <summary>
        /// Уникальный идентификатор параметра.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Only the parameter GUID is carried over.
        /// </summary>
        internal Data.ImportParameterSettings ToServerSettings() =>
            new Data.ImportParameterSettings(Guid);
    }

    /// <summary>
    /// Представляет настройки для импорта данных ссылочных объектов.
    /// </summary>
    public sealed class ImportReferenceSettings
    {
        #region Поля

        /// <summary>
        /// Access sections are sent to the server only when IncludeAllAccesses is false. While the
        /// flag stays true, this set is kept but not transmitted.
        /// </summary>
        private readonly HashSet<Guid> _accesses = new HashSet<Guid>();
        /// <summary>
        /// Null until AddScheme succeeds. While null, every stage and transition add returns false,
        /// and the lifecycle part is left out of the server settings.
        /// </summary>
        private ImportSchemeSettings _scheme;

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все разделы доступа.
        /// </summary>
        public bool IncludeAllAccesses { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию GUID'ов разделов доступа, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<Guid> Accesses => _accesses;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки параметра хотя бы один раздел доступа.
        /// </summary>
        public bool HasAccesses => _accesses.Count > 0;

        /// <summary>
        /// Добавляет в настройки параметра указанный раздел доступа.
        /// </summary>
        /// <param name="accessGuid">GUID раздела доступа.</param>
        /// <returns>True - если раздел доступа был добавлен.</returns>
        public bool AddAccess(Guid accessGuid)
        {
            // Empty GUIDs are not filtered for access sections, unlike classes and parameters.
            return _accesses.Add(accessGuid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные разделы доступа.
        /// </summary>
        /// <param name="accessGuids">Массив GUID'ов разделов доступа.</param>
        public void AddAccesses(params Guid[] accessGuids)
        {
            // Throws on a null array reference, since the params form has no null check.
            foreach (Guid accessGuid in accessGuids)
                AddAccess(accessGuid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список разделов доступа.
        /// </summary>
        /// <param name="accessGuids">Коллекция GUID'ов разделов доступа.</param>
        public void AddAccesses(IEnumerable<Guid> accessGuids)
        {
            // A null sequence is ignored.
            if (accessGuids == null)
                return;

            // Duplicates collapse through the underlying set.
            foreach (Guid accessGuid in accessGuids)
                AddAccess(accessGuid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка раздел доступа с указанным идентификатором.
        /// </summary>
        /// <param name="accessGuid">Идентификатор раздела доступа.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsAccess(Guid accessGuid)
        {
            // Reflects the stored set regardless of IncludeAllAccesses.
            return _accesses.Contains(accessGuid);
        }

        /// <summary>
        /// Удаляет из настроек раздел доступа с указанным идентификатором.
        /// </summary>
        /// <param name="accessGuid">Идентификатор раздела доступа.</param>
        /// <returns>True - если указанный раздел доступа был успешно удалён.</returns>
        public bool RemoveAccess(Guid accessGuid)
        {
            // Returns false for an unknown GUID.
            return _accesses.Remove(accessGuid);
        }

        #endregion

        #region Классы

        /// <summary>
        /// Keyed by class GUID, so each class has exactly one settings instance and repeated
        /// AddClass calls return that same object.
        /// </summary>
        private readonly Dictionary<Guid, ImportClassSettings> _classes = new Dictionary<Guid, ImportClassSettings>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все классы объектов.
        /// </summary>
        public bool IncludeAllClasses { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию используемых классов объектов, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<ImportClassSettings> Classes => _classes.Values;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы один класс объекта.
        /// </summary>
        public bool HasClasses => _classes.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанный класс объекта.
        /// </summary>
        /// <param name="guid">GUID класса объекта.</param>
        /// <returns></returns>
        public ImportClassSettings AddClass(Guid guid)
        {
            // Returns null rather than throwing for an empty GUID. Callers that chain on the
            // result have to expect null.
            if (guid == Guid.Empty)
                return null;

            // Returning the existing instance keeps AddClass idempotent and preserves any state
            // already set on it.
            if (_classes.TryGetValue(guid, out var classSettings))
                return classSettings;

            // The constructor's own empty-GUID check cannot fire here, because the check above has
            // already returned.
            classSettings = new ImportClassSettings(guid);
            _classes.Add(guid, classSettings);
            return classSettings;
        }

        /// <summary>
        /// Добавляет в настройки указанные классы объектов.
        /// </summary>
        /// <param name="guids">Массив GUID'ов классов объектов.</param>
        public void AddClasses(params Guid[] guids)
        {
            // Empty GUIDs in the array are skipped, since AddClass returns null for them.
            foreach (Guid guid in guids)
                AddClass(guid);
        }

        /// <summary>
        /// Добавляет в настройки указанный список классов объектов.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов классов объектов.</param>
        public void AddClasses(IEnumerable<Guid> guids)
        {
            // A null sequence adds nothing.
            if (guids == null)
                return;

            // The null results for empty GUIDs are discarded.
            foreach (Guid guid in guids)
                AddClass(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке класс объекта с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор класса объекта.</param>
        /// <param name="settings">Аргумент, получающий настройки класса объекта с указанным идентификатором.</param>
        /// <returns>True - если содержит.</returns>
        public bool TryGetClass(Guid guid, out ImportClassSettings settings)
        {
            // Short-circuits for the empty GUID, which can never be a key because AddClass refuses
            // it.
            if (guid == Guid.Empty)
            {
                settings = null;
                return false;
            }

            // A missing key leaves settings null, as Dictionary.TryGetValue defines.
            return _classes.TryGetValue(guid, out settings);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке класс объекта с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор класса объекта.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsClass(Guid guid)
        {
            // No empty-GUID shortcut is needed: such a key is never stored, so the lookup is
            // simply false.
            return _classes.ContainsKey(guid);
        }

        /// <summary>
        /// Удаляет из настроек класс объекта с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор.</param>
        /// <returns>True - если настройки класса объекта с указанным идентификатором был успешно удалён.</returns>
        public bool RemoveClass(Guid guid)
        {
            // A settings object the caller still holds stays usable but is no longer converted.
            return _classes.Remove(guid);
        }

        #endregion

        #region Группы окон диалогов

        /// <summary>
        /// Unlike the other sections, dialog groups have no IncludeAll flag. They are sent to the
        /// server whenever at least one group is present.
        /// </summary>
        private readonly Dictionary<Guid, ImportDialogGroupSettings> _dialogGroups = new Dictionary<Guid, ImportDialogGroupSettings>();

        /// <summary>
        /// Возвращает коллекцию групп окон диалогов.
        /// </summary>
        public IReadOnlyCollection<ImportDialogGroupSettings> DialogGroups => _dialogGroups.Values;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы одну группу окон диалогов.
        /// </summary>
        public bool HasDialogGroups => _dialogGroups.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанную группу окон диалога.
        /// </summary>
        /// <param name="guid">GUID группы окон диалога.</param>
        /// <returns></returns>
        public ImportDialogGroupSettings AddDialogGroup(Guid guid)
        {
            // Returns the cached instance, so pages already added to that group are kept.
            if (_dialogGroups.TryGetValue(guid, out var dialogSettings))
                return dialogSettings;

            // The GUID is not pre-checked here; for Guid.Empty the constructor throws and nothing
            // is added to the dictionary.
            dialogSettings = new ImportDialogGroupSettings(guid);
            // Runs only after the constructor succeeds, so a failed creation leaves the dictionary
            // unchanged.
            _dialogGroups.Add(guid, dialogSettings);

            return dialogSettings;
        }

        /// <summary>
        /// Добавляет в настройки указанные окна диалога.
        /// </summary>
        /// <param name="guids">Массив GUID'ов окон диалога.</param>
        public void AddDialogGroups(params Guid[] guids)
        {
            // An empty GUID in the array throws partway through. Groups added before it stay in
            // place.
            foreach (Guid guid in guids)
                AddDialogGroup(guid);
        }

        /// <summary>
        /// Добавляет в настройки указанный список окон диалога.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов окон диалога.</param>
        public void AddDialogGroups(IEnumerable<Guid> guids)
        {
            // A null sequence is ignored.
            if (guids == null)
                return;

            // The same partial-add behaviour on an empty GUID applies here.
            foreach (Guid guid in guids)
                AddDialogGroup(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка окно диалога с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор окна диалога.</param>
        /// <param name="settings">Аргумент, получающий настройки окна диалога с указанным идентификатором.</param>
        /// <returns>True - если содержит.</returns>
        public bool TryGetDialogGroup(Guid guid, out ImportDialogGroupSettings settings)
        {
            // Unlike TryGetClass, there is no empty-GUID shortcut; an empty key is simply never
            // present.
            return _dialogGroups.TryGetValue(guid, out settings);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке окно диалога с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор окна диалога.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsDialogGroup(Guid guid)
        {
            // Any stored group counts, even one with no pages.
            return _dialogGroups.ContainsKey(guid);
        }

        /// <summary>
        /// Удаляет из настроек окно диалога с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор.</param>
        /// <returns>True - если окно диалога с указанным идентификатором был успешно удалён.</returns>
        public bool RemoveDialogGroup(Guid guid)
        {
            // Removing the last group means ToServerSettings sends no dialog groups at all.
            return _dialogGroups.Remove(guid);
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        /// Sent to the server only when IncludeAllEventHandlers is false.
        /// </summary>
        private readonly HashSet<Guid> _eventHandlers = new HashSet<Guid>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все обработчики событий.
        /// </summary>
        public bool IncludeAllEventHandlers { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию GUID'ов обработчиков событий, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<Guid> HandlerEvents => _eventHandlers;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы один обработчик события.
        /// </summary>
        public bool HasEventHandlers => _eventHandlers.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанный обработчик события.
        /// </summary>
        /// <param name="guid">GUID обработчика события.</param>
        /// <returns>True - если обработчик события был добавлен.</returns>
        public bool AddEventHandler(Guid guid)
        {
            // Empty GUIDs are accepted as-is into this set.
            return _eventHandlers.Add(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные обработчики событий.
        /// </summary>
        /// <param name="guids">Массив GUID'ов обработчиков событий.</param>
        public void AddEventHandlers(params Guid[] guids)
        {
            // Throws on a null array reference.
            foreach (Guid guid in guids)
                AddEventHandler(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список обработчиков событий.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов обработчиков событий.</param>
        public void AddEventHandlers(IEnumerable<Guid> guids)
        {
            if (guids == null)
                return;

            // Duplicates collapse in the set.
            foreach (Guid guid in guids)
                AddEventHandler(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка обработчик события с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор обработчика события.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsEventHandler(Guid guid)
        {
            // Reflects only the explicit list, not the IncludeAll flag.
            return _eventHandlers.Contains(guid);
        }

        /// <summary>
        /// Удаляет из настроек обработчик события с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор обработчика события.</param>
        /// <returns>True - если указанный обработчик события был успешно удалён.</returns>
        public bool RemoveEventHandler(Guid guid)
        {
            // Returns false if the handler was not present.
            return _eventHandlers.Remove(guid);
        }

        #endregion

        #region События

        /// <summary>
        /// Sent to the server only when IncludeAllEvents is false.
        /// </summary>
        private readonly HashSet<Guid> _events = new HashSet<Guid>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все события.
        /// </summary>
        public bool IncludeAllEvents { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию GUID'ов событий, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<Guid> Events => _events;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы одно событие.
        /// </summary>
        public bool HasEvents => _events.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанное событие.
        /// </summary>
        /// <param name="guid">GUID события.</param>
        /// <returns>True - если событие было добавлено.</returns>
        public bool AddEvent(Guid guid)
        {
            // HashSet.Add gives false for a repeat.
            return _events.Add(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные события.
        /// </summary>
        /// <param name="guids">Массив GUID'ов событий.</param>
        public void AddEvents(params Guid[] guids)
        {
            // Throws on a null array reference.
            foreach (Guid guid in guids)
                AddEvent(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список событий.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов событий.</param>
        public void AddEvents(IEnumerable<Guid> guids)
        {
            if (guids == null)
                return;

            // Duplicates collapse in the set.
            foreach (Guid guid in guids)
                AddEvent(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка событие с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор события.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsEvent(Guid guid)
        {
            // Explicit membership only; with IncludeAllEvents true, every event is still imported.
            return _events.Contains(guid);
        }

        /// <summary>
        /// Удаляет из настроек событие с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор события.</param>
        /// <returns>True - если указанного событие был успешно удалено.</returns>
        public bool RemoveEvent(Guid guid)
        {
            // Returns false when absent.
            return _events.Remove(guid);
        }

        #endregion

        #region Связанные параметры

        /// <summary>
        /// One settings object per link GUID, so property selections made on it are kept between
        /// calls.
        /// </summary>
        private readonly Dictionary<Guid, ImportLinkSettings> _links = new Dictionary<Guid, ImportLinkSettings>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все связанные параметры.
        /// </summary>
        public bool IncludeAllLinks { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию связанных параметров, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<ImportLinkSettings> Links => _links.Values;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы один связанный параметр.
        /// </summary>
        public bool HasLinks => _links.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанный связанный параметр.
        /// </summary>
        /// <param name="guid">GUID объекта связи.</param>
        /// <returns>Настройки связанного параметра.</returns>
        public ImportLinkSettings AddLink(Guid guid)
        {
            // Returns the existing instance so that its property choices are not reset.
            if (_links.TryGetValue(guid, out var settings))
                return settings;

            // An empty GUID throws from the constructor, because no pre-check is done here.
            settings = new ImportLinkSettings(guid);
            // Reached only after successful construction.
            _links.Add(guid, settings);

            return settings;
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные связанные параметры.
        /// </summary>
        /// <param name="guids">Массив GUID'ов объектов связи.</param>
        public void AddLinks(params Guid[] guids)
        {
            // An empty GUID throws partway through. Links added earlier remain.
            foreach (Guid guid in guids)
                AddLink(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список связанных параметров.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов объектов связи.</param>
        public void AddLinks(IEnumerable<Guid> guids)
        {
            // A null sequence is ignored.
            if (guids == null)
                return;

            foreach (Guid guid in guids)
                AddLink(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке связанный параметр с указанным идентификатором.
        /// </summary>
        /// <param name="guid">GUID объекта связи.</param>
        /// <param name="settings">Аргумент, получающий настройки изменяемого объекта-связи.</param>
        /// <returns>True - если содержит.</returns>
        public bool TryGetLink(Guid guid, out ImportLinkSettings settings)
        {
            // No empty-GUID shortcut; such a key never exists.
            return _links.TryGetValue(guid, out settings);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке связанный параметр с указанным идентификатором.
        /// </summary>
        /// <param name="guid">GUID объекта связи.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsLink(Guid guid)
        {
            // Dictionary lookup by link GUID.
            return _links.ContainsKey(guid);
        }

        /// <summary>
        /// Удаляет из настроек объект-связь с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор объекта связи.</param>
        /// <returns>True - если объект-связь с указанным идентификатором был успешно удалён.</returns>
        public bool RemoveLink(Guid guid)
        {
            // Detaches the link's settings from future conversion.
            return _links.Remove(guid);
        }

        #endregion

        #region Связанные списки объектов

        /// <summary>
        /// Nested settings for the list reached through a link, keyed by that link's GUID. Each
        /// child converts itself recursively in ToServerSettings.
        /// </summary>
        private readonly Dictionary<Guid, ImportReferenceSettings> _objectLists = new Dictionary<Guid, ImportReferenceSettings>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все ссылочные типы.
        /// </summary>
        public bool IncludeAllObjectLists { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию настроек списка ссылочных объектов, которые включены в настройки.
        /// </summary>
        /// <remarks>Ключом является GUID связи, которая ссылается на данный тип ссылочных объектов.</remarks>
        public IReadOnlyCollection<Guid> ObjectLists => _objectLists.Keys;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы один связанный тип ссылочных объектов.
        /// </summary>
        public bool HasObjectLists => _objectLists.Count > 0;

        /// <summary>
        /// Добавляет в настройки связанный тип ссылочных объектов.
        /// </summary>
        /// <param name="guid">GUID связи, которая ссылается на данный тип ссылочных объектов.</param>
        /// <returns></returns>
        public ImportReferenceSettings AddObjectList(Guid guid)
        {
            // Get-or-create in one step. A repeated call returns the same child, so its nested
            // choices survive.
            if (!_objectLists.TryGetValue(guid, out ImportReferenceSettings childSettings))
                _objectLists.Add(guid, childSettings = new ImportReferenceSettings(guid));

            // The caller configures the nested list through this returned object.
            return childSettings;
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке связанный тип ссылочных объектов с указанным идентификатором.
        /// </summary>
        /// <param name="guid">GUID связи, которая ссылается на данный тип ссылочных объектов.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsObjectList(Guid guid)
        {
            // Key lookup by link GUID.
            return _objectLists.ContainsKey(guid);
        }

        /// <summary>
        /// Удаляет из настроек связанный тип ссылочных объектов с указанным идентификатором.
        /// </summary>
        /// <param name="guid">GUID связи, которая ссылается на данный тип ссылочных объектов.</param>
        /// <returns>True - если связанный тип ссылочных объектов с указанным идентификатором был успешно удалён.</returns>
        public bool RemoveObjectList(Guid guid)
        {
            // Drops the whole nested configuration for that link.
            return _objectLists.Remove(guid);
        }

        #endregion

        #region Группы параметров

        /// <summary>
        /// Sent as an explicit list only when IncludeAllParameterGroups is false.
        /// </summary>
        private readonly Dictionary<Guid, ImportParameterGroupSettings> _parameterGroups = new Dictionary<Guid, ImportParameterGroupSettings>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все группы параметров.
        /// </summary>
        public bool IncludeAllParameterGroups { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию групп параметров, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<ImportParameterGroupSettings> ParameterGroups => _parameterGroups.Values;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы одну группу параметров.
        /// </summary>
        public bool HasParameterGroups => _parameterGroups.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанную группу параметров.
        /// </summary>
        /// <param name="guid">GUID группы параметров.</param>
        /// <returns></returns>
        public ImportParameterGroupSettings AddParameterGroup(Guid guid)
        {
            // Returns null instead of throwing for an empty GUID, the same as AddClass.
            if (guid == Guid.Empty)
                return null;

            // Idempotent: an existing group settings instance is returned.
            if (_parameterGroups.TryGetValue(guid, out var parameterSettings))
                return parameterSettings;

            // The constructor's check cannot fire here, because Guid.Empty was handled above.
            parameterSettings = new ImportParameterGroupSettings(guid);
            _parameterGroups.Add(guid, parameterSettings);
            return parameterSettings;
        }

        /// <summary>
        /// Добавляет в настройки указанные группы параметров.
        /// </summary>
        /// <param name="guids">Массив GUID'ов групп параметров.</param>
        public void AddParameterGroups(params Guid[] guids)
        {
            // Empty GUIDs are skipped through the null result.
            foreach (Guid guid in guids)
                AddParameterGroup(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список групп параметров.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов групп параметров.</param>
        public void AddParameterGroups(IEnumerable<Guid> guids)
        {
            // A null sequence is ignored.
            if (guids == null)
                return;

            foreach (Guid guid in guids)
                AddParameterGroup(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке группу параметров с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор группы параметров.</param>
        /// <param name="settings">Аргумент, получающий настройки группы параметров с указанным идентификатором.</param>
        /// <returns>True - если содержит.</returns>
        public bool TryGetParameterGroup(Guid guid, out ImportParameterGroupSettings settings)
        {
            // Mirrors AddParameterGroup's refusal of the empty GUID.
            if (guid == Guid.Empty)
            {
                settings = null;
                return false;
            }

            return _parameterGroups.TryGetValue(guid, out settings);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке группу параметров с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор группы параметров.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsParameterGroup(Guid guid)
        {
            // Lookup only.
            return _parameterGroups.ContainsKey(guid);
        }

        /// <summary>
        /// Удаляет из настроек группу параметров с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор.</param>
        /// <returns>True - если настройки группы параметров с указанным идентификатором был успешно удалён.</returns>
        public bool RemoveParameterGroup(Guid guid)
        {
            // Returns false for an unknown GUID.
            return _parameterGroups.Remove(guid);
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Sent as an explicit list only when IncludeAllParameters is false.
        /// </summary>
        private readonly Dictionary<Guid, ImportParameterSettings> _parameters = new Dictionary<Guid, ImportParameterSettings>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все параметры.
        /// </summary>
        public bool IncludeAllParameters { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию параметров, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<ImportParameterSettings> Parameters => _parameters.Values;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки хотя бы один параметр.
        /// </summary>
        public bool HasParameters => _parameters.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанный параметр.
        /// </summary>
        /// <param name="guid">GUID параметра.</param>
        /// <returns></returns>
        public ImportParameterSettings AddParameter(Guid guid)
        {
            // Null for the empty GUID; the bulk adders rely on this to skip such values.
            if (guid == Guid.Empty)
                return null;

            // The existing instance is reused.
            if (_parameters.TryGetValue(guid, out var parameterSettings))
                return parameterSettings;

            // The empty GUID was already excluded above.
            parameterSettings = new ImportParameterSettings(guid);
            _parameters.Add(guid, parameterSettings);
            return parameterSettings;
        }

        /// <summary>
        /// Добавляет в настройки указанные параметры.
        /// </summary>
        /// <param name="guids">Массив GUID'ов параметров.</param>
        public void AddParameters(params Guid[] guids)
        {
            foreach (Guid guid in guids)
                AddParameter(guid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список параметров.
        /// </summary>
        /// <param name="guids">Коллекция GUID'ов параметров.</param>
        public void AddParameters(IEnumerable<Guid> guids)
        {
            if (guids == null)
                return;

            // Empty GUIDs are skipped, and duplicates resolve to the same entry.
            foreach (Guid guid in guids)
                AddParameter(guid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке параметр с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор параметра.</param>
        /// <param name="settings">Аргумент, получающий настройки параметра с указанным идентификатором.</param>
        /// <returns>True - если содержит.</returns>
        public bool TryGetParameter(Guid guid, out ImportParameterSettings settings)
        {
            // The empty GUID can never be stored, so the lookup is answered without touching the
            // dictionary.
            if (guid == Guid.Empty)
            {
                settings = null;
                return false;
            }

            return _parameters.TryGetValue(guid, out settings);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке параметр с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Уникальный идентификатор параметра.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsParameter(Guid guid)
        {
            // Dictionary lookup by parameter GUID.
            return _parameters.ContainsKey(guid);
        }

        /// <summary>
        /// Удаляет из настроек параметр с указанным идентификатором.
        /// </summary>
        /// <param name="guid">Идентификатор параметра.</param>
        /// <returns>True - если указанный параметр был успешно удалён.</returns>
        public bool RemoveParameter(Guid guid)
        {
            // Returns false for an unknown GUID.
            return _parameters.Remove(guid);
        }

        #endregion

        #region Этапы и переходы жизненного цикла

        /// <summary>
        /// Возвращает коллекцию этапов жизненного цикла.
        /// В случае когда создаётся новый жизненный цикл, в коллекции содержаться идентификаторы новых этапов.
        /// В случае когда жизненный цикл обновляется, в коллекции содержаться идентификаторы импортируемых этапов.
        /// Если в коллекции имеется номер этапа со значением '0', то будет обработан начальный (пустой) этап.
        /// </summary>
        public HashSet<int> Stages => _scheme.Stages;

        /// <summary>
        /// Возвращает коллекцию переходов жизненного цикла.
        /// </summary>
        public HashSet<(int From, int To)> Transitions => _scheme.Transitions;

        /// <summary>
        /// Возвращает значение, показывающее, есть ли в настройке хотя бы один импортируемый этап.
        /// </summary>
        public bool HasStages => _scheme?.Stages?.Count > 0;

        /// <summary>
        /// Возвращает значение, показывающее, есть ли в настройке хотя бы один импортируемый переход.
        /// </summary>
        public bool HasTransitions => _scheme?.Transitions?.Count > 0;

        /// <summary>
        /// Добавляет в настройки импорта жизненного цикла, и возвращает, настройки для его этапов и переходов.
        /// </summary>
        /// <param name="guid">GUID жизненного цикла.</param>
        /// <returns></returns>
        public ImportSchemeSettings AddScheme(Guid guid)
        {
            // An empty lifecycle GUID yields null, and no scheme is created.
            if (guid == Guid.Empty)
                return null;

            // Only one lifecycle per settings object. A later call, even with a different GUID,
            // returns the first scheme unchanged.
            if (_scheme != null)
                return _scheme;

            _scheme = new ImportSchemeSettings(guid);
            return _scheme;
        }

        /// <summary>
        /// Добавляет указанный этап импортируемого жизненного цикла в настройки.
        /// </summary>
        /// <param name="stageId">Идентификатор этапа.</param>
        /// <returns></returns>
        public bool AddStage(int stageId)
        {
            // Without a scheme there is nowhere to store the stage, so the call reports false
            // instead of creating one.
            if (_scheme == null)
                return false;

            // Stages starts null on a new scheme and is created on the first add. Stage 0 stands
            // for the initial, empty stage, per the Stages documentation.
            return (_scheme.Stages ??= new HashSet<int>()).Add(stageId);
        }

        /// <summary>
        /// Добавляет указанный список этапов импортируемого жизненного цикла в настройки.
        /// </summary>
        /// <param name="stageIds">Коллекция идентификаторов этапов.</param>
        public void AddStages(IEnumerable<int> stageIds)
        {
            // Each stage goes through AddStage, so all of them are ignored while there is no
            // scheme.
            foreach (int stageId in stageIds)
                AddStage(stageId);
        }

        /// <summary>
        /// Добавляет указанный переход импортируемого жизненного цикла в настройки.
        /// </summary>
        /// <param name="fromStageId">Идентификатор начального этапа.</param>
        /// <param name="toStageId">Идентификатор конечного этапа.</param>
        /// <returns></returns>
        public bool AddTransition(int fromStageId, int toStageId)
        {
            // Without a scheme the transition is dropped and false is returned.
            if (_scheme == null)
                return false;

            // The set is created lazily, like Stages. A pair is directional, so (1, 2) and (2, 1)
            // are separate entries.
            return (_scheme.Transitions ??= new HashSet<(int, int)>()).Add((fromStageId, toStageId));
        }

        /// <summary>
        /// Добавляет указанный список переходов импортируемого жизненного цикла в настройки.
        /// </summary>
        /// <param name="transitions">Коллекция пар идентификаторов начального и конечного этапов.</param>
        public void AddTransitions(IEnumerable<(int From, int To)> transitions)
        {
            if (transitions == null)
                return;

            // Each pair goes through AddTransition; duplicate pairs collapse.
            foreach ((int From, int To) transition in transitions)
                AddTransition(transition.From, transition.To);
        }

        /// <summary>
        /// Возвращает значение, показывающее, существует ли настройка импортируемого жизненного цикла.
        /// </summary>
        public bool IsSchemeExists => _scheme != null;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка этап с указанным идентификатором.
        /// </summary>
        /// <param name="stageId">Идентификатор этапа.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsStage(int stageId)
        {
            // False when there is no scheme.
            return _scheme?.Stages?.Contains(stageId) == true;
        }

        /// <summary>
        /// Удаляет из настроек этап с указанным идентификатором.
        /// </summary>
        /// <param name="stageId">Идентификатор этапа.</param>
        /// <returns>True - если указанный этап был успешно удалён.</returns>
        public bool RemoveStage(int stageId)
        {
            return _scheme?.Stages?.Remove(stageId) == true;
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка переход с указанными начальным и конечным идентификаторами этапов.
        /// </summary>
        /// <param name="fromStageId">Идентификатор начального этапа.</param>
        /// <param name="toStageId">Идентификатор конечного этапа.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsTransition(int fromStageId, int toStageId)
        {
            // False when there is no scheme. Order matters: (From, To) must match exactly.
            return _scheme?.Transitions?.Contains((fromStageId, toStageId)) == true;
        }

        /// <summary>
        /// Удаляет из настроек переход с указанными начальным и конечным идентификаторами этапов.
        /// </summary>
        /// <param name="fromStageId">Идентификатор начального этапа.</param>
        /// <param name="toStageId">Идентификатор конечного этапа.</param>
        /// <returns>True - если указанный переход был успешно удалён.</returns>
        public bool RemoveTransition(int fromStageId, int toStageId)
        {
            return _scheme?.Transitions?.Remove((fromStageId, toStageId)) == true;
        }

        #endregion

        #region Типы подписей

        /// <summary>
        /// Sent to the server only when IncludeAllSignatureTypes is false.
        /// </summary>
        private readonly HashSet<Guid> _signatureTypes = new HashSet<Guid>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все типы подписей.
        /// </summary>
        public bool IncludeAllSignatureTypes { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию GUID'ов типов подписей, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<Guid> SignatureTypes => _signatureTypes;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки параметра хотя бы один тип подписи.
        /// </summary>
        public bool HasSignatureTypes => _signatureTypes.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанный тип подписи.
        /// </summary>
        /// <param name="signatureTypeGuid">GUID типа подписи.</param>
        /// <returns>True - если тип подписи был добавлен.</returns>
        public bool AddSignatureType(Guid signatureTypeGuid)
        {
            // HashSet semantics: false for a duplicate.
            return _signatureTypes.Add(signatureTypeGuid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные типы подписей.
        /// </summary>
        /// <param name="signatureTypeGuids">Массив GUID'ов типов подписей.</param>
        public void AddSignatureTypes(params Guid[] signatureTypeGuids)
        {
            // Throws on a null array reference.
            foreach (Guid signatureTypeGuid in signatureTypeGuids)
                AddSignatureType(signatureTypeGuid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список типов подписей.
        /// </summary>
        /// <param name="signatureTypeGuids">Коллекция GUID'ов типов подписей.</param>
        public void AddSignatureTypes(IEnumerable<Guid> signatureTypeGuids)
        {
            if (signatureTypeGuids == null)
                return;

            // Duplicates collapse in the set.
            foreach (Guid signatureTypeGuid in signatureTypeGuids)
                AddSignatureType(signatureTypeGuid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройка тип подписи с указанным идентификатором.
        /// </summary>
        /// <param name="signatureTypeGuid">Идентификатор типа подписи.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsSignatureType(Guid signatureTypeGuid)
        {
            return _signatureTypes.Contains(signatureTypeGuid);
        }

        /// <summary>
        /// Удаляет из настроек тип подписи с указанным идентификатором.
        /// </summary>
        /// <param name="signatureTypeGuid">Идентификатор типа подписи.</param>
        /// <returns>True - если указанный тип подписи был успешно удалён.</returns>
        public bool RemoveSignatureType(Guid signatureTypeGuid)
        {
            return _signatureTypes.Remove(signatureTypeGuid);
        }

        #endregion

        #region Представления

        /// <summary>
        /// Sent to the server only when IncludeAllViews is false.
        /// </summary>
        private readonly HashSet<Guid> _views = new HashSet<Guid>();

        /// <summary>
        /// Возвращает или задает значение, показывающее, нужно ли включать в настройки все представления.
        /// </summary>
        public bool IncludeAllViews { get; set; } = true;

        /// <summary>
        /// Возвращает коллекцию GUID'ов представлений, которые включены в настройки.
        /// </summary>
        public IReadOnlyCollection<Guid> Views => _views;

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройки параметра хотя бы одно представления.
        /// </summary>
        public bool HasViews => _views.Count > 0;

        /// <summary>
        /// Добавляет в настройки указанное представление.
        /// </summary>
        /// <param name="viewGuid">GUID представления.</param>
        /// <returns>True - если представление было добавлено.</returns>
        public bool AddView(Guid viewGuid)
        {
            // False for a duplicate view.
            return _views.Add(viewGuid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанные представления.
        /// </summary>
        /// <param name="viewGuids">Массив GUID'ов представлений.</param>
        public void AddViews(params Guid[] viewGuids)
        {
            // Throws on a null array reference.
            foreach (Guid viewGuid in viewGuids)
                AddView(viewGuid);
        }

        /// <summary>
        /// Добавляет в настройки параметра указанный список представлений.
        /// </summary>
        /// <param name="viewGuids">Коллекция GUID'ов представлений.</param>
        public void AddViews(IEnumerable<Guid> viewGuids)
        {
            if (viewGuids == null)
                return;

            // Duplicates collapse in the set.
            foreach (Guid viewGuid in viewGuids)
                AddView(viewGuid);
        }

        /// <summary>
        /// Возвращает значение, показывающее, содержит ли настройке представление с указанным идентификатором.
        /// </summary>
        /// <param name="viewGuid">Идентификатор представления.</param>
        /// <returns>True - если содержит.</returns>
        public bool ContainsView(Guid viewGuid)
        {
            return _views.Contains(viewGuid);
        }

        /// <summary>
        /// Удаляет из настроек представление с указанным идентификатором.
        /// </summary>
        /// <param name="viewGuid">Идентификатор представления.</param>
        /// <returns>True - если указанное представление был успешно удалено.</returns>
        public bool RemoveView(Guid viewGuid)
        {
            return _views.Remove(viewGuid);
        }

        #endregion

        /// <summary>
        /// Used by the object-based Create. MasterGroup is set and MasterGroupGuid stays empty;
        /// ToServerSettings then reads the GUID from MasterGroup.
        /// </summary>
        private ImportReferenceSettings(DataExchangeParameterGroup masterGroup)
        {
            MasterGroup = masterGroup ?? throw new ArgumentNullException(nameof(masterGroup));
        }

        /// <summary>
        /// Used by the GUID-based Create and by AddObjectList. MasterGroup stays null here, so
        /// ToServerSettings falls back to this GUID.
        /// </summary>
        private ImportReferenceSettings(Guid masterGroupGuid)
        {
            MasterGroupGuid = masterGroupGuid;
        }

        /// <summary>
        /// Возвращает главную группу параметров, параметры которой будут получать данные.
        /// </summary>
        public DataExchangeParameterGroup MasterGroup { get; }

        /// <summary>
        /// Возвращает идентификатор главной группы параметров, параметры которой будут получать данные.
        /// </summary>
        public Guid MasterGroupGuid { get; }

        /// <summary>
        /// Создает настройки для импорта содержимого справочных данных.
        /// </summary>
        /// <param name="referenceInfo">Группа параметров, для одного из параметров которой разрешена загрузка связанных объектов.</param>
        /// <returns>Настройки содержимого справочных данных.</returns>
        public static ImportReferenceSettings Create(DataExchangeParameterGroup referenceInfo)
        {
            // Checked here as well as in the constructor, so the exception names this method's own
            // parameter.
            if (referenceInfo == null)
                throw new ArgumentNullException(nameof(referenceInfo));

            return new ImportReferenceSettings(referenceInfo);
        }

        /// <summary>
        /// Создает настройки для импорта содержимого справочных данных.
        /// </summary>
        /// <param name="masterGroupGuid">Идентификатор группы параметров, для одного из параметров которой разрешена загрузка связанных объектов.</param>
        /// <returns>Настройки содержимого справочных данных.</returns>
        public static ImportReferenceSettings Create(Guid masterGroupGuid)
        {
            // default(Guid) equals Guid.Empty. ArgumentException here receives the parameter name
            // as its message.
            if (masterGroupGuid == default)
                throw new ArgumentException(nameof(masterGroupGuid));

            return new ImportReferenceSettings(masterGroupGuid);
        }

        #region Служебные методы

        /// <summary>
        /// Возвращает строковое предствление группы параметров в виде названия.
        /// </summary>
        /// <returns>Название группы параметров</returns>
        public override string ToString() =>
            MasterGroup?.Caption ?? MasterGroupGuid.ToString();

        internal Data.ImportDataReferenceSettings ToServerSettings()
        {
            // Exactly one of MasterGroup and MasterGroupGuid is set, depending on how the instance
            // was created; MasterGroup wins when present.
            Data.ImportDataReferenceSettings serverSettings =
                MasterGroup == null ?
                new Data.ImportDataReferenceSettings(MasterGroupGuid) :
                new Data.ImportDataReferenceSettings(MasterGroup.Guid);

            // With the flag true, Classes stays unset and the explicit list is ignored. With it
            // false, an empty dictionary sends an empty array.
            if (!IncludeAllClasses)
            {
                // The array is sized from the dictionary count, and the loop below fills every
                // slot, because nothing changes the dictionary in between.
                serverSettings.Classes = new Data.ImportClassSettings[_classes.Count];

                int i = 0;
                foreach (ImportClassSettings settings in _classes.Values)
                    serverSettings.Classes[i++] = settings.ToServerSettings();
            }

            if (!IncludeAllParameters)
            {
                serverSettings.Parameters = new Data.ImportParameterSettings[_parameters.Count];

                int i = 0;
                foreach (ImportParameterSettings settings in _parameters.Values)
                    serverSettings.Parameters[i++] = settings.ToServerSettings();
            }

            if (!IncludeAllLinks)
            {
                serverSettings.Links = new Data.ImportLinkSettings[_links.Count];

                int i = 0;
                foreach (ImportLinkSettings settings in _links.Values)
                    serverSettings.Links[i++] = settings.ToServerSettings();
            }

            // Recurses into each nested list. Every child applies its own IncludeAll flags
            // independently of this one.
            if (!IncludeAllObjectLists)
            {
                serverSettings.ObjectLists = new Data.ImportDataReferenceSettings[_objectLists.Count];

                int i = 0;
                foreach (ImportReferenceSettings settings in _objectLists.Values)
                    serverSettings.ObjectLists[i++] = settings.ToServerSettings();
            }

            // The set is passed by reference, not copied.
            if (!IncludeAllEvents)
                serverSettings.Events = _events;

            if (!IncludeAllEventHandlers)
                serverSettings.EventHandlers = _eventHandlers;

            // Dialog groups depend only on whether any are present; no IncludeAll flag is
            // involved.
            if (_dialogGroups.Count > 0)
            {
                serverSettings.DialogGroups = new Data.ImportDialogGroupSettings[_dialogGroups.Count];

                int i = 0;
                foreach (ImportDialogGroupSettings settings in _dialogGroups.Values)
                    serverSettings.DialogGroups[i++] = settings.ToServerSettings();
            }

            if (!IncludeAllViews)
                serverSettings.Views = _views;

            if (!IncludeAllSignatureTypes)
                serverSettings.SignatureTypes = _signatureTypes;

            if (!IncludeAllAccesses)
                serverSettings.Accesses = _accesses;

            if (!IncludeAllParameterGroups)
            {
                serverSettings.ParameterGroups = new Data.ImportParameterGroupSettings[_parameterGroups.Count];

                int i = 0;
                foreach (ImportParameterGroupSettings settings in _parameterGroups.Values)
                    serverSettings.ParameterGroups[i++] = settings.ToServerSettings();
            }

            // The lifecycle is sent only after a successful AddScheme. Both of its collections are
            // read here.
            if (_scheme != null)
            {
                serverSettings.Scheme = new Data.ImportSchemeSettings(_scheme.Guid)
                {
                    Stages = new int[_scheme.Stages?.Count ?? 0],
                    Transitions = new Data.SchemeStageTransition[_scheme.Transitions?.Count ?? 0],
                };

                // Stages are copied in set enumeration order, which HashSet does not guarantee to
                // match insertion order.
                int i = 0;
                foreach (int stage in _scheme.Stages ?? Enumerable.Empty<int>())
                    serverSettings.Scheme.Stages[i++] = stage;

                // The index is reset so that transitions fill their own array from slot 0.
                i = 0;
                foreach ((int From, int To) transition in _scheme.Transitions ?? Enumerable.Empty<(int From, int To)>())
                {
                    // The tuple is converted to the server's transition type with From and To kept
                    // as given.
                    var serverTransition = new Data.SchemeStageTransition()
                    {
                        From = transition.From,
                        To = transition.To,
                    };

                    serverSettings.Scheme.Transitions[i++] = serverTransition;
                }
            }

            return serverSettings;
        }

        #endregion
    }

    /// <summary>
    /// Представляет настройки для импорта этапов и переходов жизненного цикла.
    /// </summary>
    public sealed class ImportSchemeSettings
    {
        /// <summary>
        /// Created only by AddScheme, which returns null for Guid.Empty before reaching this point.
        /// </summary>
        internal ImportSchemeSettings(Guid guid)
        {
            if (guid == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(guid));

            Guid = guid;
        }

        /// <summary>
        /// Возвращает GUID жизненного цикла.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Возвращает или задает значение, показывающее, коллекцию импортируемых этапов.
        /// </summary>
        public HashSet<int> Stages { get; set; }

        /// <summary>
        /// Возвращает или задает значение, показывающее, коллекцию импортируемых переходов.
        /// </summary>
        public HashSet<(int From, int To)> Transitions { get; set; }
    }
}
