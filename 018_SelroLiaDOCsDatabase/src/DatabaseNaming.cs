/*
 * Turns logical table, field, function, procedure, constraint, alias and database names into
 * platform-specific SQL text. Derived classes supply the actual formatting through the abstract
 * members, and the many public overloads route into them. Those overloads fill in a null alias,
 * `false` for temporary, a null table or `system = false`. The constructor fixes the schema,
 * platform and version, and derives the maximum object-name length from them once.
 * `CompatibleWith` uses that stored length to decide whether another server version can share this
 * instance. `GetVariableName` and `GetSequenceName` build derived names on top of
 * `GetTableNameOnly` and `GetTableName`.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database
{
    public abstract class DatabaseNaming
    {
        protected const string MsSqlVariablePrefix = "@";

        /// <summary>
        /// Empty by default, so `GetVariableName` adds no prefix unless a derived class overrides
        /// this property.
        /// </summary>
        protected virtual string VariableNamePrefix => string.Empty;

        public abstract string GetTableNameOnly(string tableName);

        public abstract string GetTableName(string tableName, string alias, bool temporary);

        public abstract string GetTableName(Enum tableName, string alias, bool temporary);

        public abstract string GetFieldName(string table, string fieldName, string alias);

        public abstract string GetFieldName(Enum table, Enum fieldName, string alias);

        public abstract string GetFunction(bool system, string function, params object[] arguments);

        public abstract string GetFunction(bool system, string function, bool noPlatformAliasCheck,
            params object[] arguments);

        public abstract string GetTableFunction(bool system, string function, string alias, params object[] arguments);

        public abstract string GetProcedure(string procedure, params object[] arguments);

        public abstract string GetConstraintName(string constraintName);

        public abstract string GetAlias(string alias);
        
        public abstract string GetDatabaseName(string databaseName);

        public string Schema { get; }

        public DatabaseServerType Platform { get; }

        public Version PlatformVersion { get; }

        /// <summary>
        /// Computed once in the constructor from `Platform` and `PlatformVersion` and never updated
        /// afterwards.
        /// </summary>
        public int MaxObjectsNameLength { get; }

        public DatabaseNaming(string schema, DatabaseServerType platform, Version platformVersion)
        {
            Schema = schema;
            Platform = platform;
            // The version must not be null because it feeds the name-length lookup on the next
            // line; the schema is stored without any check.
            PlatformVersion = platformVersion ?? throw new ArgumentNullException(nameof(platformVersion));
            MaxObjectsNameLength = platform.GetSystemObjectNameMaxLenUnsafe(platformVersion);
        }

        /// <summary>
        /// Two versions count as compatible when they are equal, or when the platform reports the
        /// same maximum object-name length for both. That length is the only version-derived value
        /// this class keeps.
        /// </summary>
        public virtual Boolean CompatibleWith(Version platformVersion)
        {
            if (platformVersion == null)
                throw new ArgumentNullException(nameof(platformVersion));

            // `System.Version` overloads `==` to compare by value, so an equal version held in a
            // separate instance also returns `true` here.
            if (platformVersion == PlatformVersion)
                return true;

            return MaxObjectsNameLength == Platform.GetSystemObjectNameMaxLenUnsafe(platformVersion);
        }

        /// <summary>
        /// Each table-name shortcut passes a null alias and, unless given, `false` for temporary to
        /// the abstract overload.
        /// </summary>
        public String GetTableName(String tableName)
        {
            return GetTableName(tableName, null, false);
        }

        public String GetTableName(Enum tableName)
        {
            return GetTableName(tableName, null, false);
        }

        public String GetTableName(String tableName, Boolean temporary)
        {
            return GetTableName(tableName, null, temporary);
        }

        public String GetTableName(Enum tableName, Boolean temporary)
        {
            return GetTableName(tableName, null, temporary);
        }

        public String GetTableName(String tableName, String alias)
        {
            return GetTableName(tableName, alias, false);
        }

        public String GetTableName(Enum tableName, string alias)
        {
            return GetTableName(tableName, alias, false);
        }

        /// <summary>
        /// Field shortcuts pass a null table and a null alias unless they are supplied.
        /// </summary>
        public String GetFieldName(String fieldName)
        {
            return GetFieldName(null, fieldName, null);
        }

        public String GetFieldName(Enum fieldName)
        {
            return GetFieldName(null, fieldName, null);
        }

        public String GetFieldName(String table, String fieldName)
        {
            return GetFieldName(table, fieldName, null);
        }

        public String GetFieldName(Enum table, Enum fieldName)
        {
            return GetFieldName(table, fieldName, null);
        }

        /// <summary>
        /// The enum field is turned into a string with `EnumToString`, so this mixed call reaches
        /// the all-string abstract overload.
        /// </summary>
        public String GetFieldName(String table, Enum fieldName)
        {
            return GetFieldName(table, fieldName.EnumToString(), null);
        }

        /// <summary>
        /// The shortcuts always request a non-system function (`system = false`).
        /// </summary>
        public String GetFunction(String function, params object[] arguments)
        {
            return GetFunction(false, function, arguments);
        }

        public String GetFunction(String function, bool noPlatformAliasCheck, params object[] arguments)
        {
            return GetFunction(false, function, noPlatformAliasCheck, arguments);
        }

        public virtual String EscapeVariableName(String variableName)
        {
            return variableName;
        }

        public string GetVariableName(string sourceVariableName)
        {
            // The name is first passed through the derived `GetTableNameOnly` and stripped of
            // parentheses; the prefix goes on only after that.
            return VariableNamePrefix + GetTableNameOnly(sourceVariableName).RemoveParentheses();
        }

        public virtual string GetSequenceName(string tableName, string sequenceName, string prefix = "SQ_")
        {
            // An explicit `sequenceName` takes priority; `tableName` is the source only when
            // `sequenceName` is null.
            var sourceName = CommonSqlExtensions.GetTableNameOnly(Schema, Platform, sequenceName ?? tableName);

            // A system prefix already present on the source name is kept. Otherwise the `prefix`
            // argument is used, and if that is empty too the name falls back to "SQ_" below.
            var systemPrefix = DbSystemObjectsNameFactory.FindSystemPrefix(sourceName);
            if (String.IsNullOrEmpty(systemPrefix))
                systemPrefix = prefix;

            // If removing the prefix leaves nothing, the raw `tableName` becomes the purpose part
            // instead.
            var sequencePurpose = DbSystemObjectsNameFactory.RemoveSystemPrefix(sourceName);

            // The generated name is run through `GetTableName`, so the result gets the same
            // platform formatting as any table name.
            return GetTableName(DbSystemObjectsNameFactory.GenerateSequenceName(Schema, Platform, PlatformVersion,
                String.IsNullOrEmpty(sequencePurpose) ? tableName : sequencePurpose,
                String.IsNullOrEmpty(systemPrefix) ? "SQ_" : systemPrefix));
        }
    }
}
