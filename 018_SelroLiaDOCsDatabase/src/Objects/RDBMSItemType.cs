/*
 * Lists the kinds of relational database objects, each with a fixed integer code, and tags every
 * kind except the zero member with a DatabasePlatform attribute naming the engines it applies to.
 * Several engines are joined with bitwise OR into one attribute argument. The attribute is
 * metadata, read through reflection rather than from the enum value.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Objects
{
    /// <summary>
    /// Тип объекта PRDMBS
    /// </summary>
    public enum RDBMSItemType
    {
        /// <summary>
        /// Zero is the default of any unset RDBMSItemType, and it carries no platform attribute, so
        /// no engine is attached to it.
        /// </summary>
        UnknownRDBMSItem = 0,

        /// <summary>
        /// Only PostgreSql is named here; this kind has no MSSQL tag.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.PostgreSql)]
        IsColumn = 1,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
        IsSystemTable = 2,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql)]
        IsTable = 3,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
        IsUserTable = 4,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql)]
        IsView = 5,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
        ExecIsStartup = 6,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
        IsExtendedProc = 7,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
        IsExecuted = 8,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql)]
        IsInlineFunction = 9,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql)]
        IsProcedure = 10,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql)]
        IsScalarFunction = 11,

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql)]
        IsTableFunction = 12,

        /// <summary>
        /// The only member whose attribute also names the Oracle engine.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.Oracle12с_Plus | DatabaseEngine.PostgreSql)]
        IsIndex = 13,
    }
}
