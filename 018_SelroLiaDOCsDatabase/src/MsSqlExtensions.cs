/*
 * Builds T-SQL text for SQL Server: bracketed and schema-qualified names for tables, fields,
 * functions and procedures; default-constraint names; inline literal values; and SQL type names.
 * It also converts between ParameterTypeId, SqlDbType and SQL Server type-name strings. Most
 * naming methods pass through AddBrackets, which asks DbSystemObjectsNameFactory for a platform
 * alias before bracketing; GetFieldName, GetTableName, GetTableFunction and GetProcedure add table
 * prefixes, schema, arguments and aliases on top of it. Escape renders CLR values as literals,
 * while GetValueParameterTypeID, GetSqlDbType, GetMaxSize, GetDbType and CreateParameter infer a
 * type and build SqlParameter objects. Three converters rewrite column default expressions read
 * from SQL Server, PostgreSQL or Oracle into SQL Server default expressions; the only shared state
 * is the readonly date bounds and the format constants.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Sequences;

namespace SelroLia.DOCs.Database
{
    public static class MsSqlExtensions
    {
        /// <summary>
        /// Returns the name unchanged if it is already bracketed, is "*", or is classed as explicit
        /// by IsExplicitFieldValue. Otherwise the name is replaced by its platform alias and
        /// wrapped, so "Users" becomes "[Users]" when the alias lookup returns it as is. An empty
        /// schema throws even though the schema is used only for the alias lookup.
        /// </summary>
        public static string AddBrackets(string schema, string name, Version platformVersion)
        {
            if (string.IsNullOrEmpty(schema))
            {
                throw new ArgumentNullException(nameof(schema));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The "*" check comes first so that select-all lists never become "[*]".
            if (name.IsInBrackets() || name == "*")
            {
                return name;
            }

            if (!CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.SqlServer, name))
            {
                // The alias is resolved before bracketing, so the brackets enclose the alias text
                // rather than the requested name.
                name = DbSystemObjectsNameFactory.GetPlatformAlias(schema, DatabaseServerType.SqlServer, platformVersion, name);
                return "[" + name + "]";
            }

            return name;
        }

        /// <summary>
        /// Unlike AddBrackets this does no alias lookup and no explicit-value test, so any name not
        /// already bracketed is wrapped, including "*", which becomes "[*]". For example, "dbo"
        /// becomes "[dbo]".
        /// </summary>
        public static string AddBracketsForced(this string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (name.IsInBrackets())
            {
                return name;
            }

            return "[" + name + "]";
        }

        /// <summary>
        /// Aliases get the same alias-lookup and bracketing treatment as any other identifier.
        /// </summary>
        public static string GetAlias(string schema, string alias, Version platformVersion)
        {
            return AddBrackets(schema, alias, platformVersion);
        }

        /// <summary>
        /// Constraint names go through the same path as aliases, so they may also be replaced by a
        /// platform alias.
        /// </summary>
        public static string GetConstraintName(string schema, string constraintName, Version platformVersion)
        {
            return GetAlias(schema, constraintName, platformVersion);
        }

        /// <summary>
        /// Reads the schema and the server version from the gateway and delegates to the string
        /// overload.
        /// </summary>
        public static string GetDefaultConstraintName(DatabaseGateway database, string tableName, string fieldName)
        {
            return GetDefaultConstraintName(database.Schema, tableName, fieldName, database.ServerVersion);
        }

        /// <summary>
        /// Builds "DF__&lt;table&gt;__&lt;field&gt;" from the bare names, then passes the result
        /// through the alias lookup, leaving it unbracketed. For example, table "dbo.Order-Items"
        /// and field "t.Qty" reduce to "Order-Items" and "Qty", giving "DF__Order_Items__Qty"
        /// before the lookup.
        /// </summary>
        public static string GetDefaultConstraintName(string schema, string tableName, string fieldName, Version platformVersion)
        {
            tableName = GetTableNameOnly(schema, tableName).TrimBrackets('[', ']');
            fieldName = GetFieldNameOnly(fieldName).TrimBrackets('[', ']');
            string defaultConstraintName = "DF__" + tableName + "__" + fieldName;
            // Hyphens from either name become underscores, so "Order-Items" contributes
            // "Order_Items".
            defaultConstraintName = defaultConstraintName.Replace("-", "_");
            return DbSystemObjectsNameFactory.GetPlatformAlias(schema, DatabaseServerType.SqlServer, platformVersion, defaultConstraintName);
        }

        /// <summary>
        /// Enum names are passed with checkIsExplicit false, so the outer explicit test is skipped;
        /// AddBrackets still applies its own test. A null table enum yields a null table, so the
        /// result carries no table prefix.
        /// </summary>
        public static string GetFieldName(string schema, Enum table, Enum fieldName, string alias, Version platformVersion)
        {
            return GetFieldName(schema, table?.EnumToString(), fieldName.EnumToString(), alias, platformVersion, false);
        }

        /// <summary>
        /// Steps run in this order: bracket the field, prefix the bracketed table unless the field
        /// is numeric, then append " AS " plus the alias. For example, schema "dbo", table "t",
        /// field "Name" and alias "n" give "[t].[Name] AS [n]" when the alias lookups return the
        /// names unchanged.
        /// </summary>
        public static string GetFieldName(string schema, string table, string fieldName, string alias, Version platformVersion, bool checkIsExplicit = true)
        {
            if (string.IsNullOrEmpty(schema))
            {
                throw new ArgumentNullException(nameof(schema));
            }

            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException(nameof(fieldName));
            }

            // The field is bracketed unless checking is on and the field is explicit; with
            // checking off it always reaches AddBrackets, which may still leave it untouched.
            if (!(checkIsExplicit && CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.SqlServer, fieldName)))
            {
                fieldName = AddBrackets(schema, fieldName, platformVersion);
            }

            if (!string.IsNullOrEmpty(table))
            {
                //(6) Ignore numeric values (constants)
                if (!StringsHelper.IsSqlNumeric(fieldName))
                {
                    // The table qualifier goes through AddBrackets only, not AddSchema, so it is
                    // never schema-qualified here.
                    fieldName = AddBrackets(schema, table, platformVersion) + "." + fieldName;
                }
            }

            // With no alias, the possibly qualified field is returned without an " AS " clause.
            if (string.IsNullOrEmpty(alias))
            {
                return fieldName;
            }

            return fieldName + " AS " + GetAlias(schema, alias, platformVersion);
        }

        public static string AddSchema(string schema, string itemName)
        {
            if (string.IsNullOrEmpty(schema))
            {
                throw new ArgumentNullException(nameof(schema));
            }

            if (string.IsNullOrEmpty(itemName))
            {
                throw new ArgumentNullException(nameof(itemName));
            }

            //Skip transforms if itemName is a variable
            if (itemName[0] != '@')
            {
                // Only the first character is tested, so a schema that opens with '[' is taken as
                // already bracketed.
                if (schema[0] != '[')
                {
                    schema = AddBracketsForced(schema);
                }

                string schemaPrefix = schema + ".";

                if (!itemName.StartsWith(schemaPrefix))
                {
                    itemName = schemaPrefix + itemName;
                }
            }

            return itemName;
        }

        /// <summary>
        /// Enum table names skip the outer explicit test, just as in the enum GetFieldName
        /// overload.
        /// </summary>
        public static string GetTableName(string schema, Enum tableName, string alias, bool temporary, Version platformVersion)
        {
            return GetTableName(schema, tableName.EnumToString(), alias, temporary, platformVersion, false);
        }

        /// <summary>
        /// Validation is stricter than in GetFieldName: whitespace-only values and a null version
        /// also throw. The name has its auto-alias placeholder replaced, is bracketed, and is
        /// schema-qualified unless temporary; then the alias is appended after a single space, with
        /// no AS. For example, "dbo", "Users", alias "u", not temporary, gives "[dbo].[Users] [u]"
        /// when the alias lookups return the names unchanged.
        /// </summary>
        public static string GetTableName(string schema, string tableName, string alias, bool temporary, Version platformVersion, bool checkIsExplicit = true)
        {
            if (string.IsNullOrWhiteSpace(schema))
            {
                throw new ArgumentNullException(nameof(schema));
            }

            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            if (platformVersion == null)
            {
                throw new ArgumentNullException(nameof(platformVersion));
            }

            if (tableName.Contains("%%AutoAlias%%"))
            {
                // Replace inserts one generated value for every placeholder in the table name; the
                // alias placeholder below gets its own GenerateGlobalUniqueAlias call.
                tableName = tableName.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias(string.Empty));
            }

            //Convert name to alias if platform-specifc
            if (!(checkIsExplicit && CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.SqlServer, tableName)))
            {
                tableName = AddBrackets(schema, tableName, platformVersion);
            }

            // Temporary names skip AddSchema, so they stay unqualified.
            if (!temporary)
            {
                tableName = AddSchema(schema, tableName);
            }

            if (string.IsNullOrEmpty(alias))
            {
                return tableName;
            }

            //Generate alias if AutoAlias
            if (alias.Contains("%%AutoAlias%%"))
            {
                alias = alias.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias(string.Empty));
            }

            //Convert alias to alias (with brackets) if platform-specifc
            bool isExplicitAlias = CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.SqlServer, alias);

            // An explicit alias is used verbatim; any other alias goes through GetAlias for the
            // alias lookup and brackets.
            string platformAlias = isExplicitAlias ? alias : GetAlias(schema, alias, platformVersion);

            return tableName + " " + platformAlias;
        }

        /// <summary>
        /// Reduces a table reference to its bare name. It strips the schema prefix first in its
        /// given form, such as "[dbo].", and then in unescaped form, such as "dbo.", both ignoring
        /// case. It then cuts at " AS " and at any later '[', and finally trims quotes and
        /// brackets. For example, schema "[dbo]" and "[dbo].Users AS u" give "Users". Null or
        /// whitespace input is returned unchanged, and a null schema is allowed.
        /// </summary>
        public static string GetTableNameOnly(this string schema, string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return tableName;
            }

            string schemaWithDotSeparator = !string.IsNullOrEmpty(schema) && tableName.StartsWith(schema + ".", StringComparison.OrdinalIgnoreCase) ? tableName.Substring(schema.Length + 1) : tableName;

            // Chained trims turn "[dbo]" or "\"dbo\"" into "dbo" for the second prefix test.
            string unescapedSchema = (schema ?? string.Empty).Trim('"').Trim('[').Trim(']');
            string result = schemaWithDotSeparator.StartsWith(unescapedSchema + ".", StringComparison.OrdinalIgnoreCase) ? schemaWithDotSeparator.Substring((unescapedSchema + ".").Length) : schemaWithDotSeparator;

            // A leading bracketed name is replaced by the text that ExtractFrom takes between the
            // brackets.
            if (result.StartsWith('[') && result.Contains(']'))
            {
                result = result.ExtractFrom("[", "]");
            }

            int separatorIndex = result.IndexOf(" AS ", StringComparison.OrdinalIgnoreCase);
            // The test is "> 0", so an " AS " at the very start is not treated as an alias
            // separator.
            if (separatorIndex > 0)
            {
                result = result.Substring(0, separatorIndex);
            }

            int bracketIndex = result.IndexOf("[", StringComparison.OrdinalIgnoreCase);
            // Cuts off a trailing bracketed part, so "Users [u]" becomes "Users " before the final
            // Trim.
            if (bracketIndex > 0)
            {
                result = result.Substring(0, bracketIndex);
            }

            return result.Trim().Trim('"').Trim('[').Trim(']').Replace(@"].[", string.Empty);
        }

        /// <summary>
        /// Drops any alias after the first space and any qualifier before the last dot, then trims
        /// quotes and brackets. For example, "[t].[Name] AS [n]" splits on spaces to "[t].[Name]",
        /// then on dots to "[Name]", and returns "Name".
        /// </summary>
        public static string GetFieldNameOnly(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return fieldName;
            }

            string[] aliasChunks = fieldName.Split(_fieldAliasSeparator, StringSplitOptions.RemoveEmptyEntries);

            if (aliasChunks.Length == 0)
            {
                return fieldName;
            }

            string[] nameChunks = aliasChunks[0].Split(_fieldNameSeparator, StringSplitOptions.RemoveEmptyEntries);

            // If the first chunk holds only dots, splitting leaves nothing, so the chunk itself is
            // kept.
            string result = nameChunks.Length == 0 ? aliasChunks[0] : nameChunks[nameChunks.Length - 1];

            return result.Trim('"').Trim('[').Trim(']').Replace(@"].[", string.Empty);
        }

        /// <summary>
        /// Turns a value into an EscapedValue that holds the original value and its T-SQL literal
        /// text. An existing EscapedValue is returned as is, so values are not escaped twice. A
        /// DbParameter is replaced by its Value, and null or DBNull map to EscapedValue.DbNull.
        /// Then, in order, come type-code handling for IConvertible values, Guid, bool, byte[], and
        /// finally plain ToString.
        /// </summary>
        public static EscapedValue Escape(object value)
        {
            var escapedValue = value as EscapedValue;
            if (escapedValue != null)
            {
                return escapedValue;
            }

            var param = value as DbParameter;
            if (param != null)
            {
                value = param.Value;
            }

            if (value == null || value is DBNull)
            {
                return EscapedValue.DbNull;
            }

            var convertible = value as IConvertible;
            if (convertible != null)
            {
                // bool is IConvertible, but TypeCode.Boolean has no case here, so it falls through
                // to the bool check below; Guid and byte[] are not IConvertible.
                switch (convertible.GetTypeCode())
                {
                    case TypeCode.DateTime:
                        // A value that reports TypeCode.DateTime without being a DateTime is
                        // converted with ToDateTime(null).
                        DateTime dt = convertible is DateTime ? (DateTime)convertible : convertible.ToDateTime(null);

                        // Values outside MinDateTimeValue to MaxDateTimeValue are clamped to the
                        // nearest bound, so DateTime.MinValue is written as MinDateTimeValue.
                        if (dt < MinDateTimeValue)
                        {
                            dt = MinDateTimeValue;
                        }
                        else if (dt > MaxDateTimeValue)
                        {
                            dt = MaxDateTimeValue;
                        }

                        // Values that are not UTC are written as they are. UTC values are first
                        // converted to this process's local time and written in the same format.
                        string convertedValue =
                            dt.Kind != DateTimeKind.Utc
                                ? String.Format(_dateTimeConvertString, dt.ToString(_dateTimeFormatString, CultureInfo.InvariantCulture))
                                : String.Format(_dateTimeConvertString,
                                    dt.ToLocalTime().ToString(_dateTimeFormatString, CultureInfo.InvariantCulture));

                        // The literal has the form CONVERT(datetime2, '<yyyy-MM-dd HH:mm:ss.fff>',
                        // 121), with the date text formatted in invariant culture.
                        return EscapedValue.Create(value, convertedValue);

                    case TypeCode.Single:
                        // "G9" for float and "G17" for double give text that parses back to the
                        // same value, and invariant culture keeps '.' as the decimal separator.
                        return EscapedValue.Create(value, ((float)convertible).ToString("G9", CultureInfo.InvariantCulture));

                    case TypeCode.Double:
                        return EscapedValue.Create(value, ((double)convertible).ToString("G17", CultureInfo.InvariantCulture));

                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Decimal:
                        // Integer and decimal types are written in invariant culture, unquoted.
                        return EscapedValue.Create(value, convertible.ToString(CultureInfo.InvariantCulture));

                    case TypeCode.Char:
                    case TypeCode.String:
                        string s = value as string;
                        // A char is not a string, so its text comes from ToString. The text passes
                        // through StringsDatabaseHelper.PrepareString and is wrapped as an N''
                        // Unicode literal.
                        string preparedValue = StringsDatabaseHelper.PrepareString(s ?? convertible.ToString(CultureInfo.InvariantCulture));
                        return EscapedValue.Create(value, "N'" + preparedValue + "'");
                }
            }

            if (value is Guid)
            {
                Guid guid = (Guid)value;
                // A Guid uses its default hyphenated text inside single quotes.
                return EscapedValue.Create(value, "'" + guid + "'");
            }

            if (value is bool)
            {
                bool b = (bool)value;
                // Booleans become the quoted strings '1' and '0'.
                return EscapedValue.Create(value, b ? "'1'" : "'0'");
            }

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                // Bytes become a hex literal: {0x0A, 0xFF} gives "0A-FF" from BitConverter and
                // then "0x0AFF". An empty array gives "0x".
                string exp = "0x" + BitConverter.ToString(bytes).Replace("-", "");
                return EscapedValue.Create(value, exp);
            }

            // Any other type is inserted as its raw ToString text, with no quoting.
            return EscapedValue.Create(value, value.ToString());
        }

        /// <summary>
        /// Returns true only for the listed ids. Among the ids used in this file, Int, BigInt,
        /// SmallInt, TinyInt and Password return false, as does any other value.
        /// </summary>
        public static bool IsParameterRequired(ParameterTypeId type)
        {
            switch (type)
            {
                case ParameterTypeId.Date:
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Float:
                case ParameterTypeId.Boolean:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.Time:
                case ParameterTypeId.Real:
                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.DateTime:
                case ParameterTypeId.Binary:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Array:
                case ParameterTypeId.Double:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.UniqueIdentifier:
                case ParameterTypeId.Decimal:
                case ParameterTypeId.Image:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.DataTable:
                case ParameterTypeId.XML:
                case ParameterTypeId.DateTimeWithOffset:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Infers a parameter type from a value, defaulting to NVarChar. For a ValueListOperand or
        /// any ICollection other than byte[], only the first element is tested, so a
        /// List&lt;int&gt; of 5 and 7 gives Int. An empty collection tests the collection itself,
        /// which is how an object[] can reach Array. Types not listed, such as short or string,
        /// stay NVarChar.
        /// </summary>
        public static ParameterTypeId GetValueParameterTypeID(object value)
        {
            ParameterTypeId type = ParameterTypeId.NVarChar;

            object testValue = value;

            var valueListOperand = value as ValueListOperand;
            // byte[] is itself an ICollection, so it is excluded here to be typed VarBinary as a
            // whole instead of by its first byte. If a ValueListOperand's wrapped values are not
            // an ICollection, the operand itself is tested and the type stays NVarChar.
            ICollection ienum = valueListOperand != null ? valueListOperand.Values?.GetWrappedValue() as ICollection : value is byte[] ? null : value as ICollection;
            if (ienum != null && ienum.Count > 0)
            {
                // The loop exits after one element, so mixed collections are typed by their first
                // item alone.
                foreach (object item in ienum)
                {
                    testValue = item;
                    break;
                }
            }

            // These are exact type tests in order; a value matching none of them keeps the
            // NVarChar default.
            if (testValue is Guid)
            {
                type = ParameterTypeId.UniqueIdentifier;
            }
            else if (testValue is int)
            {
                type = ParameterTypeId.Int;
            }
            else if (testValue is long)
            {
                type = ParameterTypeId.BigInt;
            }
            else if (testValue is bool)
            {
                type = ParameterTypeId.Boolean;
            }
            else if (testValue is DateTime)
            {
                type = ParameterTypeId.DateTime;
            }
            else if (testValue is decimal)
            {
                type = ParameterTypeId.Decimal;
            }
            else if (testValue is double)
            {
                type = ParameterTypeId.Float;
            }
            else if (testValue is float)
            {
                type = ParameterTypeId.Real;
            }
            else if (testValue is byte)
            {
                type = ParameterTypeId.TinyInt;
            }
            else if (testValue is byte[])
            {
                type = ParameterTypeId.VarBinary;
            }
            else if (testValue is object[])
            {
                type = ParameterTypeId.Array;
            }
            else if (testValue is DataTable)
            {
                type = ParameterTypeId.DataTable;
            }

            return type;
        }

        public static DbParameter CreateParameter(string parameterName, ParameterTypeId type, int maxSize, object value, bool nullable, ParameterTypeId realType, bool encrypted, string typeName = "")
        {
            // realType wins only when it differs from type and the parameter is not encrypted; an
            // encrypted parameter keeps type. Ids with no mapping make GetSqlDbType throw
            // InvalidOperationException.
            SqlDbType dataType = GetSqlDbType(type == realType ? type : encrypted ? type : realType);

            // A null value becomes DBNull.Value. TypeName defaults to empty and names the table
            // type when the mapped type is Structured.
            return new SqlParameter(parameterName, dataType, maxSize)
            {
                Value = value ?? DBNull.Value,
                IsNullable = nullable,
                TypeName = typeName
            };
        }

        /// <summary>
        /// Looks up the limit by the mapped SqlDbType, so ids that share a mapping share a limit:
        /// Text gives int.MaxValue through VarChar, and Array gives 8000 through Binary. 1073741823
        /// equals int.MaxValue / 2. Decimal and Money return 38 as a precision, not a byte count.
        /// Mapped types with no case, such as Xml and DateTimeOffset, return int.MaxValue, and
        /// unmapped ids throw in GetSqlDbType.
        /// </summary>
        public static int GetMaxSize(ParameterTypeId type)
        {
            SqlDbType msSqlDbType = GetSqlDbType(type);

            switch (msSqlDbType)
            {
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                    return 1073741823;

                case SqlDbType.Text:
                case SqlDbType.VarBinary:
                case SqlDbType.VarChar:
                case SqlDbType.Structured:
                    return int.MaxValue;

                case SqlDbType.Binary:
                case SqlDbType.Char:
                    return 8000;

                case SqlDbType.NChar:
                    return 4000;

                case SqlDbType.Decimal:
                case SqlDbType.Money:
                    return 38;

                case SqlDbType.UniqueIdentifier:
                    return 32;

                case SqlDbType.BigInt:
                case SqlDbType.DateTime:
                case SqlDbType.Float:
                case SqlDbType.SmallMoney:
                case SqlDbType.Date:
                case SqlDbType.Time:
                    return 8;

                case SqlDbType.Int:
                case SqlDbType.Real:
                    return 4;

                case SqlDbType.SmallInt:
                    return 2;

                case SqlDbType.Bit:
                case SqlDbType.TinyInt:
                    return 1;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Several ids share one SqlDbType: Date, Time and DateTime map to DateTime; Text maps to
        /// VarChar; Image and Binary map to VarBinary; Array maps to Binary; Rtf, NText, Html and
        /// Password map to NVarChar. Any id not listed throws InvalidOperationException.
        /// </summary>
        public static SqlDbType GetSqlDbType(this ParameterTypeId type)
        {
            switch (type)
            {
                case ParameterTypeId.Int:
                    return SqlDbType.Int;

                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    return SqlDbType.DateTime;

                case ParameterTypeId.Text:
                case ParameterTypeId.VarChar:
                    return SqlDbType.VarChar;

                case ParameterTypeId.TinyInt:
                    return SqlDbType.TinyInt;

                case ParameterTypeId.Double:
                case ParameterTypeId.Float:
                    return SqlDbType.Float;

                case ParameterTypeId.Boolean:
                    return SqlDbType.Bit;

                case ParameterTypeId.Char:
                    return SqlDbType.Char;

                case ParameterTypeId.Real:
                    return SqlDbType.Real;

                case ParameterTypeId.Money:
                    return SqlDbType.Money;

                case ParameterTypeId.SmallMoney:
                    return SqlDbType.SmallMoney;

                case ParameterTypeId.Image:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Binary:
                    return SqlDbType.VarBinary;

                case ParameterTypeId.Array:
                    return SqlDbType.Binary;

                case ParameterTypeId.Rtf:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Password:
                    return SqlDbType.NVarChar;

                case ParameterTypeId.NChar:
                    return SqlDbType.NChar;

                case ParameterTypeId.UniqueIdentifier:
                    return SqlDbType.UniqueIdentifier;

                case ParameterTypeId.Decimal:
                    return SqlDbType.Decimal;

                case ParameterTypeId.BigInt:
                    return SqlDbType.BigInt;

                case ParameterTypeId.SmallInt:
                    return SqlDbType.SmallInt;

                case ParameterTypeId.XML:
                    return SqlDbType.Xml;

                case ParameterTypeId.DateTimeWithOffset:
                    return SqlDbType.DateTimeOffset;

                case ParameterTypeId.DataTable:
                    return SqlDbType.Structured;

                default:
                    throw new InvalidOperationException($"No SqlDbType for {type}");
            }
        }

        /// <summary>
        /// Builds a type name from the lowercased SqlDbType name plus a suffix chosen by the
        /// original id, not the mapped one. Examples: NChar with size 0 gives "nchar(4000)", Array
        /// with 20000 gives "binary(8000)", NVarChar with 100 gives "nvarchar(100)", Text gives
        /// "varchar(MAX)", and Date gives "datetime" with no suffix.
        /// </summary>
        public static string GetDbType(ParameterTypeId type, int size, int scale = -1)
        {
            string result;

            SqlDbType msSqlDbType = GetSqlDbType(type);

            result = msSqlDbType.ToString().ToLower();

            switch (type)
            {
                case ParameterTypeId.NChar:
                case ParameterTypeId.Array:
                case ParameterTypeId.Char:
                    int maxChSize = GetMaxSize(type);

                    // Fixed-length types clamp a zero, negative or oversized length to the
                    // maximum.
                    if (size <= 0 || size > maxChSize)
                    {
                        size = maxChSize;
                    }

                    result += string.Format("({0})", size);
                    break;

                case ParameterTypeId.VarChar:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.NVarChar:

                    int maxVarCharSize = GetMaxSize(type);
                    // The test is strict, so a size equal to the maximum, or zero, gives "(MAX)".
                    result += size > 0 && size < maxVarCharSize ? string.Format("({0})", size) : "(MAX)";
                    break;

                case ParameterTypeId.Binary:
                case ParameterTypeId.Image:
                case ParameterTypeId.NText:
                case ParameterTypeId.Text:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.DataTable:
                    // These ids always get "(MAX)" whatever size is passed, so DataTable yields
                    // "structured(MAX)".
                    result += "(MAX)";
                    break;

                case ParameterTypeId.Decimal:
                    int maxDecimalSize = GetMaxSize(type);

                    // Only a negative or oversized precision is replaced by 38, so a precision of
                    // 0 passes through unchanged.
                    if (size < 0 || size > maxDecimalSize)
                    {
                        size = maxDecimalSize;
                    }

                    if (scale < 0)
                    {
                        scale = 10;
                    }

                    // Scale is kept below precision: precision 5 with the default scale 10 gives
                    // "decimal(5,4)"; with no arguments the result is "decimal(38,10)".
                    if (scale >= size)
                    {
                        scale = size - 1;
                    }

                    // A precision of 0 ends with scale -1 and no suffix, giving plain "decimal".
                    if (size > 0)
                    {
                        result += string.Format("({0},{1})", size, scale);
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps a type name to an id, ignoring case. Some PostgreSQL spellings such as "double
        /// precision" and "timestamp with time zone" are accepted as well. "numeric(38,10)" is
        /// matched exactly, while plain "numeric" and the other spatial, variant and timestamp
        /// names throw NotSupportedException. Names with no case fall back to
        /// EnumDescriptionHelper.Parse with the caller's original casing.
        /// </summary>
        public static ParameterTypeId GetParameterTypeId(string dbTypeName)
        {
            if (String.IsNullOrWhiteSpace(dbTypeName))
            {
                throw new ArgumentNullException(nameof(dbTypeName));
            }

            string dbTypeNameLower = dbTypeName.ToLower();

            switch (dbTypeNameLower)
            {
                case "bigint":
                    return ParameterTypeId.BigInt;
                case "binary":
                    return ParameterTypeId.Array;
                case "bit":
                    return ParameterTypeId.Boolean;
                case "char":
                    return ParameterTypeId.Char;
                case "cursor":
                    // "cursor" gets no mapping here and goes on to the enum-description fallback.
                    break;
                case "date":
                    return ParameterTypeId.Date;
                case "datetime":
                    return ParameterTypeId.DateTime;
                case "timestamp with time zone":
                    return ParameterTypeId.Time;
                case "datetime2":
                    return ParameterTypeId.DateTime;
                case "decimal":
                    return ParameterTypeId.Decimal;
                case "double precision":
                    return ParameterTypeId.Float;
                case "numeric(38,10)":
                    return ParameterTypeId.Decimal;
                case "float":
                    return ParameterTypeId.Float;
                case "geography":
                    throw new NotSupportedException(dbTypeNameLower);
                case "geometry":
                    throw new NotSupportedException(dbTypeNameLower);
                case "hierarchyid":
                    throw new NotSupportedException(dbTypeNameLower);
                case "image":
                    return ParameterTypeId.Image;
                case "int":
                    return ParameterTypeId.Int;
                case "money":
                    return ParameterTypeId.Money;
                case "nchar":
                    return ParameterTypeId.NChar;
                case "ntext":
                    return ParameterTypeId.NText;
                case "numeric":
                    throw new NotSupportedException(dbTypeNameLower);
                case "nvarchar":
                    return ParameterTypeId.NVarChar;
                case "real":
                    return ParameterTypeId.Real;
                case "smalldatetime":
                    throw new NotSupportedException(dbTypeNameLower);
                case "smallint":
                    return ParameterTypeId.SmallInt;
                case "smallmoney":
                    return ParameterTypeId.SmallMoney;
                case "sql_variant":
                    throw new NotSupportedException(dbTypeNameLower);
                case "text":
                    return ParameterTypeId.Text;
                case "time":
                    return ParameterTypeId.Time;
                case "timestamp":
                    throw new NotSupportedException(dbTypeNameLower);
                case "tinyint":
                    return ParameterTypeId.TinyInt;
                case "uniqueidentifier":
                    return ParameterTypeId.UniqueIdentifier;
                case "varbinary":
                    return ParameterTypeId.VarBinary;
                case "varchar":
                    return ParameterTypeId.VarChar;
                case "datetimeoffset":
                    return ParameterTypeId.DateTimeWithOffset;
                case "sysname":
                    return ParameterTypeId.VarChar;
                case "xml":
                    return ParameterTypeId.XML;
            }

            return AdvancedEnumsExtensions.EnumDescriptionHelper<ParameterTypeId>.Parse(dbTypeName, false);
        }

        public static string GetTableFunction(string schema, bool system, string function, string alias, Version platformVersion, params object[] arguments)
        {
            // Passes false for noPlaformAliasCheck, so this overload always runs the
            // AliasByPlatformHelper lookup.
            return GetTableFunction(schema, system, function, alias, platformVersion, false, arguments);
        }

        public static string GetTableFunction(string schema, bool system, string function, string alias, Version platformVersion, bool noPlaformAliasCheck, params object[] arguments)
        {
            if (!noPlaformAliasCheck)
            {
                //Use for correct assigning namespace in platform alias definitions
                string platformAliasName = AliasByPlatformHelper.GetPlatformAlias(function, DatabaseServerType.SqlServer, null);

                if (!string.IsNullOrEmpty(platformAliasName) && platformAliasName != function)
                {
                    function = platformAliasName;
                }
            }

            function = AddBrackets(schema, function, platformVersion);

            if (!system)
            {
                // The schema is joined as given, without AddSchema's bracketing, and system
                // functions get no schema at all.
                function = schema + "." + function;
            }

            // Arguments are inserted as their ToString text, joined with ", ", with no escaping
            // here; a null array gives "()".
            function = function + "(" +
                       (arguments == null ? string.Empty : string.Join(", ", arguments)) +
                       ")";

            if (string.IsNullOrEmpty(alias))
            {
                return function;
            }

            return function + " " + GetAlias(schema, alias, platformVersion);
        }

        /// <summary>
        /// Builds "EXEC &lt;schema&gt;.[procedure] arg1, arg2". An AliasByPlatformHelper alias may
        /// replace the name first, and arguments are inserted as their ToString text. With no
        /// arguments the statement ends after the name.
        /// </summary>
        public static string GetProcedure(string schema, string procedure, Version platformVersion, params object[] arguments)
        {
            if (string.IsNullOrEmpty(schema))
            {
                throw new ArgumentNullException(nameof(schema));
            }

            string platformAliasName = AliasByPlatformHelper.GetPlatformAlias(procedure, DatabaseServerType.SqlServer, null);

            if (!string.IsNullOrEmpty(platformAliasName) && platformAliasName != procedure)
            {
                procedure = platformAliasName;
            }

            procedure = "EXEC " + schema + "." + AddBrackets(schema, procedure, platformVersion);

            if (arguments == null || arguments.Length == 0)
            {
                return procedure;
            }

            return procedure + " " + string.Join(", ", arguments);
        }

        /// <summary>
        /// Wraps the hints as " WITH(a,b) " with a space on each side so it can sit between a table
        /// reference and the next clause; an empty array gives an empty string.
        /// </summary>
        public static string BuildHintsString(params string[] hints)
        {
            if (hints.Length == 0)
            {
                return String.Empty;
            }

            return " WITH(" + 
                   hints.Join(",") +
                   ") ";
        }

        /// <summary>
        /// Matching uses a lowercased copy, but returned text comes from the original casing. A
        /// UniqueIdentifier default containing "convert([uniqueidentifier]" is reduced to its first
        /// quoted part, re-quoted. A DateTime default has "('" and "')" stripped, and if it parses
        /// it is rewritten in the CONVERT(datetime2, ..., 121) form. Any other input is returned as
        /// given.
        /// </summary>
        public static string ConvertFromSqlServerDefaultValue(ParameterTypeId type, string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue))
            {
                return defaultValue;
            }

            string result = defaultValue;

            defaultValue = defaultValue.ToLowerInvariant();

            if (type == ParameterTypeId.UniqueIdentifier)
            {
                if (defaultValue.Contains("convert([uniqueidentifier]", StringComparison.CurrentCulture))
                {
                    return "'" + result.ExtractFrom("'", "'") + "'";
                }
            }
            else
            {
                if (type == ParameterTypeId.DateTime)
                {
                    DateTime date;

                    if (DateTime.TryParse(defaultValue.Replace("('", String.Empty).Replace("')", string.Empty), out date))
                    {
                        return string.Format(_dateTimeConvertString, date.ToString(_dateTimeFormatString));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks patterns in a fixed order against a lowercased copy, and every extracted or
        /// returned fragment comes from that copy. The empty-string casts are tested before the
        /// general string casts, and the all-zero uuid before the general uuid cast, because the
        /// later patterns also match those inputs. Anything unmatched, except for Boolean columns,
        /// is returned lowercased in parentheses.
        /// </summary>
        public static string ConvertFromPostgreSqlDefaultValue(DatabaseGateway sqlServerDatabase, ParameterTypeId type, string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue))
            {
                return defaultValue;
            }

            string lowerDefaultValue = defaultValue.ToLowerInvariant();

            if (lowerDefaultValue.StartsWith("nextval('dbo.") &&
                lowerDefaultValue.EndsWith("'::regclass)"))
            {
                // For nextval('dbo."items_seq"'::regclass), the sequence name taken from between
                // the double quotes is "items_seq", and the SQL Server next-value expression for
                // it is wrapped in parentheses.
                string sequenceName = lowerDefaultValue.ExtractFrom("\"", "\"");
                return "(" + Sequences.SequencesMsSql.GetNextSequenceValueSql(sqlServerDatabase, sequenceName) + 
                       ")";
            }

            const string postgreSqlBuildInGuidFunctionMask = "dbo.gen_random_uuid()";
            if (lowerDefaultValue.Contains(postgreSqlBuildInGuidFunctionMask))
            {
                return "(" + 
                       sqlServerDatabase.SystemFunctions.NewGuid() +
                       ")";
            }

            const string postgreSqlBuildInNowFunctionMask1 = "'now'::text::timestamp(4) without time zone";
            const string postgreSqlBuildInNowFunctionMask2 = "('now'::text)::timestamp(4) without time zone";
            const string postgreSqlBuildInNowFunctionMask3 = "localtimestamp(4)";
            const string postgreSqlBuildInNowFunctionMask4 = "now()";
            if (lowerDefaultValue.Contains(postgreSqlBuildInNowFunctionMask1)
                || lowerDefaultValue.Contains(postgreSqlBuildInNowFunctionMask2)
                || lowerDefaultValue.Contains(postgreSqlBuildInNowFunctionMask3)
                || lowerDefaultValue.Contains(postgreSqlBuildInNowFunctionMask4))
            {
                return "(" +
                       sqlServerDatabase.SystemFunctions.Now() + 
                       ")";
            }

            const string postgreSqlEmptyGuidString = "'00000000-0000-0000-0000-000000000000'::uuid";
            if (lowerDefaultValue.Contains(postgreSqlEmptyGuidString))
            {
                return "(CONVERT([uniqueidentifier],'00000000-0000-0000-0000-000000000000'))";
            }

            const string postgreSqlGuidMask = "'::uuid";
            if (lowerDefaultValue.Contains(postgreSqlGuidMask))
            {
                string guid = lowerDefaultValue.ExtractFrom("'", "'");

                return "(CONVERT([uniqueidentifier],'" + guid + "'))";
            }

            const string postgreSqlIntegerMask = "'::integer";
            if (lowerDefaultValue.Contains(postgreSqlIntegerMask))
            {
                // For "'5'::integer" the quoted text "5" gives "CONVERT([int], 5)"; if the quotes
                // hold nothing, the text before "::" is used instead.
                string withQuotesValue = lowerDefaultValue.ExtractFrom("'", "'");
                string noQuotesValue = string.IsNullOrEmpty(withQuotesValue) ? lowerDefaultValue.ExtractFrom(String.Empty, "::") : withQuotesValue;
                return "CONVERT([int], " + noQuotesValue + ")";
            }

            const string postgreSqlEmptyString1 = "''::bpchar";
            const string postgreSqlEmptyString2 = "''::character varying";
            if (lowerDefaultValue.Contains(postgreSqlEmptyString1) || lowerDefaultValue.Contains(postgreSqlEmptyString2))
            {
                return "(N'')";
            }

            const string postgreSqlStringMask1 = "'::bpchar";
            const string postgreSqlStringMask2 = "'::character varying";
            if (lowerDefaultValue.Contains(postgreSqlStringMask1) || lowerDefaultValue.Contains(postgreSqlStringMask2))
            {
                // The text between the first pair of quotes becomes an nvarchar(max) literal.
                string extractedValue = lowerDefaultValue.ExtractFrom("'", "'");

                return "CONVERT(nvarchar(max), '" + extractedValue + "')";
            }

            if (type == ParameterTypeId.Boolean)
            {
                // For Boolean columns, "1" or any text containing 't', 'y' or "on" gives "(1)", so
                // "true" maps to 1 and "false" or "0" to 0.
                if (lowerDefaultValue == "1" ||
                    lowerDefaultValue.IndexOf("t", StringComparison.OrdinalIgnoreCase) > -1 ||
                    lowerDefaultValue.IndexOf("y", StringComparison.OrdinalIgnoreCase) > -1 ||
                    lowerDefaultValue.IndexOf("on", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return "(1)";
                }

                return "(0)";
            }

            return "(" + lowerDefaultValue + ")";
        }

        /// <summary>
        /// Unlike the PostgreSQL converter, this one matches against the original text, so
        /// "SYS_GUID()" and "SYSDATE" must appear in upper case. "' '", a quoted single space, must
        /// match exactly to become an empty N'' literal. For Boolean columns, "1" or any 'y' in
        /// either case gives "(1)" and anything else "(0)"; other defaults are returned as given,
        /// in parentheses.
        /// </summary>
        public static string ConvertFromOracleDefaultValue(DatabaseGateway sqlServerDatabase, ParameterTypeId type, string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue))
            {
                return defaultValue;
            }

            const string oracleBuildInGuidFunctionMask = "SYS_GUID()";
            if (defaultValue.Contains(oracleBuildInGuidFunctionMask))
            {
                return "(" + 
                       sqlServerDatabase.SystemFunctions.NewGuid() +
                       ")";
            }

            const string oracleBuildInNowFunctionMask = "SYSDATE";
            if (defaultValue.Contains(oracleBuildInNowFunctionMask))
            {
                return "(" +
                       sqlServerDatabase.SystemFunctions.Now() +
                       ")";
            }

            const string oracleEmptyGuidString = "00000000-0000-0000-0000-000000000000";
            if (defaultValue.Contains(oracleEmptyGuidString))
            {
                return "(CONVERT([uniqueidentifier],'00000000-0000-0000-0000-000000000000'))";
            }

            const string oracleEmptyString = "' '";
            if (defaultValue == oracleEmptyString)
            {
                return "(N'')";
            }

            if (type == ParameterTypeId.Boolean)
            {
                if (defaultValue == "1" ||
                    defaultValue.IndexOf("y", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return "(1)";
                }

                return "(0)";
            }

            return "(" + defaultValue + ")";
        }

        /// <summary>
        /// Database names are always bracketed, with no alias lookup, so "Docs" becomes "[Docs]".
        /// </summary>
        public static string GetDatabaseName(string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            return AddBracketsForced(databaseName);
        }

/// <summary>
/// Escape clamps dates to these bounds, which are the limits of the SQL Server datetime type; the
/// maximum ends at .997 because datetime cannot store .998 or .999.
/// </summary>
public static readonly DateTime MinDateTimeValue = new DateTime(1753, 1, 1, 0, 0, 0, 0);
public static readonly DateTime MaxDateTimeValue = new DateTime(9999, 12, 31, 23, 59, 59, 997);
/// <summary>
/// Millisecond-precision layout used when writing date literals in Escape and
/// ConvertFromSqlServerDefaultValue.
/// </summary>
private const string _dateTimeFormatString = @"yyyy-MM-dd HH:mm:ss.fff";
private const string _dateTimeFormatPartString = @"yyyy-MM-dd HH:mm:ss.fff tt zzz";
/// <summary>
/// Style 121 is the SQL Server ODBC canonical format with milliseconds, which matches
/// _dateTimeFormatString.
/// </summary>
private const string _dateTimeConvertString = @"CONVERT(datetime2, '{0}', 121)";
/// <summary>
/// GetFieldNameOnly splits on this character and keeps the last part, dropping any table or schema
/// qualifier.
/// </summary>
private const char _fieldNameSeparator = '.';
/// <summary>
/// GetFieldNameOnly keeps only the text before the first space, dropping any " AS alias" or bare
/// alias.
/// </summary>
private const char _fieldAliasSeparator = ' ';
    }
}
