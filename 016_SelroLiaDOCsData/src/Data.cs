/*
 * Holds shared constants and enumerations for the extended-parameter tables, and option, mode and
 * result values for import, export, loading and class editing. ExtendedParameters groups type
 * codes, table aliases, field enums and table enums. On each ValueTables member, KeyDescription
 * attributes tie its value type to a code under the TypeKey scheme, a code under the Oracle scheme
 * and an alias; their string literals repeat the Consts, ConstsOracle and Aliases values. Most
 * top-level enums are data contracts, so only members carrying EnumMember belong to the serialized
 * contract. The enums marked Flags are bit sets combined with |, and the interfaces declare
 * members only.
 */
using System;
using System.Runtime.Serialization;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Static container with no state of its own; its nested classes and enums are reached by
    /// qualified names such as ExtendedParameters.Consts.TypeText.
    /// </summary>
    public static class ExtendedParameters
    {
        /// <summary>
        /// Type codes under the TypeKey scheme. Each value equals the first argument of the
        /// matching TypeKey KeyDescription on ValueTables: TypeDateTime "DateTime" sits on
        /// ExtendedDateTimeValues. A change here must be copied by hand into that attribute
        /// literal.
        /// </summary>
        public static class Consts
        {
            #region ТипыЗначений

            /// <summary>
            /// The string "TypeKey" is the same literal passed as the second KeyDescription
            /// argument for this scheme on every ValueTables member.
            /// </summary>
            public const string TypeKey = "TypeKey";
            /// <summary>
            /// BigInt is the one type whose code is "Bi" both here and in ConstsOracle.TypeBigInt,
            /// so that code alone does not tell the two schemes apart.
            /// </summary>
            public const string TypeBigInt = "Bi";
            public const string TypeBoolean = "Bool";
            public const string TypeDateTime = "DateTime";
            public const string TypeDecimal = "Decimal";
            public const string TypeFloat = "Float";
            public const string TypeGuid = "Guid";
            public const string TypeInt = "Int";
            public const string TypeMoney = "Money";
            public const string TypeReal = "Real";
            public const string TypeSmallInt = "SmallInt";
            public const string TypeText = "Text";
            public const string TypeTinyInt = "TinyInt";

            #endregion

            #region Другое

            /// <summary>
            /// The integer counterpart of DefaultValuesStorageGuid below. It equals the default of
            /// int, so an int storage id that was never assigned compares equal to it.
            /// </summary>
            public const int DefaultValuesStorageId = 0;
            public const int MaxTextFieldLength = 800;
            /// <summary>
            /// Declared static readonly rather than const because C# does not allow Guid constants;
            /// the value is built when Consts is initialized.
            /// </summary>
            public static readonly Guid DefaultValuesStorageGuid = new Guid("77777777-8BF4-48C9-BE2F-B5EA7249D560");

            #endregion
        }

        /// <summary>
        /// Each alias equals the first argument of the KeyDescription marked isDefault: true on the
        /// matching ValueTables member; "extInt" sits on ExtendedIntValues, whose name is that
        /// attribute's second argument.
        /// </summary>
        public static class Aliases
        {
            #region ТипыЗначений

            public const string ExtendedBigIntValues = "extBigInt";
            public const string ExtendedBooleanValues = "extBool";
            public const string ExtendedDateTimeValues = "extDateTime";
            public const string ExtendedDecimalValues = "extDecimal";
            public const string ExtendedFloatValues = "extFloat";
            public const string ExtendedGuidValues = "extGuid";
            public const string ExtendedIntValues = "extInt";
            public const string ExtendedMoneyValues = "extMoney";
            public const string ExtendedRealValues = "extReal";
            public const string ExtendedSmallIntValues = "extSmallInt";
            public const string ExtendedTextValues = "extText";
            public const string ExtendedTinyIntValues = "extTinyInt";

            #endregion
        }

        /// <summary>
        /// Two-letter codes for the same value types under a second scheme. Its TypeKey,
        /// "TypeKeyOracle", differs from Consts.TypeKey, so both schemes sit side by side on each
        /// ValueTables member.
        /// </summary>
        public static class ConstsOracle
        {
            #region ТипыЗначений

            public const string TypeKey = "TypeKeyOracle";
            public const string TypeBigInt = "Bi";
            public const string TypeBoolean = "Bl";
            public const string TypeDateTime = "Dt";
            public const string TypeDecimal = "Dc";
            public const string TypeFloat = "Fl";
            public const string TypeGuid = "Gu";
            public const string TypeInt = "In";
            public const string TypeMoney = "Mn";
            public const string TypeReal = "Rl";
            public const string TypeSmallInt = "Si";
            public const string TypeText = "Tx";
            public const string TypeTinyInt = "Ti";

            #endregion
        }

        /// <summary>
        /// Field name sets, one enum per table or view. Each member's number follows declaration
        /// order from 0, so inserting a member in the middle renumbers every later one for code
        /// that stores or compares the numbers.
        /// </summary>
        public static class Fields
        {
            #region ExtendedParameters

            /// <summary>
            /// Five members, 0 through 4; ObjectID, ObjectVersion and ClientViewID take the same
            /// relative order as in Values.
            /// </summary>
            public enum AutoView
            {
                ObjectID,
                ObjectVersion,
                ClientViewID,
                ReferenceMasterPath,
                ReferenceStoragePlaceId,
            }

            #endregion

            #region ExtendedParameterListValues

            public enum ExtendedParameterListValues
            {
                Guid,
                ParameterID,
                Name,
                Value,
                Icon,
                Order,
            }

            #endregion

            #region ExtendedParameterRefLinks

            /// <summary>
            /// PK = 0 through Comment = 6. PK and Guid take 0 and 1 here, in ExtendedParameters and
            /// in ExtendedParametersStorages alike, but Guid is 0 in ExtendedParameterListValues.
            /// </summary>
            public enum ExtendedParameterRefLinks
            {
                PK,
                Guid,
                ParameterGuid,
                GroupGuid,
                ClassGuid,
                Alias,
                Comment,
            }

            #endregion

            #region ExtendedParameters

            /// <summary>
            /// Shares its name with the outer static class. Inside Fields the simple name finds
            /// this enum first, so the outer class must be named in full from here. Eighteen
            /// members, PK = 0 through PreviousState = 17.
            /// </summary>
            public enum ExtendedParameters
            {
                PK,
                Guid,
                Type,
                Caption,
                Comment,
                Format,
                DefaultValue,
                Length,
                UnitGuid,
                ListType,
                Editable,
                ActivityStatus,
                SystemType,
                CalculationType,
                State,
                ExtendedOptions,
                UserControl,
                PreviousState
            }

            #endregion

            #region ExtendedParametersStorages

            public enum ExtendedParametersStorages
            {
                PK,
                Guid,
                Name,
                Comment,
                LogTableName,
            }

            #endregion

            #region GroupParametersView

            /// <summary>
            /// Two members, GroupID = 0 and ParameterID = 1.
            /// </summary>
            public enum GroupParametersView
            {
                GroupID,
                ParameterID,
            }

            #endregion

            #region Values

            /// <summary>
            /// Ten members, PK = 0 through UniqueRecordId = 9.
            /// </summary>
            public enum Values
            {
                PK,
                GroupID,
                ObjectID,
                ObjectVersion,
                ClientViewID,
                ParameterID,
                Value,
                VaultId,
                NoOperation,
                UniqueRecordId,
            }

            #endregion
        }

        #region Таблицы

        /// <summary>
        /// Every member here, in StorageTables and in ValueTables carries TableCategory with
        /// "ExtendedParameters" and null, so all three enums fall under one category.
        /// </summary>
        public enum Tables
        {
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedParameters,

            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedParameterListValues,

            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedParameterRefLinks,
        }

        public enum StorageTables
        {
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedParametersStorages,
        }

        /// <summary>
        /// Twelve members, one per value type, each with three KeyDescription attributes: its code
        /// under "TypeKey", its code under "TypeKeyOracle", and its alias, which is paired with the
        /// member's own name and marked isDefault: true. For example, ExtendedMoneyValues maps
        /// "Money", "Mn" and "extMoney". These literals repeat Consts, ConstsOracle and Aliases
        /// instead of referencing them, so both places must be kept in step.
        /// </summary>
        public enum ValueTables
        {
            /// <summary>
            /// Declaration order is not alphabetical, so ordinal 0 is ExtendedDateTimeValues and
            /// ExtendedGuidValues is 11.
            /// </summary>
            [KeyDescription(@"DateTime", @"TypeKey")]
            [KeyDescription(@"Dt", @"TypeKeyOracle")]
            [KeyDescription(@"extDateTime", @"ExtendedDateTimeValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedDateTimeValues,

            [KeyDescription(@"Text", @"TypeKey")]
            [KeyDescription(@"Tx", @"TypeKeyOracle")]
            [KeyDescription(@"extText", @"ExtendedTextValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedTextValues,

            [KeyDescription(@"TinyInt", @"TypeKey")]
            [KeyDescription(@"Ti", @"TypeKeyOracle")]
            [KeyDescription(@"extTinyInt", @"ExtendedTinyIntValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedTinyIntValues,

            [KeyDescription(@"SmallInt", @"TypeKey")]
            [KeyDescription(@"Si", @"TypeKeyOracle")]
            [KeyDescription(@"extSmallInt", @"ExtendedSmallIntValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedSmallIntValues,

            [KeyDescription(@"Int", @"TypeKey")]
            [KeyDescription(@"In", @"TypeKeyOracle")]
            [KeyDescription(@"extInt", @"ExtendedIntValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedIntValues,

            /// <summary>
            /// Both scheme codes are "Bi", so a lookup of "Bi" finds this member under either
            /// scheme key.
            /// </summary>
            [KeyDescription(@"Bi", @"TypeKey")]
            [KeyDescription(@"Bi", @"TypeKeyOracle")]
            [KeyDescription(@"extBigInt", @"ExtendedBigIntValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedBigIntValues,

            [KeyDescription(@"Real", @"TypeKey")]
            [KeyDescription(@"Rl", @"TypeKeyOracle")]
            [KeyDescription(@"extReal", @"ExtendedRealValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedRealValues,

            [KeyDescription(@"Float", @"TypeKey")]
            [KeyDescription(@"Fl", @"TypeKeyOracle")]
            [KeyDescription(@"extFloat", @"ExtendedFloatValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedFloatValues,

            [KeyDescription(@"Money", @"TypeKey")]
            [KeyDescription(@"Mn", @"TypeKeyOracle")]
            [KeyDescription(@"extMoney", @"ExtendedMoneyValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedMoneyValues,

            [KeyDescription(@"Decimal", @"TypeKey")]
            [KeyDescription(@"Dc", @"TypeKeyOracle")]
            [KeyDescription(@"extDecimal", @"ExtendedDecimalValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedDecimalValues,

            /// <summary>
            /// The codes use "Bool" and "Bl" and the alias "extBool", the same string held by
            /// Aliases.ExtendedBooleanValues, while the member name spells out Boolean.
            /// </summary>
            [KeyDescription(@"Bool", @"TypeKey")]
            [KeyDescription(@"Bl", @"TypeKeyOracle")]
            [KeyDescription(@"extBool", @"ExtendedBooleanValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedBooleanValues,

            [KeyDescription(@"Guid", @"TypeKey")]
            [KeyDescription(@"Gu", @"TypeKeyOracle")]
            [KeyDescription(@"extGuid", @"ExtendedGuidValues", isDefault: true)]
            [Data.Structure.TableCategory(@"ExtendedParameters", null)]
            ExtendedGuidValues
        }

        #endregion
    }

    #region AdditionalFlags

    /// <summary>
    /// Each member is a single bit from 1 &lt;&lt; 0 to 1 &lt;&lt; 13, so any set ORs into one
    /// value and is tested with &amp; or HasFlag. For example, CountOnly | SkipBinaryData is 8 | 2
    /// = 10. HasFlag(None) returns true for every value, so None is checked by comparing with 0.
    /// </summary>
    [DataContractAttribute]
    [Flags]
    public enum AdditionalFlags
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        OmitHasChildrenCheck = 1 << 0,

        [EnumMember]
        SkipBinaryData = 1 << 1,

        [EnumMember]
        SkipLocalParameters = 1 << 2,

        [EnumMember]
        CountOnly = 1 << 3,

        [EnumMember]
        NotLoadObjects = 1 << 4,

        [EnumMember]
        CheckVersion = 1 << 5,

        [EnumMember]
        IteratorMode = 1 << 6,

        [EnumMember]
        HierarchyLinksOnly = 1 << 7,

        /// <summary>
        /// From here the bits run from 1 &lt;&lt; 8 = 256 to 1 &lt;&lt; 13 = 8192; a new flag takes
        /// 1 &lt;&lt; 14 to stay distinct from all of them.
        /// </summary>
        [EnumMember]
        CheckOnlyHasSubfolders = 1 << 8,
        [EnumMember]
        DisableQueryShrinking = 1 << 9,
        [EnumMember]
        OmitDesktops = 1 << 10,
        [EnumMember]
        ExceptDefaultValue = 1 << 11,
        [EnumMember]
        WindowsClient_LinkedObjectsRecursiveSearch = 1 << 12,
        /// <summary>Links are read as a hierarchy (no flat pass of the rows).</summary>
        [EnumMember]
        UseSuperHierarchy = 1 << 13,
    }

    #endregion

    #region ChangeClassType

    /// <summary>
    /// Default is 0, so a field of this type left unset reads as Default, not Allowed or Forbidden.
    /// </summary>
    [DataContractAttribute]
    public enum ChangeClassType
    {
        /// <summary>Тип не указан</summary>
        [EnumMember]
        Default,

        /// <summary>Разрешен переход в другой класс</summary>
        [EnumMember]
        Allowed,

        /// <summary>Запрещен переход в другой класс</summary>
        [EnumMember]
        Forbidden,
    }

    #endregion

    #region ChangeType

    /// <summary>
    /// Not marked Flags. Deleted = 3 equals Added | Changed in bits, so a bit test for Added also
    /// matches Deleted; compare whole values instead.
    /// </summary>
    [DataContractAttribute]
    public enum ChangeType
    {
        /// <summary>Изменений нет</summary>
        [EnumMember]
        None = 0,

        /// <summary>Добавлена новая версия объекта</summary>
        [EnumMember]
        Added = 1,

        /// <summary>Изменение в объекте</summary>
        [EnumMember]
        Changed = 2,

        /// <summary>Удаление объекта</summary>
        [EnumMember]
        Deleted = 3,
        /// <summary>
        /// Numbering jumps here to 4 and then 8, both powers of two, after 0 to 3 above.
        /// </summary>
        [EnumMember]
        NewFolders = 4,
        [EnumMember]
        NewVariants = 8,
    }

    #endregion

    #region ChangelistLoadType

    [DataContractAttribute]
    public enum ChangelistLoadType
    {
        [EnumMember]
        All,

        [EnumMember]
        WithLabel,

        [EnumMember]
        WithoutLabel,
    }

    #endregion

    #region CheckLinkResult

    /// <summary>
    /// NoError is 0, so a zeroed result reads as NoError; Exists and Recursion are 1 and 2.
    /// </summary>
    [DataContractAttribute]
    public enum CheckLinkResult
    {
        [EnumMember]
        NoError,

        [EnumMember]
        Exists,

        [EnumMember]
        Recursion,
    }

    #endregion

    #region ClassProperties

    /// <summary>
    /// Twenty members, 0 to 19 in declaration order, with no Flags attribute, so each value names a
    /// single property. New members go at the end to keep existing numbers.
    /// </summary>
    [DataContractAttribute]
    public enum ClassProperties
    {
        [EnumMember]
        Name,

        [EnumMember]
        Comment,

        [EnumMember]
        Icon,

        [EnumMember]
        Sealed,

        [EnumMember]
        Abstract,

        [EnumMember]
        UseBaseClassIcon,

        [EnumMember]
        CanCreateInRoot,

        [EnumMember]
        PropertiesDisplayType,

        [EnumMember]
        CreateFromPrototype,

        [EnumMember]
        SupportsSaveAndCreate,

        [EnumMember]
        ChangeCommandVisible,

        [EnumMember]
        UniqueIndex,

        [EnumMember]
        StageScheme,

        [EnumMember]
        DefaultStage,

        [EnumMember]
        Attributes,

        [EnumMember]
        CanChange,

        [EnumMember]
        InheritMasterClasses,

        [EnumMember]
        Hidden,

        [EnumMember]
        ObjectFormat,

        [EnumMember]
        SupportMultiAttachment,
    }

    #endregion

    #region ClientApplicationType

    /// <summary>Тип клиентского подключения к серверу DOCs</summary>
    [DataContractAttribute]
    public enum ClientApplicationType
    {
        [EnumMember]
        Default,

        [EnumMember]
        Demo,
    }

    #endregion

    #region CompatibilityWindowType

    [DataContractAttribute]
    public enum CompatibilityWindowType
    {
        [EnumMember]
        None,

        [EnumMember]
        Reference,

        [EnumMember]
        WorkingPage,
    }

    #endregion

    #region ConfigurationType

    [DataContractAttribute]
    public enum ConfigurationType
    {
        [EnumMember]
        ClientConfiguration,

        [EnumMember]
        WebConfiguration,
    }

    #endregion

    #region ConfigurationUseType

    /// <summary>
    /// DeniedForConfigurationList is 0, the value of a field that was never set.
    /// </summary>
    [DataContractAttribute]
    public enum ConfigurationUseType
    {
        /// <summary>Запреть для списка</summary>
        [EnumMember]
        DeniedForConfigurationList,

        /// <summary>Допустить только для списка</summary>
        [EnumMember]
        AllowedOnlyForConfigurationList,
    }

    #endregion

    #region CopyObjectsMode

    /// <summary>
    /// Copy = 0, CreateFromPrototype = 1, Move = 2. ClassProperties also has a CreateFromPrototype
    /// member, numbered 8 there; the two enums are unrelated types.
    /// </summary>
    [DataContractAttribute]
    public enum CopyObjectsMode
    {
        [EnumMember]
        Copy,

        [EnumMember]
        CreateFromPrototype,
        [EnumMember]
        Move,
    }

    #endregion

    #region DeletedLoadSettings

    [DataContractAttribute]
    public enum DeletedLoadSettings
    {
        [EnumMember]
        NotLoad,

        [EnumMember]
        Load,

        [EnumMember]
        DeletedOnly,
    }

    #endregion

    #region EditAction

    [DataContractAttribute]
    public enum EditAction
    {
        [EnumMember]
        Add,

        [EnumMember]
        Update,

        [EnumMember]
        Delete,
    }

    #endregion

    #region EventType

    [DataContractAttribute]
    public enum EventType
    {
        [EnumMember]
        Macro,

        [EnumMember]
        System
    }

    #endregion

    #region ExportDataLinkType

    /// <summary>
    /// Reference = 0 is explicit and the rest follow 1 to 7, ending with DesignContext = 7.
    /// EnumMember without a Value serializes the member name as written, ProductsApplilcability
    /// included, so renaming a member changes its serialized form.
    /// </summary>
    [DataContractAttribute]
    public enum ExportDataLinkType
    {
        [EnumMember]
        Reference = 0,

        [EnumMember]
        HierarchyGroup,

        [EnumMember]
        Link,

        [EnumMember]
        StructureTypes,

        [EnumMember]
        ProductsApplilcability,

        [EnumMember]
        StartProduct,

        [EnumMember]
        EndProduct,
        [EnumMember]
        DesignContext,
    }

    #endregion

    #region ExportDialogsMode

    /// <summary>
    /// All = 3 numerically equals ClientDialogs | WebDialogs (1 | 2), though the enum is not marked
    /// Flags and All is a member of its own.
    /// </summary>
    [DataContractAttribute]
    public enum ExportDialogsMode
    {
        [EnumMember]
        None,

        [EnumMember]
        ClientDialogs,

        [EnumMember]
        WebDialogs,

        [EnumMember]
        All,
    }

    #endregion

    #region ExportEncryptionMode

    /// <summary>
    /// Disabled = 0, Decrypted = 1, Encrypted = 2. These match ImportEncryptionMode name for name
    /// and number for number.
    /// </summary>
    [DataContractAttribute]
    public enum ExportEncryptionMode
    {
        /// <summary>Не использовать шифрацию и не выгружать данные шифрации</summary>
        [EnumMember]
        Disabled,

        /// <summary>Не использовать шифрацию, расшифровать объекты</summary>
        [EnumMember]
        Decrypted,

        /// <summary>Выгрузить с данными шифрации</summary>
        [EnumMember]
        Encrypted
    }

    #endregion

    #region ExportLinkedObjectsMode

    /// <summary>
    /// DependenciesWithStructure = 3 comes after All = 2, so a higher number does not mean more is
    /// exported; compare by member, not by order.
    /// </summary>
    [DataContractAttribute]
    public enum ExportLinkedObjectsMode
    {
        [EnumMember]
        None,

        /// <summary>Только зависимости экспортируемых объектов</summary>
        [EnumMember]
        Dependencies,

        /// <summary>Все связанные объекты и связи</summary>
        [EnumMember]
        All,

        /// <summary>Только зависимости экспортируемых объектов с их структурой</summary>
        [EnumMember]
        DependenciesWithStructure,
    }

    #endregion

    #region ExportMode

    [DataContractAttribute]
    public enum ExportMode
    {
        [EnumMember]
        Normal,

        [EnumMember]
        Incremental,
    }

    #endregion

    #region ExportObjectsMode

    [DataContractAttribute]
    public enum ExportObjectsMode
    {
        [EnumMember]
        None,

        [EnumMember]
        All,

        [EnumMember]
        Specified,

        [EnumMember]
        SpecifiedAndChildren,
    }

    #endregion

    #region ExportPartObjectNames

    /// <summary>
    /// Undefined = 0 and References = 1 here and in ImportPartObjectNames alike, so those two
    /// members agree numerically across both enums.
    /// </summary>
    [DataContractAttribute]
    public enum ExportPartObjectNames
    {
        [EnumMember]
        Undefined,

        /// <summary>Ссылки экспортируемые</summary>
        [EnumMember]
        References,
    }

    #endregion

    #region ExportPartState

    /// <summary>
    /// Stream = 0 and Files = 1, while ImportPartState has Files = 0, so a raw number cannot pass
    /// from one enum to the other.
    /// </summary>
    [DataContractAttribute]
    public enum ExportPartState
    {
        /// <summary>Поток</summary>
        [EnumMember]
        Stream,

        /// <summary>Файлы</summary>
        [EnumMember]
        Files,
    }

    #endregion

    #region ExportSettingsLoadDirection

    /// <summary>
    /// None has no initializer, and as the first member it gets 0. The rest are bits 1 to 64; for
    /// example, Parents | Children = 2 | 8 = 10. AllParents and AllChildren are separate bits from
    /// Parents and Children, so setting one does not set the other.
    /// </summary>
    [DataContractAttribute]
    [Flags]
    public enum ExportSettingsLoadDirection
    {
        [EnumMember]
        None,

        [EnumMember]
        Root = 1 << 0,

        [EnumMember]
        Parents = 1 << 1,

        [EnumMember]
        AllParents = 1 << 2,

        [EnumMember]
        Children = 1 << 3,

        [EnumMember]
        AllChildren = 1 << 4,
        [EnumMember]
        ReferencesObjects = 1 << 5,
        [EnumMember]
        BackwardReferencesObjects = 1 << 6,
    }

    #endregion

    #region ExtendedParameterInfoOptions

    /// <summary>
    /// Bits are not declared in order: 1, 2, 16 and 32 come first, then 4, 8 and 64. Default is
    /// SaveInBaseUnit | CanChangeUnit | Visible = 1 + 2 + 32 = 35. C# lets it name members declared
    /// after it, and since it is an EnumMember, the value 35 serializes as Default.
    /// </summary>
    [DataContractAttribute]
    [Flags]
    public enum ExtendedParameterInfoOptions
    {
        [EnumMember]
        None = 0,

        /// <summary>
        /// Required (16) is not part of Default, so a value built from Default does not have that
        /// bit until it is ORed in.
        /// </summary>
        [EnumMember]
        Default = SaveInBaseUnit | CanChangeUnit | Visible,

        /// <summary>Сохранять значения параметра в базовых единицах</summary>
        [EnumMember]
        SaveInBaseUnit = 1 << 0, // 1

        /// <summary>Разрешено изменять выбранную в параметре единицу</summary>
        [EnumMember]
        CanChangeUnit = 1 << 1, // 2

        /// <summary>Обязательный параметр</summary>
        [EnumMember]
        Required = 1 << 4, // 16

        /// <summary>Отображать параметр</summary>
        [EnumMember]
        Visible = 1 << 5, // 32
        /// <summary>
        /// These three take the bits 4, 8 and 64 left open above; the next free bit is 1 &lt;&lt; 7
        /// = 128.
        /// </summary>
        [EnumMember]
        CapacityNotRequired = 1 << 2,
        [EnumMember]
        RangeNotRequired = 1 << 3,
        [EnumMember]
        IsStringBoolean = 1 << 6,
    }

    #endregion

    #region GroupActivityStatus

    /// <summary>
    /// AccessDenied = 0 is what an unset field holds, so a zeroed status reads as AccessDenied, not
    /// Normal (2).
    /// </summary>
    [DataContractAttribute]
    public enum GroupActivityStatus
    {
        [EnumMember]
        AccessDenied,

        [EnumMember]
        NeedRegenerate,

        [EnumMember]
        Normal,
    }

    #endregion

    #region ICertificateSessionItems

    /// <summary>
    /// One lookup by certificate Guid; IImportContext exposes an instance through its
    /// CertificateSessionItems property.
    /// </summary>
    public interface ICertificateSessionItems
    {
        Common.Encryption.CertificateSessionItem GetOpenedCertificate(Guid certificateGuid);
    }

    #endregion

    #region IEntityLinkLoadSettings

    /// <summary>
    /// The collection type is read-only but the property has a setter, so a caller replaces the
    /// whole collection rather than adding to it.
    /// </summary>
    public interface IEntityLinkLoadSettings
    {
        System.Collections.Generic.IReadOnlyCollection<EntityLinkLoadSettings> Links { get; set; }
    }

    #endregion

    #region IImportContext

    /// <summary>
    /// Mode is reported as seven separate booleans, not one ImportMode value, so the interface
    /// itself does not stop more than one being true. The members declare registration calls keyed
    /// by GuidKey, an int source, a version and ImportedObjectType, and lookups keyed by Guid, old
    /// or new id and source.
    /// </summary>
    public interface IImportContext
    {
        bool IsMergeMode { get; }
        bool IsCloneMode { get; }
        bool IsSetupMode { get; }
        bool IsConvertMode { get; }
        bool IsDuplicateMode { get; }
        bool IsIncrementalMode { get; }
        bool IsBySettingsMode { get; }

        int SchemaVersion { get; }

        ICertificateSessionItems CertificateSessionItems { get; }

        bool SendVersionAndDates { get; }

        /// <summary>
        /// Typed as a mutable Dictionary, not a read-only view, so any holder of the context can
        /// add or remove entries.
        /// </summary>
        System.Collections.Generic.Dictionary<Guid, Guid> ConfigurationGuidReferencesToCheck { get; }

        /// <summary>Регистрация существующего информационного объекта, добавленного в кэш результатов поиска</summary>
        GuidKey RegisterExistingImportedObject(GuidKey key, ImportedObjectType type);

        /// <summary>Регистрация существующего информационного объекта по его идентификату, версии и типу</summary>
        /// <param name="key">Идентификатор импортируемого информационного объекта</param>
        /// <param name="source">СсылкаИД импортируемого информационного объекта</param>
        /// <param name="type">Тип импортируемого информационного объекта</param>
        /// <returns>Новый уникальный идентификатор информационного объекта</returns>
        GuidKey RegisterExistingImportedObject(GuidKey key, int source, ImportedObjectType type);

        /// <summary>Регистрация существующего информационного объекта по его идентификату, версии и типу</summary>
        /// <param name="key">Идентификатор импортируемого информационного объекта</param>
        /// <param name="source">СсылкаИД импортируемого информационного объекта</param>
        /// <param name="version">Версия импортируемого информационного объекта</param>
        /// <param name="type">Тип импортируемого информационного объекта</param>
        /// <returns>Новый уникальный идентификатор информационного объекта</returns>
        GuidKey RegisterExistingImportedObject(GuidKey key, int source, int version, ImportedObjectType type);

        /// <summary>Регистрация нового информационного объекта по его идентификату и типу</summary>
        void RegisterNewImportedObject(GuidKey newKey, int newSource, ImportedObjectType type);

        /// <summary>
        /// existingDatabaseId defaults to 0 when omitted, so an implementation cannot tell an
        /// omitted argument from an explicit 0.
        /// </summary>
        void RegisterImportedObject(GuidKey newKey, int newSource, ImportedObjectType type, bool updated, int existingDatabaseId = 0);

        void SetReplaceImportedStage(Guid guid, int stage);

        Guid FindNewGuid(Guid guid);

        /// <summary>
        /// Four overloads: by Guid, by old id and type, by old id with int source and type, and by
        /// old id with Guid source. The argument types pick the overload, so (int, Guid) selects
        /// the last one.
        /// </summary>
        int FindNewObject(Guid guid);
        int FindNewObject(int oldId, ImportedObjectType type);
        int FindNewObject(int oldId, int source, ImportedObjectType type);

        int FindNewObject(int oldId, Guid source);

        int FindNewUser(int oldId);

        /// <summary>
        /// Takes either a Guid or a new id with a Guid source, in the same shapes as two of the
        /// FindNewObject overloads.
        /// </summary>
        int FindOldObject(Guid guid);
        int FindOldObject(int newId, Guid source);

        void RegisterReferencePrivateFolderPrototype(Guid referenceGuid, int prototypeId);

        int GetNewIndexId(int oldId);

        /// <summary>
        /// A register and get pair keyed by group Guid. The getter returns int, which cannot be
        /// null, so a not-found result has to come back as an int value or an exception.
        /// </summary>
        void RegisterExistingDefaultParameterId(Guid groupId, int parameterId);
        int GetExistingDefaultParameterId(Guid groupId);
    }

    #endregion

    #region IconType

    /// <summary>Тип иконки</summary>
    [DataContractAttribute]
    public enum IconType
    {
        /// <summary>Группа параметров</summary>
        [EnumMember]
        ParameterGroup,

        /// <summary>Класс информационного объекта (в списке значений - Тип объекта)</summary>
        [EnumMember]
        ClassObject,

        /// <summary>Папка каталога</summary>
        [EnumMember]
        CatalogFolder,

        /// <summary>Группа диалогового окна</summary>
        [EnumMember]
        DialogGroup,

        /// <summary>Вкладка диалогового окна</summary>
        [EnumMember]
        DialogPage,

        /// <summary>Рабочая страница</summary>
        [EnumMember]
        WorkingPage,
    }

    #endregion

    #region ImportEncryptionMode

    [DataContractAttribute]
    public enum ImportEncryptionMode
    {
        /// <summary>Не использовать шифрацию и не загружать данные шифрации</summary>
        [EnumMember]
        Disabled,

        /// <summary>Не загружать данные шифрации, объекты, загруженные в зашифрованном виде, будут расшифрованны</summary>
        [EnumMember]
        Decrypted,

        /// <summary>Загруженные объекты зашифрованны согласно настройкам шифрации в базе данных</summary>
        [EnumMember]
        Encrypted,
    }

    #endregion

    #region ImportMode

    /// <summary>
    /// NewInstance = 0 through Merge = 3, then Clone, Setup and ConvertFromPreviousVersion continue
    /// as 4, 5 and 6.
    /// </summary>
    [DataContractAttribute]
    public enum ImportMode
    {
        [EnumMember]
        NewInstance,

        [EnumMember]
        Replace,

        [EnumMember]
        AddOnlyNew,

        [EnumMember]
        Merge,

        /// <summary>
        /// These three have no EnumMember. DataContractSerializer handles only EnumMember members
        /// of a DataContract enum, so 4, 5 and 6 are outside the serialized contract.
        /// IImportContext's IsCloneMode, IsSetupMode and IsConvertMode correspond to them by name.
        /// </summary>
        Clone,
        Setup,
        ConvertFromPreviousVersion,
    }

    #endregion

    #region ImportPartObjectNames

    [DataContractAttribute]
    public enum ImportPartObjectNames
    {
        [EnumMember]
        Undefined,

        [EnumMember]
        References,

        [EnumMember]
        UnresolvedLinks,

        [EnumMember]
        Accesses,

        [EnumMember]
        ImportedObjects,
    }

    #endregion

    #region ImportPartState

    /// <summary>
    /// Files is 0 here but 1 in ExportPartState; the two enums share no numbering.
    /// </summary>
    [DataContractAttribute]
    public enum ImportPartState
    {
        [EnumMember]
        Files,

        [EnumMember]
        Progress,

        [EnumMember]
        LockedObjects,

        [EnumMember]
        LinkedObjects,

        [EnumMember]
        ImportedObjects,
    }

    #endregion

    #region ImportedObjectType

    /// <summary>
    /// Unlike most enums here it has no DataContract attribute. ParameterGroup = 0 through
    /// ExtendedParameter = 8, and it is the type argument of the registration and lookup calls on
    /// IImportContext.
    /// </summary>
    public enum ImportedObjectType
    {
        ParameterGroup,
        Parameter,
        Class,
        Object,
        SignatureType,
        Stage,
        Scheme,
        Catalog,
        ExtendedParameter,
        /// <summary>
        /// Count equals the number of real types before it (9). It fits as an array size or loop
        /// bound. New types must go before it, or any table sized by Count will be too short.
        /// </summary>
        Count
    }

    #endregion

    #region InstancesMappingType

    /// <summary>Тип связи между объектами</summary>
    [DataContractAttribute]
    public enum InstancesMappingType
    {
        /// <summary>Нет связи</summary>
        [EnumMember]
        None,

        /// <summary>Прямая связь</summary>
        [EnumMember]
        Direct,

        /// <summary>Замещение</summary>
        [EnumMember]
        Replacement,

        /// <summary>Декомпозиция</summary>
        [EnumMember]
        Decomposition,

        /// <summary>Агрегация</summary>
        [EnumMember]
        Aggregation,

        /// <summary>Связь удалена, только для интерактивного отображения</summary>
        [EnumMember]
        SourceDeleted,
    }

    #endregion

    #region ItemListUseType

    /// <summary>
    /// Exclude = 0 is what an unset field holds, so an uninitialized setting reads as Exclude, not
    /// ListOnly.
    /// </summary>
    [DataContractAttribute]
    public enum ItemListUseType
    {
        /// <summary>Исключить список</summary>
        [EnumMember]
        Exclude,

        /// <summary>Только список</summary>
        [EnumMember]
        ListOnly,
    }

    #endregion

}
