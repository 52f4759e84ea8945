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
        AttributeRead = 2, // reading the attributes (parameters) of an object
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
        ObjectChangeInstances = 63, // команда изменение экземпляров
        // 64 to 69 are checked through IsCommandAllowed; from 71 on the members name the system references and working pages that credentials are granted for (CredentialTargetTypesExtensions).
        FileConverter = 64, // object command checked on instance references by the file converter service
        Replication = 65, // object command checked on instance references by replication
        ServerAdministration = 66, // object command checked on instance references by server administration
        DeleteObjectPhysically = 67, // purge an object instead of moving it to the recycle bin
        Restore = 68, // restore an object from the recycle bin
        EditObjectHistory = 69, // edit the change sets of an object's history written by other users
        NeedsService = 70, // access group command whose presence was inverted in exports older than schema 17000
        EditCredentialAccessState = 71,
        ReferenceTemporaryServers = 72,
        ReferenceExternalFieldLinks = 73,
        ReferenceLabelTypes = 74,
        ReferenceLanguage = 75,
        ReferenceReportTemplates = 76,
        ReferenceEReportTableFields = 77,
        ReferenceEReportTableLinks = 78,
        ReferenceEReportTableLinkStructure = 79,
        ReferenceEReportLinks = 80,
        ReferenceEReportLinkStructure = 81,
        ReferenceEReportAction = 82,
        ReferenceEReportActionFields = 83,
        ReferenceEReportActionStructure = 84,
        ReferenceEReportActionFieldLinkStructure = 85,
        ReferenceItemForm = 86,
        ReferenceItemFormField = 87,
        ReferenceItemFormTab = 88,
        ReferenceAccessGroups = 89,
        WorkingPageObjectPage = 90,
        WorkingPageReferencePage = 91,
        WorkingPageUpgradePage = 92,
        WorkingPageUserPage = 93,
        WorkingPageDataServerPage = 94,
        WorkingPageCredentialsPage = 95,
        WorkingPageScheduler = 96,
        WorkingPageTenantPage = 97,
        WorkingPageEMailServerPage = 98,
        WorkingPageDeleteFileReferences = 99,
        AttachReferenceObjectFile = 100,
        DeleteReferenceObjectFile = 101,
        EMailSending = 102,
        ReferenceBusinessProcessSchema = 103,
        WorkingPageAccessAudit = 104,
        WorkingPageErrorAudit = 105,
        WorkingPageSendBusinessProcess = 106,
        ReferenceProductsAndServices = 107,
        ReferenceInstallServices = 108,
        ReferenceConfigurations = 109,
        WorkingPageCustomFilters = 110,
        ReferenceProductVersions = 111,
        WorkingPageAdministerDictionaryPages = 112,
        ReferenceEReportCustomFilters = 113,
        ReferenceFileGroups = 114,
        ReferenceFileType = 115,
        ReferenceFileImportRuleFilters = 116,
        ReferenceBusinessProcessVersions = 117,
        ReferenceBusinessProcess = 118,
        ReferenceTenants = 119,
        ReferenceObjectHistory = 120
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
