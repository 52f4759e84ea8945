using System;
using System.Xml.Schema;
using CommonSharpLibrary;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Each member's number is the negation of the same-named constant in SystemFieldValues, for
    /// example s_Guid = 6 and -6. s_NotSystem = 0 has no counterpart there. The Obsolete members
    /// stay defined, so 23 to 25 remain taken. NotNullable and Nullable(true) mark column
    /// nullability. Several of the last members carry neither attribute.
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
        /// This field is nullable, like s_EndDate below, so a record may lack either bound.
        /// </summary>
        [Nullable(true)]
        s_StartDate = 39,

        /// <summary>
        /// This field is nullable and is paired with s_StartDate (39). Its counterpart value is
        /// -40.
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
        /// The counterpart in SystemFieldValues is -47, which is declared there after -46.
        /// </summary>
        [NotNullable]
        s_ServerId = 47,

        /// <summary>
        /// The counterpart is -48.
        /// </summary>
        [NotNullable]
        s_MasterGroupID = 48,

        /// <summary>
        /// No -49 constant exists in SystemFieldValues, so mapping by negation finds no value for
        /// this field. It carries no nullability attribute.
        /// </summary>
        s_MasterObjectId = 49,

        /// <summary>
        /// The counterpart is named s_RevisionContainer (-50), with a different spelling, so pair
        /// these two by number rather than by name.
        /// </summary>
        [NotNullable]
        s_RevisionsContainer = 50,

        /// <summary>
        /// The counterpart is -51. This field carries no nullability attribute.
        /// </summary>
        s_StructureTypeId = 51,

        /// <summary>
        /// The counterpart is -52. This field carries no nullability attribute.
        /// </summary>
        s_InstanceGroupGuid = 52,

        /// <summary>
        /// The length limit for this field is SystemInstanceSeqNumbersField.FieldLength, which is
        /// 255.
        /// </summary>
        [NotNullable]
        s_InstanceSeqNumbers = 53,

        /// <summary>
        /// The counterpart is -54. This field carries no nullability attribute.
        /// </summary>
        s_IsStandaloneProduct = 54,

        /// <summary>
        /// This is the last member and has no trailing comma, so add one before appending a field.
        /// The counterpart is -55.
        /// </summary>
        s_InstanceMappingType = 55
    }
}
