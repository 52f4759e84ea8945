/*
 * Holds upper-case variable names for facts about the connected database: its name, server,
 * version, edition, user and schema, and flags for feature support such as sequences or DROP IF
 * EXISTS.
 */
namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// These are const fields, so their values are compiled into calling assemblies, and changing
    /// one needs those callers rebuilt.
    /// </summary>
    public static class DatabasePreprocessorConstants
    {
        #region Переменные
        public const string Variable_CompatibilityLevel = "COMPATIBILITY_LEVEL";
        public const string Variable_DatabaseName = "DATABASE_NAME";
        public const string Variable_DatabaseServer = "DATABASE_SERVER";
        public const string Variable_DatabaseServerVersion = "DATABASE_SERVER_VERSION";
        public const string Variable_DatabaseServerVersionString = "DATABASE_SERVER_VERSION_STRING";
        /// <summary>
        /// Статус сертификации FSTEC для текущей СУБД.
        /// </summary>
        public const string Variable_IsFSTECCertified = "IS_FSTEC_CERTIFIED";
        /// <summary>
        /// These IS_SUPPORTED_ names line up with codes in SqlConsts.Features: DropIfExists,
        /// AlterIfExists, IncludeInIndexes, SupportsSequences and SupportsTypedSequences.
        /// </summary>
        public const string Variable_IsSupported_AlterIfExists = "IS_SUPPORTED_ALTERIFEXISTS";
        public const string Variable_IsSupported_DropIfExists = "IS_SUPPORTED_DROPIFEXISTS";
        public const string Variable_IsSupported_IncludeInIndexes = "IS_SUPPORTED_INCLUDEININDEXES";
        public const string Variable_IsSupported_Sequences = "IS_SUPPORTED_SEQUENCES";
        public const string Variable_IsSupported_TypedSequences = "IS_SUPPORTED_TYPEDSEQUENCES";
        public const string Variable_ServerEdition = "SERVER_EDITION";
        public const string Variable_UserName = "USER_NAME";
        /// <summary>
        /// Схема.
        /// </summary>
        public const string Variable_Schema = "SCHEMA";
        #endregion Переменные
    }
}
