/*
 * Builds SQL Server spellings of table, field, function, constraint, alias, procedure and database
 * names by passing each request on to MsSqlExtensions, together with the schema and platform
 * version held by the DatabaseNaming base. The class adds no state of its own: every result
 * depends only on the arguments, Schema and PlatformVersion.
 */
using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.SqlServer
{
    /// <summary>
    /// Класс, обеспечивающий работу с именами таблиц, полей, и представлений в БД.
    /// </summary>
    internal sealed class SqlServerNaming : DatabaseNaming
    {

        /// <summary>
        /// Fixes the server type to SqlServer, so callers supply only the schema and platform
        /// version.
        /// </summary>
        public SqlServerNaming(string schema, Version platformVersion)
        : base(schema, DatabaseServerType.SqlServer, platformVersion)
        { }

        /// <summary>
        /// SQL Server variables are written with a leading "@".
        /// </summary>
        protected override string VariableNamePrefix
        {
            get { return "@"; }
        }

        /// <summary>
        /// The string overloads here and in GetFieldName pass an extra true flag to
        /// MsSqlExtensions, which the Enum overloads leave out.
        /// </summary>
        public override string GetTableName(string tableName, string alias, bool temporary)
        {
            return MsSqlExtensions.GetTableName(Schema, tableName, alias, temporary, PlatformVersion, true);
        }

        public override string GetTableName(Enum tableName, string alias, bool temporary)
        {
            return MsSqlExtensions.GetTableName(Schema, tableName, alias, temporary, PlatformVersion);
        }

        public override string GetTableNameOnly(string tableName)
        {
            return MsSqlExtensions.GetTableNameOnly(Schema, tableName);
        }

        public override string GetFieldName(string table, string fieldName, string alias)
        {
            return MsSqlExtensions.GetFieldName(Schema, table, fieldName, alias, PlatformVersion, true);
        }

        public override string GetFieldName(Enum table, Enum fieldName, string alias)
        {
            return MsSqlExtensions.GetFieldName(Schema, table, fieldName, alias, PlatformVersion);
        }

        /// <summary>
        /// Goes through GetTableFunction with a null alias, so a plain function call and an aliased
        /// table function are built by the same MsSqlExtensions path.
        /// </summary>
        public override string GetFunction(bool system, string function, params object[] arguments)
        {
            return GetTableFunction(system, function, null, arguments);
        }

        /// <summary>
        /// Calls MsSqlExtensions directly with a null alias, because GetTableFunction has no way to
        /// pass noPlatformAliasCheck on.
        /// </summary>
        public override string GetFunction(bool system, string function, bool noPlatformAliasCheck, params object[] arguments)
        {
            return MsSqlExtensions.GetTableFunction(Schema, system, function, (string)null, PlatformVersion, noPlatformAliasCheck, arguments);
        }

        public override string GetTableFunction(bool system, string function, string alias, params object[] arguments )
        {
            return MsSqlExtensions.GetTableFunction(Schema, system, function, alias, PlatformVersion, arguments);
        }

        public override string GetConstraintName(string constraintName)
        {
            return MsSqlExtensions.GetConstraintName(Schema, constraintName, PlatformVersion);
        }

        public override string GetAlias(string alias)
        {
            return MsSqlExtensions.GetAlias(Schema, alias, PlatformVersion);
        }

        public override string GetProcedure(string procedure, params object[] arguments)
        {
            return MsSqlExtensions.GetProcedure(Schema, procedure, PlatformVersion, arguments);
        }

        /// <summary>
        /// The only member that passes neither Schema nor PlatformVersion on.
        /// </summary>
        public override string GetDatabaseName(string databaseName)
        {
            return MsSqlExtensions.GetDatabaseName(databaseName);
        }

        /// <summary>
        /// A single shared instance, built once with the "[dbo]" schema and version V2008R2,
        /// whatever server it is later used against.
        /// </summary>
        public static SqlServerNaming Instance { get; } = new SqlServerNaming("[dbo]", DatabaseVersions.SqlServer.V2008R2);
    }
}
