using System;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Members carry explicit, non-contiguous numbers, and no member holds 2, 10 or 53 to 55. If
    /// these values are stored or sent as integers, renumbering changes their meaning, so keep
    /// existing numbers fixed and give new commands unused numbers.
    /// </summary>
    public enum AccessCommandId
    {
        Any = 0, // любая команда (задача пересчета прав не привязана к одной команде)
        ObjectRead = 1, // команда чтения объекта
        ObjectEdit = 3, // команда сохранения изменений объекта
        ObjectCreateChildren = 4, // команда создания вложенного объекта
        ObjectPrint = 5, // команда печати объекта
        ObjectChangeAccess = 6, // команда изменения доступа к объекту
        ObjectCopy = 7, // команда создания копии объекта с новым GUID
        ObjectClearHistory = 8, // команда очистки истории версии объекта
        ObjectReadHistory = 9, // команда чтения версий объекта
        ReferenceChangeStructure = 11, // команда чтения файла класса справочника
        ReferenceChangeAccess = 12, // команда изменения разрешения доступа к справочнику
        ReferenceDelete = 13, // команда удаления справочника
        /// <summary>
        /// Commands with the System prefix are checked against the system objects reference rather
        /// than against an ordinary reference or object.
        /// </summary>
        SystemCreateReference = 14, // команда создания справочника (выполняется в справочнике системных объектов)
        ObjectDelete = 15, // команда удаления(перемещения в корзину) объекта
        ReferenceExport = 16, // команда экспорта справочника
        ReferenceTablePaste = 17, // команда вставки в таблицу (буфер обмена)
        ReferenceVisible = 18, // команда видимости справочника в интерфейсе и возможности импорта/экспорта
        LinkRead = 19, // команда чтения связей объекта
        LinkAdd = 20, // команда добавления связи с другим объектом
        LinkRemove = 21, // команда удаления связи с другим объектом
        ObjectChangeStage = 22, // команда изменения состояния объекта
        SystemEditCommonWorkingPages = 23, // команда редактирования общих рабочих страниц (обращение к системному справочнику)
        SystemEditPersonalWorkingPages = 24, // команда редактирования персональных рабочих страниц (обращение к системному справочнику)
        SystemEditCommonSearchConditions = 25, // команда редактирования общих условий поиска(выполняется в справочнике системных объектов)
        SystemEditPersonalSearchConditions = 26, // команда редактирования персональных условий поиска(выполняется в справочнике системных объектов)
        SystemEditCommonFilters = 27, // команда редактирования общих фильтров записей (выполняется в справочнике системных объектов)
        SystemEditPersonalFilters = 28, // команда редактирования персональных фильтров записей (выполняется в справочнике системных объектов)
        SystemEditCommonViews = 29, // команда редактирования общих видов(выполняется в справочнике системных объектов)
        SystemEditPersonalViews = 30, // команда редактирования персональных видов (выполняется в справочнике системных объектов)
        SystemEditCommonCatalogs = 31, // команда редактирования общих папок (обращение к системному справочнику или к справочнику)
        SystemEditPersonalCatalogs = 32, // команда редактирования персональных папок (обращение к системному справочнику или к справочнику)
        ObjectChangeSignature = 33, // команда подписи объекта
        ObjectEditSaveSignature = 34, // команда сохранения изменений объекта с подписью
        ReferenceShowInCatalog = 35, // команда показа справочника в каталоге
        SystemEditConfigurations = 36, // команда редактирования конфигурации системы (обращение к системному справочнику)
        SystemEditEmailAccounts = 37, // команда чтения и редактирования учетных записей почты
        ObjectChangeClass = 38, // команда изменения класса объекта
        SystemEditCommonEventHandlers = 39, // команда редактирования общих событийных обработчиков (выполняется в справочнике системных объектов)
        SystemEditPersonalEventHandlers = 40, // команда редактирования персональных событийных обработчиков (выполняется в справочнике системных объектов)
        SystemDevelopmentCommonPrototypeLinearBusinessProcesses = 41, // команда редактирования общих прототипов линейных бизнес-процессов (выполняется в справочнике системных объектов)
        ObjectMoving = 42, // команда перемещения объекта
        ObjectCreateDuplicate = 43, // команда создания дубликата объекта
        ObjectUnlockReferenceObject = 44, // команда снятия блокировки с объекта справочника
        SystemManageServerTasks = 45, // команда управления расписанием задач на сервере (запуск, отмена, изменение расписания запуска)
        ObjectChangeOwner = 46, // команда изменения владельца объекта
        SystemSecurityAdministrator = 47, // команда подключения администратором безопасности(объекты учетных записей: просмотр
        ReferenceChangeExtendedParameters = 48, // команда изменения расширенных параметров объектов (групп и расширенных параметров) справочника
        ObjectEditingRemarks = 49, // команда редактирования замечаний объекта
        ObjectChangeMasterServer = 50, // команда изменения мастер-сервера объекта
        ObjectVersionDelete = 51, // команда удаления версий объекта
        ReferenceChangeWindowSettings = 52, // команда редактирования стартового класса справочника
        /// <summary>
        /// Numbering jumps from 52 to 56 here, so member order does not match contiguous values.
        /// </summary>
        ObjectChangeOrderIndex = 56, // команда изменения порядка объекта в справочнике
        ReferenceEditCommonViews = 57, // команда редактирования общих видов для загрузки файла (относится к справочнику)
        ReferenceEditPersonalViews = 58, // команда редактирования персональных видов для загрузки файла (относится к справочнику)
        ReferenceEditCommonCatalogs = 59, // команда редактирования общих папок для загрузки файла (относится к справочнику)
        ReferenceEditPersonalCatalogs = 60, // команда редактирования персональных папок для загрузки файла (относится к справочнику)
        ObjectCreateHierarchyLink = 61, // команда создания связи иерархии
        ObjectDeleteHierarchyLink = 62, // команда удаления связи иерархии
        /// <summary>
        /// This is the last member and has no trailing comma, so add one before appending a new
        /// command.
        /// </summary>
        ObjectChangeInstances = 63 // команда изменение экземпляров
    }

    /// <summary>
    /// The non-zero members mirror the name prefixes in AccessCommandId. Values 0 to 4 equal the
    /// first five members of AccessTypeID.
    /// </summary>
    public enum AccessCommandType
    {
        All = 0,
        Reference = 1,
        Object = 2,
        System = 3,
        Link = 4
    }
}
