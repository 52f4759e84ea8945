namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Each constant is minus the number of the same-named SystemFields member, for example s_PK =
    /// -1 and SystemFields.s_PK = 1. s_NotSystem has no entry here, since -0 would equal 0.
    /// </summary>
    public static class SystemFieldValues
    {
        public const int s_PK                         = -1;  //!< Первичный ключ записи.
        public const int s_ObjectID                   = -2;  //!< Идентификатор объекта (не меняется).
        public const int s_Version                    = -3;  //!< Версия объекта.
        public const int s_ActualVersion              = -4;  //!< Признак того, что запись актуальная.
        public const int s_ClientViewID               = -5;  //!< Идентификатор клиентского представления.
        public const int s_Guid                       = -6;  //!< Глобальный уникальный идентификатор версии.
        public const int s_Deleted                    = -7;  //!< Признак того, что запись удалённая.
        public const int s_State                      = -8;  //!< Признак того, что запись в состоянии "Create", "Edit", "Locked", "UndoCheckOut".
        public const int s_AuthorID                   = -9;  //!< Автор записи.
        public const int s_CreationDate               = -10; //!< Дата создания записи
        public const int s_EditorID                   = -11; //!< Редактор записи.
        public const int s_EditDate                   = -12; //!< Дата редактирования записи.
        public const int s_ClassID                    = -13; //!< Идентификатор класса.
        public const int s_MasterID                   = -14; //!< Идентификатор объекта иерархии, для которого создан объект.
        public const int s_ParentID                   = -15; //!< Идентификатор объекта иерархии, вложенный в которого находится объект.
        public const int s_SystemObject               = -16; //!< Системный объект.
        public const int s_AccessObjectID             = -17; //!< Идентификатор объекта доступа.
        public const int s_FirstUse                   = -18; //!< Порядковый номер использования версии объекта (отличается от версии, тем что он в обратной последовательности).
        public const int s_Order                      = -19; //!< Порядковый индекс объекта среди объектов родительского объекта (первый объект имеет индекс 0).
        public const int s_SourceVersion              = -20; //!< TransactionID того объекта, на основании которого создан данный объект.
        public const int s_PrivateFolderOwnerID       = -21; //!< В этом поле хранится идентификатор пользователя, если данная папка справочника является персональной для него.
        public const int s_StageID                    = -22; //!< Состояние, в котором находится данная версия объекта.

        /// <summary>
        /// Declared out of numeric order, so locate constants by value rather than by position in
        /// this file.
        /// </summary>
        public const int s_StageEditDate              = -46; //!< Дата статуса объекта

        
        /// <summary>
        /// The obsolete constants remain defined, so -23 to -25 stay reserved. Using them draws
        /// compiler warnings.
        /// </summary>
        [System.Obsolete]
        public const int s_NomenclatureObjectID       = -23; //!< Package - справочник

        [System.Obsolete]
        public const int s_LinkedObjectID             = -24; //!< Объект, связанный со сборкой.

        [System.Obsolete]
        public const int s_LinkedObjectClassID        = -25; //!< Класс объекта, на связанного со сборкой.

        public const int s_ProductStructureID         = -26; //!< Ссылка на корень структуры изделия
        public const int s_InsertedStructureID        = -27; //!< Объект, вставленный в структуру.
        public const int s_OriginalLinkId             = -28; //!< Идентификатор исходной ссылки на объект справочника внесенный оригиналом.
        public const int s_HierarchyLinkID            = -29; //!< Ссылка на корень структуры теха

        public const int s_LogicalObjectGuid          = -30; //!< Физический объект одного логического объекта (isPhysicalObject)

        public const int s_RevisionName               = -31; //!< Элемент ревизий физического объекта
        /// <summary>
        /// The name is plural here but singular in SystemFields (s_AutoSelectRevision). Both refer
        /// to number 32.
        /// </summary>
        public const int s_AutoSelectRevisions        = -32; //!< Связь с объектом ревизий, за которым следит физический объект (isPhysicalObject)

        public const int s_OwnerID                    = -33;  //!< Идентификатор объекта авторизации, владелец объекта,
                                                              //   если включено использоание объектов учетных записей, то можно задавать
                                                              //   также пользователя или группу пользователей.
        public const int s_AccessLevel                = -34;  //!< Параметр результата работы функций K3_NewId, K3_Copy, K3_CopyMany,
                                                              //   когда в параметрах для AccessID задано CurrentAccessLevel.

        public const int s_ActualRevision             = -35;  //!< Признак того, что приложенный к объекту файл (isPhysicalObject) является последней ревизией (isActualRevision)
        public const int s_LastRevisionName           = -36;  //!< Наименование ревизии T-Flex (isRevision)

        public const int s_OnBehalfOf                 = -37;  //!< Пользователь, от имени которого создается объект

        public const int s_CredentialId               = -38;  //!< Идентификатор учетной записи при создании объекта
        public const int s_StartDate                  = -39;
        public const int s_EndDate                    = -40;
        public const int s_DesignContextId            = -41;  //!< Идентификатор контекста проектирования
        public const int s_OriginalId                 = -42;  //!< Идентификатор объекта, из которого данная версия была скопирована при создании внесенной опечатки.
        public const int s_DeletedInDesignContext     = -43;  //!< Признак того, что объект был удален в каком-либо контексте проектирования
        public const int s_ConflictWithOriginal       = -44;  //!< Признак того, что объект в рамках контекста проектирования отличается от своего оригинала
        public const int s_SourceRevisionName         = -45;  //!< Первоначальное значение s_RevisionName (тоже, что и s_LastRevisionName, но варианта)

        /// <summary>
        /// No constant uses -49, although SystemFields defines s_MasterObjectId = 49.
        /// </summary>
        public const int s_ServerId                   = -47;  //!< ID сервера

        /// <summary>
        /// This value matches SystemFields.s_MasterGroupID = 48.
        /// </summary>
        public const int s_MasterGroupID              = -48;  //!< ID группы для контроля доступа во время репликационной операции

        /// <summary>
        /// The name is singular here but s_RevisionsContainer in SystemFields. Both refer to 50.
        /// </summary>
        public const int s_RevisionContainer          = -50;

        public const int s_StructureTypeId            = -51;

        public const int s_InstanceGroupGuid          = -52;

        /// <summary>
        /// Values in this field are limited to SystemInstanceSeqNumbersField.FieldLength, which is
        /// 255.
        /// </summary>
        public const int s_InstanceSeqNumbers         = -53;  //!< ID объекта структуры и номера экземпляров, которые объект представляет
        
        /// <summary>
        /// This value matches SystemFields.s_IsStandaloneProduct = 54.
        /// </summary>
        public const int s_IsStandaloneProduct        = -54;  //!< Признак того, что объект является пустой структурой в справочнике с экземплярами

        public const int s_InstanceMappingType        = -55;
    }

    /// <summary>
    /// Holds the length limit for the s_InstanceSeqNumbers field (-53 / 53).
    /// </summary>
    public static class SystemInstanceSeqNumbersField
    {
        /// <summary>
        /// A value longer than 255 does not fit this limit.
        /// </summary>
        public const int FieldLength = 255;
    }
}
