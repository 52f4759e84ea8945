/*
 * Numbers the system fields of database records, with s_NotSystem at zero for a field that is not
 * a system one. Members s_PK to s_InstanceMappingType, 1 to 55, pair by absolute value with the
 * negative constants of SystemFieldValues, s_X = n here against s_X = -n there, with a few
 * spelling differences and no -49. From __Alias__ at 56 the members carry plain names up to 697.
 * Most s_ members carry a NotNullable or Nullable(true) mark, and s_PK is also IsIdentity. Several
 * plain names are written twice; the second spelling is an alias sharing the number.
 */
using System;
using System.Xml.Schema;
using CommonSharpLibrary;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Values are plain numbers, not bit flags, and the enum has no Flags or DataContract mark:
    /// s_ObjectID | s_Version is 2 | 3 = 3, which reads back as s_Version alone.
    /// default(SystemFields) is s_NotSystem, since zero is that member; None is 410 and Unknown is
    /// 654, so neither is the zero value.
    /// </summary>
    public enum SystemFields
    {
        /// <summary>
        ///  Флаг того, что запись в базе данных является не системной
        /// </summary>
        [Nullable(true)]
        s_NotSystem = 0,

        /// <summary>
        ///  Первичный ключ записи.
        /// </summary>
        [NotNullable, IsIdentity]
        s_PK = 1,

        /// <summary>
        /// Идентификатор объекта(не меняется).
        /// </summary>
        [NotNullable]
        s_ObjectID = 2,

        /// <summary>
        /// Версия объекта.
        /// </summary>
        [NotNullable]
        s_Version = 3,

        /// <summary>
        /// Признак того, что запись актуальная.
        /// </summary>
        [NotNullable]
        s_ActualVersion = 4,

        /// <summary>
        /// Идентификатор клиентского представления.
        /// </summary>
        [NotNullable]
        s_ClientViewID = 5,

        /// <summary>
        /// Глобальный уникальный идентификатор версии.
        /// </summary>
        [NotNullable]
        s_Guid = 6,

        /// <summary>
        /// Признак того, что запись удалённая.
        /// </summary>
        [NotNullable]
        s_Deleted = 7,

        /// <summary>
        /// Признак того, что запись в состоянии "Create", "Edit", "Locked", "UndoCheckOut".
        /// </summary>
        [NotNullable]
        s_State = 8,

        /// <summary>
        /// Автор записи.
        /// </summary>
        [NotNullable]
        s_AuthorID = 9,

        /// <summary>
        /// Дата создания записи
        /// </summary>
        [NotNullable]
        s_CreationDate = 10,

        /// <summary>
        /// Редактор записи.
        /// </summary>
        [NotNullable]
        s_EditorID = 11,

        /// <summary>
        /// Дата редактирования записи.
        /// </summary>
        [NotNullable]
        s_EditDate = 12,

        /// <summary>
        /// Идентификатор класса.
        /// </summary>
        [NotNullable]
        s_ClassID = 13,

        /// <summary>
        /// Идентификатор объекта иерархии, для которого создан объект.
        /// </summary>
        [NotNullable]
        s_MasterID = 14,

        /// <summary>
        /// Идентификатор объекта иерархии, вложенный в которого находится объект.
        /// </summary>
        [NotNullable]
        s_ParentID = 15,

        /// <summary>
        /// Системный объект.
        /// </summary>
        [NotNullable]
        s_SystemObject = 16,

        /// <summary>
        /// Идентификатор объекта доступа.
        /// </summary>
        [NotNullable]
        s_AccessObjectID = 17,

        /// <summary>
        /// Порядковый номер использования версии объекта (отличается от версии, тем что он в обратной последовательности).
        /// </summary>
        [NotNullable]
        s_FirstUse = 18,

        /// <summary>
        /// Порядковый индекс объекта среди объектов родительского объекта (первый объект имеет индекс 0).
        /// </summary>
        [NotNullable]
        s_Order = 19,

        /// <summary>
        /// TransactionID того объекта, на основании которого создан данный объект.
        /// </summary>
        [NotNullable]
        s_SourceVersion = 20,

        /// <summary>
        /// В этом поле хранится идентификатор пользователя,
        /// если данная папка справочника является персональной для него.
        /// </summary>
        [NotNullable]
        s_PrivateFolderOwnerID = 21,

        /// <summary>
        /// Состояние, в котором находится данная версия объекта.
        /// </summary>
        [NotNullable]
        s_StageID = 22,

        /// <summary>
        /// Package - справочник
        /// </summary>
        [NotNullable, Obsolete]
        s_NomenclatureObjectID = 23,

        /// <summary>
        /// Объект, связанный со сборкой.
        /// </summary>
        [NotNullable, Obsolete]
        s_LinkedObjectID = 24,

        /// <summary>
        /// Класс объекта, на связанного со сборкой.
        /// </summary>
        [NotNullable, Obsolete]
        s_LinkedObjectClassID = 25,

        /// <summary>
        /// Ссылка на корень структуры изделия
        /// </summary>
        [NotNullable]
        s_ProductStructureID = 26,

        /// <summary>
        /// Объект, вставленный в структуру.
        /// </summary>
        [NotNullable]
        s_InsertedStructureID = 27,

        /// <summary>
        /// Идентификатор исходной ссылки на объект справочника внесенный оригиналом.
        /// </summary>
        [Nullable(true)]
        s_OriginalLinkId = 28,

        /// <summary>
        /// Ссылка на корень структуры теха
        /// </summary>
        [NotNullable]
        s_HierarchyLinkID = 29,

        /// <summary>
        /// Физический объект одного логического объекта (isPhysicalObject)
        /// </summary>
        [NotNullable]
        s_LogicalObjectGuid = 30,

        /// <summary>
        /// Элемент ревизий физического объекта
        /// </summary>
        [Nullable(true)]
        s_RevisionName = 31,

        /// <summary>
        /// Связь с объектом ревизий, за которым следит физический объект (isPhysicalObject)
        /// </summary>
        [NotNullable]
        s_AutoSelectRevision = 32,

        /// <summary>
        /// Идентификатор объекта авторизации, владелец объекта,
        /// если включено использоание объектов учетных записей, то можно задавать также пользователя или группу пользователей.
        /// </summary>
        [NotNullable]
        s_OwnerID = 33,

        /// <summary>
        /// Параметр результата работы функций K3_NewId, K3_Copy, K3_CopyMany,
        /// когда в параметрах для AccessID задано CurrentAccessLevel.
        /// </summary>
        [NotNullable]
        s_AccessLevel = 34,

        /// <summary>
        /// Признак того, что приложенный к объекту файл (isPhysicalObject) является последней ревизией
        /// (isActualRevision)
        /// </summary>
        [NotNullable]
        s_ActualRevision = 35,

        /// <summary>
        /// Наименование ревизии T-Flex (isRevision)
        /// </summary>
        [Nullable(true)]
        s_LastRevisionName = 36,

        /// <summary>
        /// Пользователь, от имени которого создается объект
        /// </summary>
        [NotNullable]
        s_OnBehalfOf = 37,

        /// <summary>
        /// Идентификатор учетной записи при создании объекта
        /// </summary>
        [NotNullable]
        s_CredentialId = 38,

        /// <summary>
        /// Counterpart is SystemFieldValues.s_StartDate = -39; it has no summary and allows nulls.
        /// StartDate at 601 and LINK_StartDate at 339 further down are separate members with
        /// numbers of their own.
        /// </summary>
        [Nullable(true)]
        s_StartDate = 39,

        /// <summary>
        /// Pairs with s_StartDate above and, like it, is marked Nullable(true); its counterpart is
        /// -40, while EndDate (215) and LINK_EndDate (337) are separate members.
        /// </summary>
        [Nullable(true)]
        s_EndDate = 40,

        /// <summary>
        /// Идентификатор контекста проектирования
        /// </summary>
        [NotNullable]
        s_DesignContextId = 41,

        /// <summary>
        /// Идентификатор объекта, из которого данная версия была скопирована при создании внесенной опечатки.
        /// </summary>
        [NotNullable]
        s_OriginalId = 42,

        /// <summary>
        /// Признак того, что объект был удален в каком-либо контексте проектирования
        /// </summary>
        [NotNullable]
        s_DeletedInDesignContext = 43,

        /// <summary>
        /// Признак того, что объект в рамках контекста проектирования отличается от своего оригинала
        /// </summary>
        [NotNullable]
        s_ConflictWithOriginal = 44,

        /// <summary>
        /// Первоначальное значение s_RevisionName (тоже, что и s_LastRevisionName, но варианта)
        /// </summary>
        [Nullable(true)]
        s_SourceRevisionName = 45,

        /// <summary>
        /// Дата статуса объекта
        /// </summary>
        [NotNullable]
        s_StageEditDate = 46,

        /// <summary>
        /// Counterpart is SystemFieldValues.s_ServerId = -47. ServerId at 574 and Server_ID at 573
        /// below are separate members with numbers of their own, not aliases of this one.
        /// </summary>
        [NotNullable]
        s_ServerId = 47,

        /// <summary>
        /// Counterpart is -48 in SystemFieldValues; after it the negative constants skip -49 and go
        /// on at -50.
        /// </summary>
        [NotNullable]
        s_MasterGroupID = 48,

        /// <summary>
        /// Negating any SystemFieldValues constant never gives 49, so this member has no negative
        /// counterpart. It carries no nullability mark, unlike s_MasterGroupID before it, and is
        /// neither s_MasterID (14) nor MasterObjectId (376).
        /// </summary>
        s_MasterObjectId = 49,

        /// <summary>
        /// Counterpart is SystemFieldValues.s_RevisionContainer = -50, spelled without the s after
        /// Revision; matching the two sets by name misses this pair, as it misses
        /// s_AutoSelectRevision (32) against s_AutoSelectRevisions (-32).
        /// </summary>
        [NotNullable]
        s_RevisionsContainer = 50,

        /// <summary>
        /// Counterpart -51; it carries no nullability mark. StructureType (614) and StructureTypeId
        /// (615, alias StructureTypeID) are separate members.
        /// </summary>
        s_StructureTypeId = 51,

        /// <summary>
        /// Counterpart -52; not the same as InstanceGroupGuid at 266, which has its own alias
        /// InstanceGroupGUID.
        /// </summary>
        s_InstanceGroupGuid = 52,

        /// <summary>
        /// Counterpart -53; the length constant kept beside SystemFieldValues,
        /// SystemInstanceSeqNumbersField.FieldLength, is 255. InstanceSequenceNumbers at 270 is a
        /// separate member.
        /// </summary>
        [NotNullable]
        s_InstanceSeqNumbers = 53,

        /// <summary>
        /// Counterpart -54; IsStandaloneProduct at 306 and StandaloneProduct at 600 are separate
        /// members.
        /// </summary>
        s_IsStandaloneProduct = 54,

        /// <summary>
        /// The counterpart is -55.
        /// </summary>
        s_InstanceMappingType = 55,

        // Fields that the server's query builders name; a second spelling of a name is the same member.
        __Alias__ = 56,
        /// <summary>
        /// From __Alias__ at 56 the numbers rise by one from member to member up to 697, and the 31
        /// aliases, such as AccessID below, take no number of their own, so every number from 56 to
        /// 697 is in use. A new member given a used number becomes an alias of that member, not a
        /// new field. _ObjectState (57) and ObjectState (452) are different members.
        /// </summary>
        _ObjectState = 57,
        Access = 58,
        AccessGroupConjuction = 59,
        AccessId = 60,
        /// <summary>
        /// AccessID and AccessId are both 60, so they compare equal, a switch may use only one of
        /// them as a case label, and ToString on 60 may print either spelling. Enum.Parse accepts
        /// both names and yields the same value, and GetNames lists both. The same holds for each
        /// alias below.
        /// </summary>
        AccessID = AccessId,
        /// <summary>
        /// AccessLevel is 61 while s_AccessLevel is 34; no alias in this part refers to an s_
        /// member, so the s_ members keep their own numbers.
        /// </summary>
        AccessLevel = 61,
        AccessLevelId = 62,
        AccessObjectId = 63,
        AccessObjId = 64,
        AccessOwnerID = 65,
        AccessRightsGroupID = 66,
        AccessRuleID = 67,
        ACLItemID = 68,
        ActionFinishTime = 69,
        ActionStartTime = 70,
        Active = 71,
        Activity = 72,
        ActivityDatesContainerKey = 73,
        ActivityEndDate = 74,
        ActivityFinishDate = 75,
        ActivityStartDate = 76,
        ActivityState = 77,
        ActivityStatus = 78,
        Actuality = 79,
        ActualLastVersion = 80,
        ActualRef = 81,
        ActualRevisionNumber = 82,
        /// <summary>
        /// 83, not s_ActualVersion (4); IsActualVersion (279) and VersionActual (663) are further
        /// separate members.
        /// </summary>
        ActualVersion = 83,
        AD_Conflict = 84,
        Added = 85,
        /// <summary>
        /// 86 here, while LinkSystemFields.AddedClientViewID has the implicit value 2, which in
        /// this enum is s_ObjectID; the two enums share names but not numbers, so a cast from one
        /// to the other lands on a different field.
        /// </summary>
        AddedClientViewID = 86,
        AddedClientViewId = AddedClientViewID,
        AggregatedData = 87,
        ApplicabilityInProductsTable = 88,
        AttachedFiles = 89,
        AttachmentId = 90,
        Author = 91,
        /// <summary>
        /// 92 with alias AuthorID, apart from s_AuthorID (9); Author (91) and ObjectAuthor (423)
        /// are separate.
        /// </summary>
        AuthorId = 92,
        AuthorID = AuthorId,
        AutoSelectRevision = 93,
        BaseRevisionGuid = 94,
        BeginDate = 95,
        BehalfofOid = 96,
        Bool2 = 97,
        Caption = 98,
        Card = 99,
        CatalogItemId = 100,
        ChangeDateTime = 101,
        ChangeListID = 102,
        ChangerId = 103,
        ChangesetId = 104,
        ChangeTime = 105,
        Checker = 106,
        CheckOutDate = 107,
        CheckOutUserId = 108,
        CheckStatus = 109,
        ChildCount = 110,
        ChildID = 111,
        ChildModifiedCount = 112,
        ChildObjectId = 113,
        Class = 114,
        ClassCategory = 115,
        /// <summary>
        /// Here the all-capital spelling holds the number 116 and Classes is its alias; Class (114)
        /// and ClassId (118) are separate members.
        /// </summary>
        CLASSES = 116,
        Classes = CLASSES,
        ClassGuid = 117,
        /// <summary>
        /// 118 with alias ClassID; s_ClassID is 13 and ClassGuid 117.
        /// </summary>
        ClassId = 118,
        ClassID = ClassId,
        ClassIdentifier = 119,
        Classifier = 120,
        Classifying = 121,
        ClassMasterObjectID = 122,
        ClassParameterId = 123,
        ClassTypeId = 124,
        ClientViewCode = 125,
        /// <summary>
        /// 126 with alias ClientViewID, apart from s_ClientViewID at 5 and ClientViewCode at 125.
        /// </summary>
        ClientViewId = 126,
        ClientViewID = ClientViewId,
        ClosedDate = 127,
        ClosedDesignContext = 128,
        Code = 129,
        Comment = 130,
        ComplexHierarchyObjectId = 131,
        ConfigurationDate = 132,
        ConfigurationID = 133,
        ConfiguratorGuid = 134,
        /// <summary>
        /// 135 here, while s_ConflictWithOriginal is 44; the ConflictWithOriginal enum type of this
        /// namespace is a separate type whose values do not line up with either number.
        /// </summary>
        ConflictWithOriginal = 135,
        ConflictWithSubstitutedLink = 136,
        ContextId = 137,
        ContextManagementObject = 138,
        ContextSpecified = 139,
        Count = 140,
        CreatedBy = 141,
        CreatedWhen = 142,
        CreatingDate = 143,
        CreationDate = 144,
        CreationDateTime = 145,
        CreationUserId = 146,
        Creator = 147,
        CreatorId = 148,
        CreatorUserId = 149,
        CredentialCardBegin = 150,
        CredentialCardEnd = 151,
        CredentialCardID = 152,
        CredentialId = 153,
        CredentialsId = 154,
        CredentialsOfUserCredentialId = 155,
        CredentialsOfUserId = 156,
        CredentialsTenantsCredentialId = 157,
        CredentialTargetWiki = 158,
        Current = 159,
        CurrentPrototypeEdition = 160,
        CurrentRevisionId = 161,
        CurrentStageDate = 162,
        CurrentStageId = 163,
        CurrentVersion = 164,
        CurrentVersionId = 165,
        /// <summary>
        /// D1 to D9 take 166 to 174 in order, so Dn is 165 + n: D4 is 169. They are separate
        /// members, not aliases.
        /// </summary>
        D1 = 166,
        D2 = 167,
        D3 = 168,
        D4 = 169,
        D5 = 170,
        D6 = 171,
        D7 = 172,
        D8 = 173,
        D9 = 174,
        DatabaseId = 175,
        DeleteChangeListID = 176,
        /// <summary>
        /// 177, apart from s_Deleted (7), IsDeleted (284) and ObjectDeleted (430).
        /// </summary>
        Deleted = 177,
        DeletedByCredentialId = 178,
        DeletedByUserId = 179,
        /// <summary>
        /// 180; LinkSystemFields.DeletedClientViewID is 3, which here is s_Version, so a cast
        /// between the enums turns one field into another.
        /// </summary>
        DeletedClientViewID = 180,
        DeletedInContext = 181,
        DeletedInDesignContext = 182,
        DeletedOnBehalfOf = 183,
        DeleteTime = 184,
        DeleteVersion = 185,
        DeletionMark = 186,
        DeletionStatus = 187,
        Description = 188,
        DesignConfiguration = 189,
        DesignContext = 190,
        DesignContextChangelistId = 191,
        /// <summary>
        /// 192, apart from s_DesignContextId at 41 and DesignContext at 190.
        /// </summary>
        DesignContextId = 192,
        DesignContextObjectId = 193,
        DesignContextObjectVersion = 194,
        DesignContextPath = 195,
        DesignIteration = 196,
        DesignPlan = 197,
        DesktopAccess = 198,
        DesktopID = 199,
        DesktopId = DesktopID,
        DirectoryType = 200,
        Disabled = 201,
        Draft = 202,
        DynamicLinkOperationInitiator = 203,
        Edit = 204,
        EditDate = 205,
        EditingDateTime = 206,
        EditionNumber = 207,
        Editor = 208,
        EditorId = 209,
        EditorUserId = 210,
        EditTime = 211,
        EffectivityWithoutConfigurationID = 212,
        EmployeeId = 213,
        Encoding = 214,
        EndDate = 215,
        ErrorState = 216,
        ExecuteDate = 217,
        Executor = 218,
        File = 219,
        FileName = 220,
        FileSource = 221,
        FileStage = 222,
        FileType = 223,
        FinalFlag = 224,
        FinishDate = 225,
        FirstRevisionID = 226,
        FirstRevisionName = 227,
        FirstUse = 228,
        Flag = 229,
        FlagActual = 230,
        FlagInDevelopment = 231,
        Flags = 232,
        Folder = 233,
        FolderId = 234,
        ForRecycleBin = 235,
        GlobalID = 236,
        Group = 237,
        GroupId = 238,
        GroupID = GroupId,
        GroupObjectID = 239,
        /// <summary>
        /// 240 with alias GUID, apart from s_Guid (6) and ObjectGuid (434).
        /// </summary>
        Guid = 240,
        GUID = Guid,
        Hash = 241,
        HashView = 242,
        HasImage = 243,
        HaveMasterDeleted = 244,
        HaveSlaveDeleted = 245,
        Hidden = 246,
        Hier_s_HierarchyLinkID = 247,
        HierarchicalID = 248,
        HierarchicalOrderId = 249,
        HierarchyLink = 250,
        HierarchyLinkId = 251,
        HierarchyLinkID = HierarchyLinkId,
        HierarchyRecordID = 252,
        Icon = 253,
        /// <summary>
        /// 254 with alias ID; s_ID (566), IdField (259) and ObjectIdField (436) are separate
        /// members.
        /// </summary>
        Id = 254,
        ID = Id,
        Identifier = 255,
        IdentifierField = 256,
        IdentifierNumber = 257,
        Identity = 258,
        IdField = 259,
        IdOwner = 260,
        ImageID = 261,
        Index = 262,
        InheritanceLevel = 263,
        InsertedObjectStructure = 264,
        InsertionStructure = 265,
        InstanceGroupGuid = 266,
        InstanceGroupGUID = InstanceGroupGuid,
        InstanceGuid = 267,
        InstanceMappingType = 268,
        InstanceSequenceNumber = 269,
        InstanceSequenceNumbers = 270,
        InstanceType = 271,
        IntegerKey = 272,
        IntegrationGuid = 273,
        IntermidiateStructure = 274,
        InternalStop = 275,
        IsActual = 276,
        IsActualBranchless = 277,
        IsActualRevision = 278,
        IsActualVersion = 279,
        IsActualVersionsVersion = 280,
        IsArchive = 281,
        IsAvailable = 282,
        IsConfigurationProduct = 283,
        IsDeleted = 284,
        IsDesktopObject = 285,
        IsFile = 286,
        IsFolder = 287,
        IsGroup = 288,
        IsHidden = 289,
        IsInherit = 290,
        IsIPAddress = 291,
        IsLast = 292,
        IsLink = 293,
        IsLocked = 294,
        IsMain = 295,
        IsPlannedChange = 296,
        IsProtected = 297,
        IsPrototype = 298,
        IsRecycled = 299,
        IsRelease = 300,
        IsRevisionsContainer = 301,
        IsSecondary = 302,
        IsService = 303,
        IsShared = 304,
        IsStandalone = 305,
        IsStandaloneProduct = 306,
        IsSystemObject = 307,
        IsTemplate = 308,
        IsUser = 309,
        IsVersionsContainer = 310,
        ItemOwner = 311,
        ItemStructure = 312,
        ItemStructureNumKey = 313,
        IterationId = 314,
        IterationNumber = 315,
        Key = 316,
        Kind = 317,
        Language = 318,
        LastEditDate = 319,
        LastInstanceStage = 320,
        LastProcessRunningStage = 321,
        LastRevisionName = 322,
        LastSavedVersion = 323,
        LastUpdateDate = 324,
        LastVersion = 325,
        LastVersionName = 326,
        LastVersionNumber = 327,
        LastWriteTime = 328,
        Left = 329,
        Level = 330,
        LifeCycleId = 331,
        LifeCyclePoint = 332,
        LifeCycleStage = 333,
        LifeCycleStateGuid = 334,
        LifeStageID = 335,
        Link = 336,
        LINK_EndDate = 337,
        /// <summary>
        /// Link_ID (338) and LinkId (345, alias LinkID) differ only by the underscore and letter
        /// case yet hold separate numbers, so a case-insensitive parse of link_id finds Link_ID
        /// only.
        /// </summary>
        Link_ID = 338,
        LINK_StartDate = 339,
        LINKED_OBJECT_ID = 340,
        LinkedInstanceId = 341,
        LinkedObjectId = 342,
        LinkedParameterGroupId = 343,
        LinkGuid = 344,
        LinkId = 345,
        LinkID = LinkId,
        LinkNumber = 346,
        LinkType = 347,
        LoadVersion = 348,
        Local = 349,
        LocalId = 350,
        LocalizationLanguageId = 351,
        LocationInFolder = 352,
        Lock = 353,
        Locked = 354,
        LockedByArchiveCopy = 355,
        LockedByUser = 356,
        LockerId = 357,
        LockerUserID = 358,
        LogicalObjectGuid = 359,
        LogicalObjectGUID = LogicalObjectGuid,
        LogicalObjectGuidValue = 360,
        Login = 361,
        MacrosType = 362,
        MainId = 363,
        MainKey = 364,
        MainSystemFloatAttribute = 365,
        ManagedByAnyPlan = 366,
        ManagedByPlan = 367,
        MandatoryAccessClass = 368,
        MappingType = 369,
        MarkedToDelete = 370,
        MarkHierarchyLinkForDelete = 371,
        Master = 372,
        MasterGuid = 373,
        MasterId = 374,
        /// <summary>
        /// 374 with alias MasterID. LinkSystemFields.MasterID is 0, which here is s_NotSystem, and
        /// s_MasterID is 14, so the name MasterID stands for three different numbers across these
        /// enums.
        /// </summary>
        MasterID = MasterId,
        MasterObjectDesignContext = 375,
        MasterObjectId = 376,
        MasterObjectID = MasterObjectId,
        MasterPath = 377,
        MasterRecord = 378,
        MasterServerId = 379,
        /// <summary>
        /// 380; LinkSystemFields.MasterVersion is 7, which here is s_Deleted.
        /// </summary>
        MasterVersion = 380,
        MaxChangeListID = 381,
        MaxDesignContext = 382,
        MaxOrder = 383,
        MinChangeListID = 384,
        ModificationDate = 385,
        ModificationDateTime = 386,
        ModificationNumber = 387,
        Modificator = 388,
        Modified = 389,
        ModifiedBy = 390,
        ModifiedContentsFilesCount = 391,
        ModifiedDate = 392,
        ModifiedFilesCount = 393,
        ModifiedServer = 394,
        ModifiedWhen = 395,
        Modifier = 396,
        ModifierUserId = 397,
        ModifyDate = 398,
        ModifyingDate = 399,
        ModifyTime = 400,
        ModifyUtcDate = 401,
        Name = 402,
        NeedAccessAllow = 403,
        NextRevision = 404,
        NodeType = 405,
        NomenclatureCategory = 406,
        NomenclatureGroupId = 407,
        NomenclatureName = 408,
        NomenclatureType = 409,
        /// <summary>
        /// None is 410, not zero; an unset SystemFields is s_NotSystem, so comparing with None does
        /// not catch a default value. NoOperation (412) and NotExists (413) are separate members
        /// too.
        /// </summary>
        None = 410,
        NonSystemField = 411,
        NoOperation = 412,
        NotExists = 413,
        NotVerified = 414,
        Number = 415,
        ObjBranch = 416,
        ObjCreateDate = 417,
        ObjDeleted = 418,
        Object1 = 419,
        OBJECT_ID = 420,
        ObjectAccessID = 421,
        ObjectAccessLevel = 422,
        ObjectAuthor = 423,
        ObjectChangeset = 424,
        ObjectClass = 425,
        ObjectClassificationCode = 426,
        ObjectClassTypeID = 427,
        ObjectCreationDate = 428,
        ObjectCreationTime = 429,
        ObjectDeleted = 430,
        ObjectDesignContext = 431,
        ObjectErrorState = 432,
        ObjectFileDeleted = 433,
        ObjectGuid = 434,
        ObjectGUID = ObjectGuid,
        /// <summary>
        /// 435 with alias ObjectID, apart from s_ObjectID at 2.
        /// </summary>
        ObjectId = 435,
        ObjectID = ObjectId,
        ObjectIdField = 436,
        ObjectInstanceTypeId = 437,
        ObjectIteration = 438,
        ObjectKey = 439,
        ObjectLastAuthor = 440,
        ObjectLastChange = 441,
        ObjectLastEditor = 442,
        ObjectLinkId = 443,
        ObjectMasterReferenceId = 444,
        ObjectModificationDate = 445,
        ObjectOrder = 446,
        /// <summary>
        /// 447 with alias ObjectPk; ObjectPrimaryKey at 448 is separate.
        /// </summary>
        ObjectPK = 447,
        ObjectPk = ObjectPK,
        ObjectPrimaryKey = 448,
        ObjectPrototypeID = 449,
        ObjectRowType = 450,
        ObjectStage = 451,
        ObjectState = 452,
        ObjectStateId = 453,
        ObjectStatus = 454,
        ObjectStructure = 455,
        ObjectType = 456,
        /// <summary>
        /// Here the number 457 is held by the capital-D spelling ObjectTypeID and the lowercase-d
        /// ObjectTypeId is the alias.
        /// </summary>
        ObjectTypeID = 457,
        ObjectTypeId = ObjectTypeID,
        ObjectTypeStrictField = 458,
        ObjectVersion = 459,
        ObjectVersionFileId = 460,
        ObjectView = 461,
        ObjectViewID = 462,
        ObjLocked = 463,
        ObjOwner = 464,
        ObjType = 465,
        ObjVerDate = 466,
        ObjVersion = 467,
        OfflineUser = 468,
        OnBehalfOf = 469,
        OnlyProduct = 470,
        Order = 471,
        /// <summary>
        /// An alias with a different word, not only a different case: OrderId is Order, 471, so
        /// OrderId == Order is true, while OrderIndex (472) and s_Order (19) are separate.
        /// </summary>
        OrderId = Order,
        OrderIndex = 472,
        Original = 473,
        OriginalId = 474,
        OriginalLinkId = 475,
        OriginalObjectId = 476,
        OriginalVersionID = 477,
        Owner = 478,
        /// <summary>
        /// 479 with alias OwnerId, apart from s_OwnerID at 33 and Owner at 478.
        /// </summary>
        OwnerID = 479,
        OwnerId = OwnerID,
        OwnerObjectId = 480,
        OwnObject = 481,
        ParameterGroupId = 482,
        ParameterGroupObjectId = 483,
        ParameterId = 484,
        ParameterType = 485,
        Parent = 486,
        Parent_ID = 487,
        ParentCatalogFolder = 488,
        ParentClass = 489,
        ParentFK = 490,
        ParentGroupId = 491,
        /// <summary>
        /// 492 with alias ParentID; s_ParentID is 15 and Parent_ID 487.
        /// </summary>
        ParentId = 492,
        ParentID = ParentId,
        ParentItemId = 493,
        ParentIterationId = 494,
        ParentKey = 495,
        ParentL = 496,
        ParentLink = 497,
        ParentLinkId = 498,
        ParentObject = 499,
        /// <summary>
        /// 500 with alias ParentObjectID; LinkSystemFields.ParentObjectId is 10, which here is
        /// s_CreationDate.
        /// </summary>
        ParentObjectId = 500,
        ParentObjectID = ParentObjectId,
        ParentPrimaryKey = 501,
        ParentRecordId = 502,
        ParentReferenceId = 503,
        ParentRowID = 504,
        ParentStructure = 505,
        ParentStructureInstanceId = 506,
        PartGuid = 507,
        /// <summary>
        /// 508 here; LinkSystemFields.Path is 16, which in this enum is s_SystemObject, so a cast
        /// between the enums turns Path into s_SystemObject.
        /// </summary>
        Path = 508,
        PictureInfo = 509,
        /// <summary>
        /// 510 with alias Pk; s_PK (1), ObjectPK (447), Pk_Master (511) and PrimaryKey (514) are
        /// separate members.
        /// </summary>
        PK = 510,
        Pk = PK,
        Pk_Master = 511,
        PreOrder = 512,
        PreviousVersion = 513,
        PrimaryKey = 514,
        PrivateFolderId = 515,
        PrivateFolderOwnerId = 516,
        PrivateFolderOwnerID = PrivateFolderOwnerId,
        PrivateFolderPrototype = 517,
        PrivateFolderSign = 518,
        ProcessingTime = 519,
        PRODUCT_STRUCTURE_ID = 520,
        ProductStructure = 521,
        ProductStructureGuid = 522,
        ProductStructureId = 523,
        ProjectObjectId = 524,
        Prototype = 525,
        RealId = 526,
        RecordBeginDate = 527,
        RecordId = 528,
        RecordSize = 529,
        RecycleBinLinkId = 530,
        RecycleBinMoveDate = 531,
        Recycled = 532,
        Ref_O_ClassID = 533,
        Ref_s_HierarchyLinkID = 534,
        /// <summary>
        /// Ref_s_ObjectID (535) and Ref_s_PK (536) contain s_ member names but hold numbers of
        /// their own, not 2 or 1.
        /// </summary>
        Ref_s_ObjectID = 535,
        Ref_s_PK = 536,
        Reference = 537,
        ReferenceChild = 538,
        ReferenceClassId = 539,
        ReferencedObjectID = 540,
        ReferenceGroup = 541,
        ReferenceId = 542,
        ReferenceInfo = 543,
        ReferenceObjectId = 544,
        ReferenceParent = 545,
        ReferenceVersionId = 546,
        ReleaseDate = 547,
        RelevanceId = 548,
        ResultID = 549,
        Revision = 550,
        RevisionActuality = 551,
        RevisionCreationTime = 552,
        RevisionCreatorID = 553,
        RevisionCreatorName = 554,
        RevisionID = 555,
        RevisionId = RevisionID,
        RevisionModifiedBy = 556,
        RevisionModifiedByName = 557,
        RevisionModifiedTime = 558,
        RevisionName = 559,
        RevisionType = 560,
        RevisionUtcDate = 561,
        Right = 562,
        RootID = 563,
        RowId = 564,
        RSystemIdField = 565,
        /// <summary>
        /// The only member after 55 whose name starts with s_: 566, unrelated by number to
        /// s_ObjectID (2) or Id (254).
        /// </summary>
        s_ID = 566,
        SaveToAlternativeRepository = 567,
        SecondaryKey = 568,
        SecondId = 569,
        SecurityGroup = 570,
        SecurityObjectGuid = 571,
        SequenceNumber = 572,
        Server_ID = 573,
        ServerId = 574,
        ServerName = 575,
        ServerState = 576,
        ServerVersion = 577,
        ServiceData = 578,
        SessionId = 579,
        SetupDate = 580,
        SetupUserId = 581,
        Size = 582,
        SlaveLinkCount = 583,
        Sort = 584,
        SortOrder = 585,
        SortTable = 586,
        SourceObjectId = 587,
        SourceObjectIDParameterID = 588,
        SourceRevisionName = 589,
        SourceVersion = 590,
        SourceVersionName = 591,
        SpecificationPositionFlagId = 592,
        SpecificationPositionNumber = 593,
        Stage = 594,
        StageChangeDate = 595,
        StageEditDate = 596,
        /// <summary>
        /// 597 with alias StageId; s_StageID is 22 and WorkflowStageID 692.
        /// </summary>
        StageID = 597,
        StageId = StageID,
        Stages = 598,
        STAMP = 599,
        StandaloneProduct = 600,
        /// <summary>
        /// 601, apart from s_StartDate (39) and LINK_StartDate (339).
        /// </summary>
        StartDate = 601,
        State = 602,
        StateCode = 603,
        StateID = 604,
        StatementGuid = 605,
        StateRef = 606,
        Status = 607,
        StatusID = 608,
        StorageID = 609,
        StoragePlaceId = 610,
        StructType = 611,
        StructureID = 612,
        StructureTranslator = 613,
        StructureType = 614,
        StructureTypeId = 615,
        StructureTypeID = StructureTypeId,
        SubstitutedLink = 616,
        SubstitutedLinkId = 617,
        SubstitutedObjectId = 618,
        SubstitutedObjectVersion = 619,
        SubstitutionCriterion = 620,
        SubstitutionStructure = 621,
        SubType = 622,
        SubVersion = 623,
        SupportFiles = 624,
        SysKey = 625,
        SysLinksBack = 626,
        SysParentThisKey = 627,
        System = 628,
        SystemFlags = 629,
        SystemId = 630,
        SystemObject = 631,
        SystemObjectId = 632,
        SystemParameter1 = 633,
        SystemRecordID = 634,
        SystemType = 635,
        TableRow_Pk = 636,
        Template = 637,
        TemplateId = 638,
        Temporary = 639,
        Timestamp = 640,
        Title = 641,
        TreeID = 642,
        TreeParent = 643,
        TryGetValue = 644,
        Type = 645,
        /// <summary>
        /// 646 with alias TypeID; Type (645) and SubType (622) are separate.
        /// </summary>
        TypeId = 646,
        TypeID = TypeId,
        TypePosition = 647,
        /// <summary>
        /// 648 with alias UID; UniqueId (651) is separate.
        /// </summary>
        Uid = 648,
        UID = Uid,
        Undefined = 649,
        Unique = 650,
        UniqueId = 651,
        UniqueNumber = 652,
        UniqueRecordId = 653,
        /// <summary>
        /// 654 here, while DatabaseServerType.Unknown is -1; Undefined (649) is a separate member.
        /// </summary>
        Unknown = 654,
        UseAccessGroupID = 655,
        UseMark = 656,
        User = 657,
        ValidFrom = 658,
        ValidityDate = 659,
        ValidTo = 660,
        VaultId = 661,
        /// <summary>
        /// 662, apart from s_Version (3), ObjectVersion (459) and VersionNumber (677).
        /// </summary>
        Version = 662,
        VersionActual = 663,
        VersionActualStatus = 664,
        VersionAuthor = 665,
        VersionClassID = 666,
        VersionClientViewID = 667,
        VersionCreationTime = 668,
        VersionData = 669,
        VersionDeleted = 670,
        VersionEditor = 671,
        VersionEditTime = 672,
        VersionGUID = 673,
        VersionId = 674,
        VersionLast = 675,
        VersionName = 676,
        VersionNumber = 677,
        VersionsCount = 678,
        VersionSourceObjectId = 679,
        VersionState = 680,
        VersionStateId = 681,
        VersionType = 682,
        ViewId = 683,
        Visible = 684,
        WorkflowFinishDateTime = 685,
        WorkflowId = 686,
        WorkflowInitiatorID = 687,
        WorkflowInitiatorName = 688,
        WorkflowIterationCount = 689,
        WorkflowIterationNumber = 690,
        WorkflowRoute = 691,
        WorkflowStageID = 692,
        WorkflowStageIterationCount = 693,
        WorkflowStageIterationNumber = 694,
        WorkflowTargetDate = 695,
        Workspace = 696,
        /// <summary>
        /// The highest value, 697; Enum.GetValues ends with it, and 698 is the first number not yet
        /// in use.
        /// </summary>
        WorkspaceLocalStatus = 697
    }
}
