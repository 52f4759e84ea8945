namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Codes carry explicit values. Keep existing numbers fixed and add new faults after 81.
    /// </summary>
    public enum FaultType
    {
        /// <summary>
        /// Unknown is -1 rather than 0, so default(FaultType), zero, is not a named fault and must
        /// be handled separately.
        /// </summary>
        Unknown = -1, // Ошибка не идентифицирована

        /// <summary>
        /// This is the generic denial. The specific denial codes (15 to 21, 29, 43, 49 and others)
        /// are separate values, so a check for AccessDenied alone does not match them.
        /// </summary>
        AccessDenied = 1, // Доступ запрещён
        InternalServerError = 2, // Внутренняя ошибка сервера
        DatabaseError = 3, // Ошибка базы данных
        UnsupportedImportFileFormatError = 4, // Ошибка формата импортируемого файла
        VersionError = 5, // Ошибка версии
        CheckInErrorObjects = 6, // CheckIn Error
        CheckInError = 7, // CheckIn Error
        UndoCheckOutError = 8, // CheckOut Error
        ParameterGroupActivationError = 9, // Параметр невозможно активировать, поскольку группа параметров неактивна
        ReferenceDeactivationError = 10, // Ошибка выгрузки справочника
        ReferenceIsActiveError = 11, // Ошибка остановки справочника, поскольку справочник не активен
        TableExistsError = 12, // Ошибка сохранения параметров
        ParameterInfoExistsError = 13, //Ошибка сохранения информации о параметре
        /// <summary>
        /// This code is distinct from MovingFolderIntoItselfError (42). A handler that tests one of
        /// them does not catch the other.
        /// </summary>
        MovingCatalogFolderInItselfError = 14, //Нельзя переносить папку в саму себя
        CreateReferenceDeniedError = 15, //У вас нет прав на создание справочника
        ChangeReferenceStructureDeniedError = 16, //У вас нет прав на изменение структуры справочника
        DeleteParameterGroupDeniedError = 17, //У вас нет прав на удаление группы параметров.
        ReadReferenceObjectDeniedError = 18, //У вас нет прав на чтение объекта справочника
        CreateReferenceObjectDeniedError = 19, //У вас нет прав на создание объекта справочника
        ChangeReferenceObjectDeniedError = 20, //У вас нет прав на сохранение объекта справочника
        DeleteReferenceObjectDeniedError = 21, //У вас нет прав на удаление объекта справочника
        LockReferenceObjectError = 22, //Невозможно получить доступ к объекту справочника
        ProtectionError = 23, //Ошибка при защите файлов
        ExportError = 24, // Ошибка выгрузки данных
        ImportCanceled = 25, // Импорт прерван
        ExportCanceled = 26, // Экспорт прерван
        ReferenceIsNotActiveError = 27, // Ошибка: справочник не загружен
        RestoreRecycleBinError = 28, //Ошибка восстановления из "Корзины"
        ChangeAccessDeniedError = 29, //Ошибка при изменении прав доступа: у Вас нет прав доступа для данной операции.
        ObjectOfClassExistsError = 30, //Опреация невозможна, т.к. в объекте существует один или несколько объектов, получаемых из класса.
        ParameterNotFound = 31, // Параметр не найден
        ParameterGroupNotFound = 32, // Группа параметров не найдена
        ParameterSystemProtected = 33, // Ошибка: удаление параметра невозможно, т.к. он является системным.
        ParameterGroupSystemProtected = 34, // Ошибка: удаление группы параметров невозможно, т.к. она является системной.
        ParameterNotSaved = 35, // Параметр не сохранён
        ParameterGroupNotSaved = 36, // Группа параметров не сохранёна
        ObjectHasChildren = 37, // У объекта есть подчиненные объекты
        TableNameReserved = 38, // Nазвание таблицы зарезервированно сервером
        AccessGroupIsInUseError = 39, // Ошибка: группа прав не пустая
        ReferenceContainsLockedObjects = 40, //Ошибка: в справочнике есть заблокированные объекты
        FolderContainsCheckedOutObjectsError = 41, //Ошибка: папка содержит размещённые в связанных папках объекты
        /// <summary>
        /// This code is separate from MovingCatalogFolderInItselfError (14), even though both
        /// describe moving a folder into itself.
        /// </summary>
        MovingFolderIntoItselfError = 42, //Нельзя перемещать папку в неё саму
        ChangeReferenceObjectSignatureDeniedError = 43, //У вас нет прав на изменение подписи объекта справочника
        ConfigurationNotFound = 44, // Конфигурация не найдена
        ObjectNotUnique = 45, // Объект не уникален
        ObjectNotFound = 46, // Объект не найден
        ExtendedParameterNotLinkedToGroup = 47, // Расширенный параметр не привязан к группе
        PasswordNotMeetsSecurityRequirements = 48, // Пароль не соответствует требованиям безопасности
        ChangeObjectOwnerDeniedError = 49, //Ошибка при изменении владельца объекта: у Вас нет прав доступа для данной операции.
        ExtendedParameterAttachToGroupError = 50, // Расширенный параметр невозможно привязать к группе
        ExtendedParameterDetachFromGroupError = 51, // Расширенный параметр невозможно отвязать от группы
        ApplicabilityByIntervalsLoadingError = 52, // Ошибка загрузки применимости по интервалам
        ApplicabilityByOptionsLoadingError = 53, // Ошибка загрузки применимости по характеристикам
        ChangeReferenceExtendedParametersDenied = 54, //Ошибка при изменении параметров объектов (групп и расширенных параметров) справочника
        CreateConfigurationDeniedError = 55, // Ошибка при создании конфигурации, недостаточно прав
        ChangeConfigurationDeniedError = 56, // Ошибка при изменении конфигурации, недостаточно прав
        DeleteConfigurationDeniedError = 57, // Ошибка при удалении конфигурации, недостаточно прав
        ChangeObjectOnBehalfOfDeniedError = 58, // Ошибка при изменении пользователя, от имени которого создан объект, у Вас нет прав на данное действие.
        WindowsAuthorizationNotSupported = 59, // Авторизация с использованием пользователя Windows не поддерживается
        /// <summary>
        /// Per its text, the client may retry this fault later, unlike authorization or access
        /// faults.
        /// </summary>
        ConnectRateLimitExceeded = 60, // Превышено количество запросов на подключение, попробуйте повторить запрос позднее
        SubstituteAlreadyExists = 61, // Внесенная опечатка уже существует
        EditingObjectRemarksDeniedError = 62, //Ошибка при редактировании замечания объекта: у Вас нет прав доступа для данной операции.
        ApplicabilityByIntervalsIsNotLoadedYet = 63, // Характеристики по интервалам не загружены
        ApplicabilityWasReloaded = 64, // Применимость была перезагружена
        /// <summary>
        /// This fault concerns the session lifetime rather than the request itself.
        /// </summary>
        SessionExpired = 65, // Срок действия сессии истёк
        ChangeReferenceObjectClassDeniedError = 66, // У вас нет прав на изменение объекта из другого класса
        ApplicabilityWasChanged = 67, // Ошибка: применимость была изменена
        ReferenceCatalogFolderNotFound = 68, // Папка в файле не найдена ни в одном из каталогов справочника
        ChangeOrderIndexAccessDeniedError = 69, // У вас нет прав на изменение порядка объекта справочника
        InstancesDatasetAccessDeniedError = 70, // У вас нет доступа к справочнику с экземплярами
        AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext = 71, // Объект применимости в целевом контексте недоступен
        InstancesReferenceNotFound = 72, // Целевой справочник для работы с экземплярами не найден
        OriginalOfApplyingSubstituteIsLocked = 73, // Оригинал применяемого варианта закрыт
        AttemptToDeleteLinkOnDesktop = 74, // Попытка удалить связанный объект на оригинале. Обратитесь к администратору
        MultipleLoginsNotAllowed = 75, // Мультилогины запрещены конфигурацией данного сервера
        DeleteCharacteristicWithUsages = 76, // Невозможно удалить характеристику, так как она используется в группах
        ServiceConnectionError = 77, // Ошибка подключения к службе, обратитесь к администратору
        CannotDeleteStructureVariantsError = 78, // У Вас нет прав для удаления характеристик в справочнике вариантов структуры и справочнике экземпляров
        CannotChangeAccessInstancesReference = 79, // У Вас нет прав для смены доступа в справочнике экземпляров
        FileCheckInError = 80, // Ошибка при выгрузке файла на сервер. Обратитесь к администратору
        /// <summary>
        /// The trailing comma allows appending the next code without editing this line.
        /// </summary>
        CannotDisableInstancesSupportError = 81, // Невозможно отключить поддержку экземпляров. Обратитесь к администратору
        UnsupportedValue = 82, // The value given is not one the operation supports
        ActivateReferenceAccessDenied = 83, // No rights to activate or deactivate the reference
        CanNotCreateChildObjectForReadOnlyMasterGroup = 84, // A child group cannot be created under a read-only master group
        CanNotCreateOrModifyInAnotherDesignContextObjectsWithSubstitution = 85, // Objects with substitutions cannot be created or changed in another design context
        CanNotCreateOrModifyInAnotherDesignContextObjectsWithSubstitutionInFirstContextBecauseTheyAreBoundWithObjectsFromAnotherContext = 86, // Objects with substitutions in the first context are bound to objects of another context and cannot be created or changed there
        CanNotModifyReadOnlyGroup = 87, // A read-only group cannot be changed
        CannotAttachOrDetachReferenceLinkForExtendedParameterAlias = 88, // A reference link cannot be attached to or detached from an extended parameter alias
        CannotDetachReferenceLinkFromVirtualExtendedParameter = 89, // A reference link cannot be detached from a virtual extended parameter
        CannotFindDefaultDesignContext = 90, // The default design context was not found
        ChangesetCompletedForReference = 91, // The reference change set is not completed
        DataObjectGroupCanNotBeUsed = 92, // The structure group cannot be used here
        DeleteReferenceParameterToTableParameterNotSupported = 93, // Deleting a reference parameter that points to a table parameter is not supported
        LinksSystemFieldsUsageError = 94, // The link system fields are in use
        ObjectAlreadyPlacedInTheDesktop = 95, // The object is already placed on the desktop
        ObjectInstancesReferenceError = 96, // Objects cannot be added to or deleted from an instances reference
        ObjectIsArchived = 97, // The object is archived
        ObjectRestricted = 98, // The object is used by restrictions
        StructureVariantInUse = 99, // The structure variant is in use
        UnlimitedApplicabilityExists = 100, // An unlimited applicability already exists
        WrongLogin = 101, // The login or user is not known
        LicenseIsBusy = 102, // No free licence of the required product is left
        ConcurrencyException = 103, // The object was changed by another user since it was loaded
        ConfigurationAccessError = 104, // The configuration cannot be used by this user or client
        ChangeVaultError = 105, // The file storage of the objects cannot be changed
        CreateFileDenied = 106, // No rights to create the file
        CreateFileErrors = 107, // No rights to create some of the files
        EditFileDenied = 108, // No rights to change the file
        EditFilesDenied = 109, // No rights to change some of the files
        EditReferencesDenied = 110, // No rights to change some of the references
        FileLockError = 111, // The file is locked
        FileSegmentNotFound = 112, // The file segment was not found
        FileSegmentPropertiesError = 113, // The file segment properties cannot be read
        FileSegmentStoreCreationError = 114, // The file segment store cannot be created
        OperationNotAvailable = 115, // The operation is not available
        ReadOnlyDatasetError = 116, // The dataset is read-only
        ReferenceNotAvailable = 117, // The reference is not available
        SetFileVersionDenied = 118, // No rights to set the file version
        SourceApplyingSubstituteIntervalsChanged = 119, // The applicability intervals of the substitute source changed
        User = 120, // An error the user is shown as it is
        ViewFileDenied = 121, // No rights to read the file
        ViewReferenceDenied = 122, // No rights to read the reference
    }
}
