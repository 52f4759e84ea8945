/*
 * Gives each failing server operation a fixed integer code, plus Unknown at -1. Every member
 * carries an explicit value and the values rise strictly down the list, so no two names share a
 * code, and moving or renaming a member leaves its number unchanged. The default value 0 has no
 * name here; casting 0, or any skipped number such as 46, yields a value that matches no member.
 */
namespace SelroLia.DOCs.DatabaseObjects
{
    public enum InernalError
    {
        /// <summary>
        /// Unknown is the only negative code, apart from the positive operation range; it is not
        /// the enum's default value, which is 0.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Numbering starts at 3; 1 and 2 belong to no member, and neither do 6 and 7, skipped
        /// between GetClientViews at 5 and UpdateCurrentUserOptions at 8.
        /// </summary>
        Connect = 3,
        GetClientView = 4,
        GetClientViews = 5,
        UpdateCurrentUserOptions = 8,
        GetReferenceCatalog = 9,
        SaveReferenceCatalogFolder = 10,
        DeleteReferenceCatalogFolder = 11,
        MoveReferenceCatalogFolder = 12,
        MoveReferenceCatalogItem = 13,
        GetReferenceClasses = 14,
        SaveClassObject = 15,
        DeleteClassObject = 16,
        GetParameterGroup = 17,
        GetParameterGroupByParameter = 18,
        GetReferenceDescription = 19,
        GetReferenceData = 20,
        GetTreeReferenceData = 21,
        GetLinkReferenceData = 22,
        GetReferenceDataObject = 23,
        CreateReferenceData = 24,
        SaveReferenceData = 25,
        RemoveReferenceData = 26,
        GetFileLocations = 27,
        SaveFileLocation = 28,
        ClearFileLocations = 29,
        SetReferenceActivityStatus = 30,
        SaveParameterGroup = 31,
        DeleteParameterGroup = 32,
        SaveParameterInfo = 33,
        DeleteParameterInfo = 34,
        CheckOut = 35,
        CheckIn = 36,
        UndoCheckOut = 37,
        GetDesktopObjects = 38,
        GetChangelists = 39,
        GetChangelistObjects = 40,
        SetDefaultFileServer = 41,
        CheckUnique = 42,
        ExportReferences = 43,
        Import = 44,
        GetHosts = 45,
        /// <summary>
        /// 46 is skipped between GetHosts and SaveComplexHierarchyLinks; an unnumbered member
        /// inserted after GetHosts would take 46 by the C# rule of previous value plus one.
        /// </summary>
        SaveComplexHierarchyLinks = 47,
        CheckComplexHierarchyLink = 48,
        /// <summary>
        /// 49 and 50 are unused, so the codes jump from CheckComplexHierarchyLink at 48 to
        /// GetAccessGroups at 51.
        /// </summary>
        GetAccessGroups = 51,
        SaveAccessGroup = 52,
        DeleteAccessGroup = 53,
        GetReferenceObjectChangelists = 54,
        GetAccess = 55,
        SetAccess = 56,
        ClearAccess = 57,

        /// <summary>
        /// The settings codes 58 to 61 continue directly from ClearAccess at 57.
        /// </summary>
        GetSettings = 58,
        GetSettingsData = 59,
        SaveSettings = 60,
        DeleteSettings = 61,

        UnlockReferenceData = 62,

        // Диалоги
        GetDialogData = 63,
        /// <summary>
        /// The dialog codes run without a break from 63 to 74, so another dialog code cannot be
        /// placed inside this run without reusing or renumbering an existing value.
        /// </summary>
        GetDialogPageData = 64,
        SwapDialogGroupPages = 65,
        SwapDialogGroups = 66,
        AddDialogPageToGroup = 67,
        SaveDialog = 68,
        DeleteDialog = 69,
        SaveDialogGroup = 70,
        DeleteDialogGroup = 71,
        SaveDialogPage = 72,
        DeleteDialogPage = 73,
        RemoveDialogPageFromGroup = 74,

        SaveParameterListValues = 75,

        // Подписи
        GetSignatureTypes = 76,
        AddSignatureType = 77,
        EditSignatureType = 78,
        DelSignatureType = 79,
        AddSignature = 80,
        DelSignature = 81,
        GetSignatures = 82,
        IsSignatureTypeInUse = 83,
        EditSignature = 84,

        GetViews = 85,
        ApplyView = 86,
        /// <summary>
        /// 87 is skipped between ApplyView at 86 and RestoreRecycleBin at 88.
        /// </summary>
        RestoreRecycleBin = 88,
        Search = 89,
        GetPrivateFolder = 90,
        EmptyRecycleBin = 91,
        IsCommandAllowed = 92,

        SwapOrders = 93,

        GetConnectedUsers = 94,

        GetToleranceLetters = 95,
        GetToleranceDigits = 96,
        GetTolerance = 97,
        GetToleranceDigitsInUse = 98,

        SaveEventHandler = 99,
        DeleteEventHandler = 100,

        MoveReferenceObject = 101,

        // Пользовательские процедуры
        SaveUserEvent = 103,
        /// <summary>
        /// 102 is unused, lying between MoveReferenceObject at 101 and SaveUserEvent at 103.
        /// </summary>
        DeleteUserEvent = 104,

        NomenclatureAddRule = 105,
        NomenclatureDeleteRule = 106,
        NomenclatureGetRules = 107,
        NomenclatureAddSubstitution = 108,
        NomenclatureDeleteSubstitution = 109,
        NomenclatureGetSubstitutions = 110,
        NomenclatureEnableSubstitution = 111,

        ClearUserSettings = 112,
        AddLabel = 113,
        PurgeObjectHistory = 114,

        // Индексирование
        SaveIndex = 115,
        DeleteIndex = 116,

        // Схемы жизненного цикла
        GetSchemes = 117,
        SaveScheme = 118,
        DeleteScheme = 119,
        GetStages = 120,
        SaveStage = 121,
        DeleteStage = 122,
        SetObjectsStage = 123,

        // Объекты кеширования прав доступа
        GetClassGroupSettings = 124,
        SetClassGroupSettings = 125,
        ClearErrorDesktopObjects = 126,
        GetErrorDesktopObjects = 127,

        GetReferenceCatalogs = 128,
        GetCatalogFolders = 129,
        SaveCatalog = 130,
        DeleteCatalog = 131,
        SaveCatalogFolder = 132,
        DeleteCatalogFolder = 133,
        ChangeCatalogFolderObjects = 134,

        SetLinkContext = 135,
        FindStage = 136,

        // Фильтры
        GetFilterFolders = 137,
        SaveFilterFolder = 138,
        DeleteFilterFolder = 139,
        GetReferenceFilters = 140,
        GetSearchQueries = 141,
        SaveFilter = 142,
        DeleteFilter = 143,

        // Рабочие страницы
        GetWorkingPages = 144,
        GetWorkingPage = 145,
        GetWorkingPageData = 146,
        SaveWorkingPage = 147,
        DeleteWorkingPage = 148,
        MoveWorkingPage = 149,

        ChangePassword = 150,
        ExportWorkingPages = 151,
        ImportWorkingPages = 152,

        // Работа с объектами БД на основе Struct
        SaveObjects = 153,
        DeleteObjects = 154,

        GetUserBySid = 155,
        SetGlobalValues = 156,
        GetObjectParameterValue = 157,
        GetComplexHierarchyLinks = 158,
        GetIcon = 159,

        // Грузилка объектов, читалка древовидной структуры, грузилка простых связей между объектами
        GetObjects = 160,
        GetSimpleHierarchyObjects = 161,
        GetComplexHierarchyObjects = 162,
        GetLegacySlaveFileInfo = 163,

        GetLinkedObjects = 164,

        RenameFileReferenceFolder = 165,
        MoveFileReferenceFolder = 166,

        AddWorkflowObjects = 167,
        RemoveWorkflowObjects = 168,
        SetWorkflowWorkStage = 169,
        ApplyWorkflowSolution = 170,

        // Выделение "главной" иерархии
        SetMainHierarchyLink = 171,

        ConvertInheritNomenclatureClasses = 172,

        // Серверные задачи
        GetServerTasks = 173,
        SaveServerTask = 174,
        DeleteServerTask = 175,

        // Настройки сеансов
        GetClientConfigurations = 176,
        SaveClientConfiguration = 177,
        DeleteClientConfiguration = 178,

        // Мандатный доступ
        GetAccessFilters = 179,
        SaveAccessFilters = 180,

        ExportClientConfigurations = 181,
        ImportClientConfigurations = 182,

        UpdateTechnologyOperationNumbers = 183,
        UpdateTechnologyStepNumbers = 184,

        MoveReferenceObjects = 185,

        CopyObjectSignatures = 186,

        GetApplications = 187,
        SaveApplication = 188,
        DeleteApplication = 189,

        GetExcludedLinks = 190,

        CopyProductStructureChanges = 191,
        RestoreHierarchyLinkInPS = 192,

        GetAccessGroup = 193,

        GetViewData = 194,

        GetEntrancesInStructures = 195,

        GetAvailalbleProductLicenses = 196,
        GetLicenseKeyInfo = 197,  // Параметры из лицензионного файла

        AddReminder = 198,
        DeleteReminder = 199,
        GetRemindersForUser = 200,
        GetReminderForReferenceObject = 201,
        GetReminderForMailItem = 202,

        ClearSignatures = 203,

        // Ранжирование объектов для документов выбора
        IncreaseSelectionObjectRank = 204,
        GetSelectionObjectRank = 205,

        // Создание и удаление ссылок к объектам (xRef)
        Create_xReferences = 206,
        Remove_xReferences = 207,

        GetDefaultConfiguration = 208,

        // Простое (базовое) чтение объектов в кэш
        LoadSimpleReferences = 209,
        LoadSimpleStages = 210,
        LoadSimpleObjects = 211,

        GetServerEventHandlers = 212,
        SaveServerEventHandler = 213,
        DeleteServerEventHandler = 214,
        GetConfigurations = 215,    // Получение конфигураций

        // Обновление версии (клиент <-> сервер)
        DownloadUpdate = 216,

        GetUserCertificates = 217,

        CreateKeysPair = 218,
        GetKeyID = 219,
        DropKeysPair = 220,
        AlterAsymmetricKey = 221,
        OpenSymmetricKey = 222,
        CloseSymmetricKey = 223,
        OpenCloseSymmetricKey = 224,
        OpenCertificate = 225,
        ApplyCertificates = 226,
        GetOpenedSymmetricKeys = 227,
        CertificateInUse = 228,

        ClearReferenceUserSettings = 229,

        ReplaceProductByStructure = 230,

        // Отмена выполнения агента
        CancelReadObjects = 231,

        /// <summary>
        /// The four members from 232 to 235 share a lower-case arc prefix; Enum.ToString returns
        /// and a default Enum.Parse expects exactly this spelling, case included.
        /// </summary>
        arcRefreshCache = 232,
        arcRefreshStages = 233,
        arcRefreshReferences = 234,
        arcRefreshReference = 235,

        ExportServerEventHandlers = 236,

        ImportServerEventHandlers = 237,

        /// <summary>
        /// The counting codes 238 to 241 match by name the loaders GetObjects,
        /// GetSimpleHierarchyObjects, GetComplexHierarchyObjects and GetLinkedObjects at 160, 161,
        /// 162 and 164, each with Count appended.
        /// </summary>
        GetObjectsCount = 238,
        GetSimpleHierarchyObjectsCount = 239,
        GetComplexHierarchyObjectsCount = 240,
        GetLinkedObjectsCount = 241,

        GetServerTask = 242,
        FindAccessGroup = 243,
        GetSignatureType = 244,
        FindSignatureType = 245,
        GetStage = 246,

        UpdateFileDownloadHistory = 247,
        GetFilesHistory = 248,

        GetObjectVersions = 249,
        GetObjectVersionsCount = 250,

        CancelTasks = 251,
        DeleteServerTasks = 252,

        GetWindowsInCompatibilityMode = 253,
        SetWindowsInCompatibilityMode = 254,

        DuplicateFile = 255,

        MoveFileToFolder = 256,

        ObjectHasLink = 257,
        SupportCertificates = 258,
        GetLoggedReferences = 259,
        GetDataChangeEvents = 260,
        GetDataChangeEventDetails = 261,
        GetLoggedEventFilterParameters = 262,

        GetSessionEvents = 263,
        GetSessionEventDetail = 264,
        GetSessionEventDetails = 265,
        GetSessionEventFilterParameters = 266,

        WriteSessionLog = 267,

        CreateObjects = 268,
        CheckUniqueObjects = 269,

        GetStructureEvents = 270,
        GetStructureEventDetails = 271,

        UpdateSignature = 272,

        CloseUserConnection = 273,

        ExportLog = 274,
        ImportLog = 275,

        UseObjectAsRevision = 276,
        SetActualRevision = 277,
        DeleteRevision = 278,

        /// <summary>
        /// 279 is skipped, the only gap after 102: WriteWebServiceLog follows DeleteRevision at 278
        /// with 280.
        /// </summary>
        WriteWebServiceLog = 280,
        GetWebServiceLogs = 281,

        GetApplicableStatusesForProduct = 282,

        /// <summary>
        /// Each of the eight IExtendedParametersGateway methods has a member of the same name: 283
        /// to 285 here, 293 to 296 further down, and GetAliasedParameterInfo at 314.
        /// </summary>
        GetExtendedParameterInfo = 283,
        GetExtendedParametersInfo = 284,
        ReadExtendedParametersAliases = 285,

        GetObjectsSignatures = 286,

        GetReferenceDataObjects = 287,
        SetRevisionsGroupId = 288,
        GetNewRevisionName = 289,

        SetObjectsOwner = 290,
        GetsObjectsAdditionalParameters = 291,

        GetApplicableHierarchyLinksForProduct = 292,

        AttachExtendedParameterToGroup = 293,
        DetachExtendedParameterFromGroup = 294,
        GetExtendedParameters = 295,
        ReadExtendedParameters = 296,

        RefreshReferenceAutoViews = 297,

        CheckApplicabilityByOptionLoadingErrors = 298,
        CheckApplicabilityByStatusesLoadingErrors = 299,
        GetUpdatesEvents = 300,
        GetUpdatesEventFilterParameters = 301,
        GetUpdatesActionsApplied = 302,

        SetRevisionActuality = 303,
        RecreateFullTextSearchIndicies = 304,
        GetExistingRevisionNames = 305,
        GetDesignContextSubstitutedLinkIds = 306,
        GetSubstitutedLinkData = 307,
        ApplyDesignContextChangesToMainContext = 308,
        CancelDesignContextChanges = 309,
        GetFileReferenceObjectStorageHistory = 310,
        UpdateFileReferenceObjectVersionStorage = 311,
        GetCheckedOutFileReferenceObjectsWithChangedStorage = 312,
        GetObjectStagesHistory = 313,
        GetAliasedParameterInfo = 314,
        CheckComplexHierarchyLinks = 315,
        GetObjectsHasChildren = 316,
        GetRevisionsToRename = 317,
        /// <summary>
        /// RenameRevisions holds the highest code, 318; a member appended after it without a value
        /// would get 319, while one given an already used value would share that code without any
        /// compiler error.
        /// </summary>
        RenameRevisions = 318,
    }
}
