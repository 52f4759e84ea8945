/*
 * Turns names, literals and types into the SQL text and Npgsql parameters used for PostgreSQL, and
 * runs a few helper statements against a DatabaseGateway. Identifier helpers build on each other:
 * AddBrackets quotes a single name, and the field, table, function and procedure builders call it
 * before adding schema prefixes, argument lists and aliases. GetTableNameOnly and GetFieldNameOnly
 * go the other way and strip quotes, schema and alias back off. Escape renders CLR values as
 * inline literals. The type helpers map between ParameterTypeId, NpgsqlDbType and column type
 * names: GetDbType and GetMaxSize both start from GetSqlDbType, and CreateParameter uses it too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

using NpgsqlTypes;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Методы-расширения для работы с базой данных PostgreSQL.
	/// Учитывают особенности реализации (используют особенные данные, обходят ограничения платформы,
	/// стараясь не проверять платформу).
	/// </summary>
	public static partial class PostgreSqlExtensions
	{
		/// <summary>
		/// Splits a qualified field reference such as t.Name into its parts in GetFieldNameOnly.
		/// </summary>
		private const char _fieldNameSeparator = '.';
		/// <summary>
		/// Splits a field from its alias in GetFieldNameOnly, so "t.Name AS n" yields "t.Name" as
		/// its first token.
		/// </summary>
		private const char _fieldAliasSeparator = ' ';
		/// <summary>
		/// A typed null, so the literal carries the timestamp type where a bare NULL would have
		/// none.
		/// </summary>
		private const string _nullDateTimeValue = "NULL::timestamp";

		/// <summary>
		/// Used by EscapeDateTime for a null value instead of the untyped EscapedValue.DbNull that
		/// Escape returns.
		/// </summary>
		private static EscapedValue NullDateTimeValue => EscapedValue.Create(null, _nullDateTimeValue);

		/// <summary>
		/// Lower bound that Escape clamps DateTime values to before formatting.
		/// </summary>
		public static DateTime MinDateTimeValue => new DateTime(1753, 01, 01, 00, 00, 00, 00);

		/// <summary>
		/// Upper bound that Escape clamps DateTime values to; the milliseconds are lost anyway,
		/// because the literal format has no fraction.
		/// </summary>
		public static DateTime MaxDateTimeValue => new DateTime(9999, 12, 31, 23, 59, 59, 997);

		/// <summary>
		/// Максимальная длина имени поля в базе данных.
		/// </summary>
		public const int MaxFieldNameLength = 35;
		/// <summary>
		/// Размер 3D-поля (1Гб - 1байт).
		/// </summary>
		public const int OneGb = Int32.MaxValue / 2;
		/// <summary>
		/// Размер 3D-поля (2Гб - 1байт).
		/// </summary>
		public const int TwoGb = Int32.MaxValue;
		/// <summary>
		/// Максимальное кол-во юникод-символов в NVARCHAR(MAX)
		/// </summary>
		public const int PostgreNCharMax = 10485760;

		#region SQL

		/// <summary>
		/// Quotes one identifier after mapping it through
		/// DbSystemObjectsNameFactory.GetPlatformAlias; both schema and name must be non-empty or
		/// ArgumentNullException is thrown.
		/// </summary>
		public static string AddBrackets(string schema, string name, Version platformVersion)
		{
			if (string.IsNullOrEmpty(schema) == true)
			{
				throw new ArgumentNullException("schema");
			}
			if (string.IsNullOrEmpty(name) == true)
			{
				throw new ArgumentNullException("name");
			}

			// Names already quoted, the * wildcard and names that StringsHelper.IsInBrackets
			// accepts are returned untouched, so calling this twice does not double the quotes.
			if (name[0] == '\"' || name == "*" || StringsHelper.IsInBrackets(name))
			{
				return name;
			}

			// An " as " found after the first character means the text already carries an alias,
			// so it is mapped but not wrapped; wrapping would put the alias inside the quotes.
			if (name.IndexOf(" as ", StringComparison.OrdinalIgnoreCase) > 0)
			{
				return DbSystemObjectsNameFactory.GetPlatformAlias(schema, DatabaseServerType.PostgreSql, platformVersion, name);
			}
			// A name such as t."Col", ending in a quote after a ." pair, is already a quoted
			// qualified reference and is kept as is.
			if (name[name.Length - 1] == '\"' && name.IndexOf(".\"", StringComparison.Ordinal) > 0)
			{
				return name;
			}

			// Usual path, for example Users becomes "Users" when the platform alias leaves the
			// name unchanged.
			return "\"" + DbSystemObjectsNameFactory.GetPlatformAlias(schema, DatabaseServerType.PostgreSql, platformVersion, name) + "\"";
		}

		/// <summary>
		/// Wraps the name in double quotes without any platform alias mapping; only a name that
		/// both starts and ends with a quote counts as quoted, so "a becomes ""a".
		/// </summary>
		public static string AddBracketsForced(string name)
		{
			if (string.IsNullOrEmpty(name) == true)
			{
				throw new ArgumentNullException("name");
			}
			if (name.StartsWith('\"') && name.EndsWith('\"'))
			{
				return name;
			}

			return "\"" + name + "\"";
		}

		public static string GetAlias(string schema, string alias, Version platformVersion)
		{
			return AddBrackets(schema, alias, platformVersion);
		}

		public static string GetConstraintName(string schema, string constraintName, Version platformVersion)
		{
			// We don't distinguish capital case in PostgreSQL
			return GetAlias(schema, constraintName.ToLowerInvariant(), platformVersion);
		}

		/// <summary>
		/// Builds DF__&lt;table&gt;__&lt;field&gt; from the bare table and field names, without
		/// schema or square brackets, then maps it through the platform alias. For example table
		/// Doc-Item and field Id give DF__Doc_Item__Id, because hyphens become underscores.
		/// </summary>
		public static string GetDefaultConstraintName(string schema, string tableName, string fieldName, Version platformVersion)
		{
			string tableNameOnly = GetTableNameOnly(schema, tableName).TrimBrackets('[', ']');
			string fieldNameOnly = MsSqlExtensions.GetFieldNameOnly(fieldName).TrimBrackets('[', ']');

			string result = "DF__" + tableNameOnly + "__" + fieldNameOnly;

			result = result.Replace("-", "_");

			return DbSystemObjectsNameFactory.GetPlatformAlias(schema, DatabaseServerType.PostgreSql, platformVersion, result);
		}

		/// <summary>
		/// Enum overload; it passes checkIsExplicit false, so the field is always quoted, and a
		/// null table gives an unqualified field.
		/// </summary>
		public static string GetFieldName(string schema, Enum table, Enum fieldName, string alias, Version platformVersion)
		{
			return GetFieldName(schema, table != null ? table.EnumToString() : null, fieldName.EnumToString(), alias, platformVersion, false);
		}

		public static string GetFieldName(string schema, string table, string fieldName, string alias, Version platformVersion, bool checkIsExplicit = true)
		{
			if (string.IsNullOrEmpty(schema) == true)
			{
				throw new ArgumentNullException("schema");
			}
			if (string.IsNullOrEmpty(fieldName) == true)
			{
				throw new ArgumentNullException("fieldName");
			}

			// Text that CommonSqlExtensions.IsExplicitFieldValue recognises as an explicit value
			// is left unquoted unless checkIsExplicit is false.
			if (!checkIsExplicit || !CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.PostgreSql, fieldName))
			{
				fieldName = AddBrackets(schema, fieldName, platformVersion);
			}

			// Numeric text such as 1 is never prefixed with the table. Otherwise, when the
			// platform alias leaves names unchanged, table Doc, field Id and alias x give
			// "Doc"."Id" AS "x".
			if (string.IsNullOrEmpty(table) == false && !fieldName.IsSqlNumeric())
			{
				fieldName = AddBrackets(schema, table, platformVersion) + '.' + fieldName;
			}

			if (string.IsNullOrEmpty(alias) == true)
			{
				return fieldName;
			}

			return fieldName + " AS " + GetAlias(schema, alias, platformVersion);
		}

		/// <summary>
		/// Добавляет к имени объекта базы данных префикс схемы
		/// </summary>
		/// <param name="schema"></param>
		/// <param name="itemName"></param>
		/// <returns></returns>
		public static string AddSchema(string schema, string itemName)
		{
			if (string.IsNullOrEmpty(schema) == true)
			{
				throw new ArgumentNullException("schema");
			}
			if (string.IsNullOrEmpty(itemName) == true)
			{
				throw new ArgumentNullException("itemName");
			}

			// The prefix test uses the schema exactly as given, so a name that already starts with
			// schema plus a dot is not prefixed a second time.
			var schemaPrefix = schema + '.';

			if (!itemName.StartsWith(schemaPrefix))
			{
				itemName = schemaPrefix + itemName;
			}

			return itemName;
		}

		/// <summary>
		/// Enum overload; checkIsExplicit is false, so the table name is always quoted.
		/// </summary>
		public static string GetTableName(string schema, Enum tableName, string alias, bool temporary, Version platformVersion)
		{
			return GetTableName(schema, tableName.EnumToString(), alias, temporary, platformVersion, false);
		}

		/// <summary>
		/// Builds a table reference: it fills in automatic aliases, quotes the name, adds the
		/// schema unless temporary is true, then appends the alias after a space (no AS keyword).
		/// </summary>
		public static string GetTableName(string schema, string tableName, string alias, bool temporary, Version platformVersion, bool checkIsExplicit = true)
		{
			if (string.IsNullOrWhiteSpace(schema))
			{
				throw new ArgumentNullException("schema");
			}
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentNullException("tableName");
			}

			// Each %%AutoAlias%% marker is replaced with a fresh name from
			// UniqueNaming.GenerateGlobalUniqueAlias, so two calls never share an alias.
			if (tableName.Contains("%%AutoAlias%%"))
			{
				tableName = tableName.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias(string.Empty));
			}

			if (!checkIsExplicit || !CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.PostgreSql, tableName))
			{
				tableName = AddBrackets(schema, tableName, platformVersion);
			}
			// Temporary tables are left without a schema prefix.
			if (temporary == false)
			{
				// AddBrackets puts a quote first on its usual path, so this branch is met mostly
				// when quoting was skipped for explicit text; the @ is dropped and no schema is
				// added.
				if (tableName[0] == '@')
				{
					tableName = tableName.Substring(1);	// Hack for unnest(@ids/t.ids)
				}
				else
				{
					tableName = AddSchema(schema, tableName);
				}
			}

			if (string.IsNullOrEmpty(alias) == true)
			{
				return tableName;
			}

			// The alias gets the same automatic-alias substitution as the table name,
			// independently, so each marker receives its own generated name.
			if (alias.Contains("%%AutoAlias%%"))
			{
				alias = alias.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias(string.Empty));
			}

			var isExplicitFieldValue = CommonSqlExtensions.IsExplicitFieldValue(DatabaseServerType.PostgreSql, alias);
			return tableName + ' ' + (isExplicitFieldValue ? alias : GetAlias(schema, alias, platformVersion));
		}

		/// <summary>
		/// Reduces a table reference to its bare name; null or whitespace input is returned as is.
		/// For example, with schema public, the text public.Doc AS d loses the schema prefix, then
		/// the alias at " AS ", and gives Doc.
		/// </summary>
		public static string GetTableNameOnly(string schema, string tableName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				return tableName;
			}

			// The schema prefix is stripped in up to three forms, in this order and
			// case-insensitively: as given, unquoted and quoted. A reference written with any of
			// these spellings ends up without it.
			var tableNameWithoutSchema = !string.IsNullOrEmpty(schema) && tableName.StartsWith(schema + '.', StringComparison.OrdinalIgnoreCase)
				? tableName.Substring(schema.Length + 1)
				: tableName;

			var unquotedSchema = (schema ?? string.Empty).Trim('"');
			tableNameWithoutSchema = tableNameWithoutSchema.StartsWith(unquotedSchema + '.', StringComparison.OrdinalIgnoreCase)
				? tableNameWithoutSchema.Substring((unquotedSchema + '.').Length)
				: tableNameWithoutSchema;

			var quotedSchema = $"\"{unquotedSchema}\"";
			tableNameWithoutSchema = tableNameWithoutSchema.StartsWith(quotedSchema + '.', StringComparison.OrdinalIgnoreCase)
				? tableNameWithoutSchema.Substring((quotedSchema + '.').Length)
				: tableNameWithoutSchema;

			// A name that opens with a quote and has a closing quote is cut down to the text
			// ExtractFrom returns between them.
			if (tableNameWithoutSchema.StartsWith('"') && tableNameWithoutSchema.IndexOf('"', 1) > 0)
			{
				tableNameWithoutSchema = tableNameWithoutSchema.ExtractFrom("\"", "\"");
			}
			// Drops an alias introduced by AS; the check needs the AS after the first character.
			var aliasIndex = tableNameWithoutSchema.IndexOf(" AS ", StringComparison.OrdinalIgnoreCase);
			if (aliasIndex > 0)
			{
				tableNameWithoutSchema = tableNameWithoutSchema.Substring(0, aliasIndex);
			}
			// Anything from a later quote on, such as the rest of a "a"."b" pair, is discarded.
			var quoteIndex = tableNameWithoutSchema.IndexOf("\"", StringComparison.OrdinalIgnoreCase);
			if (quoteIndex > 0)
			{
				tableNameWithoutSchema = tableNameWithoutSchema.Substring(0, quoteIndex);
			}
			// Final cleanup removes spaces, double quotes and square brackets from both ends, so
			// bracketed names arriving in the other dialect's style are handled as well.
			return tableNameWithoutSchema.Trim().Trim('"').Trim('[').Trim(']');
		}

		/// <summary>
		/// Returns the last dotted part of the first space-separated token. For example t."Name" AS
		/// n splits into t."Name", AS and n, then t and "Name", and yields Name.
		/// </summary>
		public static string GetFieldNameOnly(string fieldName)
		{
			if (string.IsNullOrWhiteSpace(fieldName))
			{
				return fieldName;
			}

			var splitted = fieldName.Split(_fieldAliasSeparator, StringSplitOptions.RemoveEmptyEntries);
			if (splitted.Length == 0)
			{
				return fieldName;
			}
			var names = splitted[0].Split(_fieldNameSeparator, StringSplitOptions.RemoveEmptyEntries);
			return (names.Length == 0 ? splitted[0] : names[names.Length - 1])
						.Trim('"').Trim('[').Trim(']').Replace("\".\"", string.Empty);
		}

		/// <summary>
		/// Renders a value as an inline PostgreSQL literal wrapped in EscapedValue. A value that is
		/// already an EscapedValue is returned unchanged, so escaping twice is harmless.
		/// </summary>
		public static EscapedValue Escape(object value)
		{
			if (value is EscapedValue escaped)
			{
				return escaped;
			}

			// A DbParameter is replaced by its Value, so the parameter's current value is inlined,
			// not its name.
			if (value is DbParameter dbParameter)
			{
				value = dbParameter.Value;
			}

			// Both null and DBNull become EscapedValue.DbNull.
			if (value == null || value is DBNull)
			{
				return EscapedValue.DbNull;
			}

			// Only the type codes listed below are handled here; other IConvertible values, such
			// as bool, fall through to the checks after the switch.
			if (value is IConvertible convertible)
			{
				switch (convertible.GetTypeCode())
				{
					case TypeCode.DateTime:
						var date = convertible is DateTime dateTím ? dateTím : convertible.ToDateTime(null);
						// Out-of-range dates are clamped rather than rejected, so every DateTime
						// yields a literal within the fixed bounds.
						if (date < MinDateTimeValue)
						{
							date = MinDateTimeValue;
						}
						else if (date > MaxDateTimeValue)
						{
							date = MaxDateTimeValue;
						}

						// http://stackoverflow.com/questions/8219402/how-to-directly-insert-a-timestamptz-value
						string dateString = date.Kind == DateTimeKind.Utc
							? FormattableString.Invariant($"'{date:yyyy-MM-ddTHH:mm:ssZ}'::timestamptz")
							: FormattableString.Invariant($"'{date:yyyy-MM-ddTHH:mm:ss}'::timestamp");
						// UTC values get a trailing Z and a timestamptz cast; Local and
						// Unspecified values become plain timestamp. Seconds are the finest part
						// kept.
						return EscapedValue.Create(value, dateString);

					// G9 for float and G17 for double print enough digits that parsing the text
					// back gives the same binary value.
					case TypeCode.Single:
						// W: https://msdn.microsoft.com/en-us/library/system.single.tostring.aspx
						// G9: http://stackoverflow.com/questions/1289547/net-4-single-to-string-gives-too-many-significant-digits-but-tostringg9-whats
						return EscapedValue.Create(value, ((float)convertible).ToString("G9", CultureInfo.InvariantCulture));

					case TypeCode.Double:
						// G17: http://stackoverflow.com/questions/1289547/net-4-single-to-string-gives-too-many-significant-digits-but-tostringg9-whats
						return EscapedValue.Create(value, ((double)convertible).ToString("G17", CultureInfo.InvariantCulture));

					// All integer types and decimal print with the invariant culture, so a decimal
					// separator is always a dot.
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					case TypeCode.Decimal:
						return EscapedValue.Create(value, convertible.ToString(CultureInfo.InvariantCulture));

					// A char is turned into a string first, and both become an N-prefixed quoted
					// literal whose body passes through PrepareString.
					case TypeCode.Char:
					case TypeCode.String:

						// Principal issue: http://stackoverflow.com/questions/845242/unicode-char-encoding-in-oracle-9i "UTF-16 are generated without SCSU and other compression".
						// I.e. N'' string shows where UTF-16 began.
						string val = value as string;
						string s = val != null ? val : convertible.ToString(CultureInfo.InvariantCulture);
						return EscapedValue.Create(value, "N'" + s.PrepareString() + '\'');
				}
			}

			// Guid is not IConvertible, so it is handled after the switch and emitted as a quoted
			// value cast to uuid.
			if (value is Guid)
			{
				var guid = (Guid)value;

				return EscapedValue.Create(value, "'{0}'::uuid".FormatWith(guid));
			}

			if (value is bool)
			{
				var x = (bool)value;

				return EscapedValue.Create(value, x ? "true" : "false");
			}

			// Bytes are sent as base64 text decoded on the server, so no byte value needs escaping
			// inside the SQL.
			if (value is byte[] bytes)
			{
				var base64 = Convert.ToBase64String(bytes);
				var byteString = "decode('" + base64 + "', 'base64')";

				return EscapedValue.Create(value, byteString);
			}

			// Any other type is inlined through its ToString text without quoting or escaping.
			return EscapedValue.Create(value, value.ToString());
		}

		/// <summary>
		/// Same as Escape, except that null gives the timestamp-typed NULL; DBNull still goes
		/// through Escape and yields the untyped DbNull.
		/// </summary>
		public static EscapedValue EscapeDateTime(object value)
		{
			if (value == null)
			{
				return NullDateTimeValue;
			}

			return Escape(value);
		}

		/// <summary>
		/// Returns true for the listed types. Every other type returns false, for example Int,
		/// BigInt, DateTime, Guid and XML.
		/// </summary>
		public static bool IsParameterRequired(ParameterTypeId type)
		{
			switch (type)
			{
				case ParameterTypeId.Date:
				case ParameterTypeId.Text:
				case ParameterTypeId.Double:
				case ParameterTypeId.Boolean:
				case ParameterTypeId.Time:
				case ParameterTypeId.Char:
				case ParameterTypeId.Image:
				case ParameterTypeId.Float:
				case ParameterTypeId.Money:
				case ParameterTypeId.SmallMoney:
				case ParameterTypeId.Html:
				case ParameterTypeId.Binary:
				case ParameterTypeId.UniqueIdentifier:
				case ParameterTypeId.VarBinary:
				case ParameterTypeId.NVarChar:
				case ParameterTypeId.Rtf:
				case ParameterTypeId.NChar:
				case ParameterTypeId.Array:
				case ParameterTypeId.Percent:
				case ParameterTypeId.Decimal:
				case ParameterTypeId.Icon:
				case ParameterTypeId.DataTable:
				case ParameterTypeId.VarChar:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Maps a PostgreSQL type name to a ParameterTypeId after lowercasing it. Geometric,
		/// network, json, interval and full-text types throw NotSupportedException.
		/// </summary>
		public static ParameterTypeId GetParameterTypeId(string dbTypeName)
		{
			if (string.IsNullOrWhiteSpace(dbTypeName))
			{
				throw new ArgumentNullException("dbTypeName");
			}

			var parameterType = dbTypeName.ToLower();
			// Matching is on the whole name, so a name with a modifier such as varchar(50) falls
			// to the default and throws; only numeric(38,10) is listed with its precision.
			switch (parameterType)
			{
				case "bigint":
					return ParameterTypeId.BigInt;
				case "bigserial":
					return ParameterTypeId.BigInt;
				case "bit":
					return ParameterTypeId.Boolean;
				case "bit varying":
					return ParameterTypeId.Boolean;
				case "bool":
					return ParameterTypeId.Boolean;
				case "boolean":
					return ParameterTypeId.Boolean;
				case "box":
					throw new NotSupportedException(parameterType);
				case "bytea":
					return ParameterTypeId.VarBinary;
				case "character":
					return ParameterTypeId.Char;
				case "character varying":
					return ParameterTypeId.Text;
				case "cidr":
					throw new NotSupportedException(parameterType);
				case "circle":
					throw new NotSupportedException(parameterType);
				case "date":
					return ParameterTypeId.Date;
				case "double precision":
					return ParameterTypeId.Double;
				case "inet":
					throw new NotSupportedException(parameterType);
				case "int2":
					return ParameterTypeId.TinyInt;
				case "int4":
					return ParameterTypeId.Int;
				case "int8":
					return ParameterTypeId.BigInt;
				case "integer":
					return ParameterTypeId.Int;
				case "interval":
					throw new NotSupportedException(parameterType);
				case "json":
					throw new NotSupportedException(parameterType);
				case "line":
					throw new NotSupportedException(parameterType);
				case "lseg":
					throw new NotSupportedException(parameterType);
				case "macaddr":
					throw new NotSupportedException(parameterType);
				case "money":
					return ParameterTypeId.Money;
				case "numeric":
					return ParameterTypeId.Decimal;
				case "numeric(38,10)":
					return ParameterTypeId.Decimal;
				case "nvarchar":
					return ParameterTypeId.NVarChar;
				case "path":
					throw new NotSupportedException(parameterType);
				case "point":
					throw new NotSupportedException(parameterType);
				case "polygon":
					throw new NotSupportedException(parameterType);
				case "real":
					return ParameterTypeId.Float;
				case "smallint":
					return ParameterTypeId.SmallInt;
				case "smallmoney":
					return ParameterTypeId.Money;
				case "smallserial":
					return ParameterTypeId.SmallInt;
				case "serial":
					return ParameterTypeId.Int;
				case "text":
					return ParameterTypeId.Text;
				case "tinyint":
					return ParameterTypeId.TinyInt;
				case "time":
					return ParameterTypeId.Time;
				case "time with time zone":
					return ParameterTypeId.DateTimeWithOffset;
				case "timestamp":
					return ParameterTypeId.DateTime;
				case "timestamp without time zone":
					return ParameterTypeId.DateTime;
				case "timestamp with time zone":
					return ParameterTypeId.DateTimeWithOffset;
				case "tsquery":
					throw new NotSupportedException(parameterType);
				case "tsvector":
					throw new NotSupportedException(parameterType);
				case "txid_snapshot":
					throw new NotSupportedException(parameterType);
				case "uuid":
					return ParameterTypeId.UniqueIdentifier;
				case "varchar":
					return ParameterTypeId.NVarChar;
				case "xml":
					return ParameterTypeId.XML;
				default:
					throw new NotSupportedException(parameterType);
			}
		}

		/// <summary>
		/// Guesses a parameter type from a value; for a collection, the first element decides.
		/// Anything unrecognised, including null and string, gives NVarChar.
		/// </summary>
		public static ParameterTypeId GetValueParameterTypeID(object value)
		{
			var type = ParameterTypeId.NVarChar;

			object prm = value;
			var valueListOperand = value as ValueListOperand;
			// A ValueListOperand contributes its wrapped Values collection. A byte[] is excluded,
			// so it is typed as VarBinary and not by its first byte.
			var array = valueListOperand != null
				? valueListOperand.Values?.GetWrappedValue() as ICollection
				: value is byte[] ? null : value as ICollection;
			// An empty collection keeps the collection itself as the sample. For example, an empty
			// object[] gives Array, while an empty int[] falls through to NVarChar.
			if (array != null && array.Count > 0)
			{
				prm = array.FirstOrDefaultEnumerable();
			}

			if (prm is Guid)
			{
				type = ParameterTypeId.UniqueIdentifier;
			}
			else if (prm is Int32)
			{
				type = ParameterTypeId.Int;
			}
			else if (prm is Int64)
			{
				type = ParameterTypeId.BigInt;
			}
			else if (prm is Boolean)
			{
				type = ParameterTypeId.Boolean;
			}
			else if (prm is DateTime)
			{
				type = ParameterTypeId.DateTime;
			}
			else if (prm is Decimal)
			{
				type = ParameterTypeId.Decimal;
			}
			else if (prm is Double)
			{
				type = ParameterTypeId.Double;
			}
			else if (prm is Single)
			{
				type = ParameterTypeId.Float;
			}
			else if (prm is Byte)
			{
				type = ParameterTypeId.TinyInt;
			}
			else if (prm is byte[])
			{
				type = ParameterTypeId.VarBinary;
			}
			else if (prm is object[])
			{
				type = ParameterTypeId.Array;
			}
			else if (prm is DataTable)
			{
				type = ParameterTypeId.DataTable;
			}
			// For example, a List<int> holding 5 gives Int, and an object[] whose first element is
			// a Guid gives UniqueIdentifier.
			return type;
		}

		/// <summary>
		/// Builds an NpgsqlParameter whose NpgsqlDbType comes from GetSqlDbType; a null value
		/// becomes DBNull.Value.
		/// </summary>
		public static DbParameter CreateParameter(string parameterName, ParameterTypeId type, int maxSize, object value, bool nullable, ParameterTypeId realType, bool encrypted)
		{
			// When the declared type and realType differ, realType wins unless the parameter is
			// encrypted, in which case the declared type is kept.
			var parameterType = type != realType
				? encrypted
					? type
					: realType
				: type;

			// The string conversions below require this mapped type. A Guid string that fails to
			// parse is left as text; any boolean string other than 1 or true, in any case, becomes
			// false.
			var npgsqlDbType = PostgreSqlExtensions.GetSqlDbType(parameterType);

			// Npgsql writes a uuid parameter from a Guid only, a boolean from a bool only; a search term's value comes as text.
			if (npgsqlDbType == NpgsqlDbType.Uuid && value is string text && Guid.TryParse(text, out Guid guid))
				value = guid;
			else if (npgsqlDbType == NpgsqlDbType.Boolean && value is string flag)
				value = flag == "1" || string.Equals(flag, bool.TrueString, StringComparison.OrdinalIgnoreCase);

			var parameter = new Npgsql.NpgsqlParameter(parameterName, npgsqlDbType, maxSize)
			{
				Value = value ?? DBNull.Value,
				IsNullable = nullable
			};
			return parameter;
		}

		/// <summary>
		/// Returns a size limit for the mapped NpgsqlDbType: 38 digits for money and numeric, byte
		/// widths for fixed-size numbers, and PostgreNCharMax for char and varchar.
		/// </summary>
		public static int GetMaxSize(ParameterTypeId type)
		{
			var postgreSqlDbType = GetSqlDbType(type);
			switch (postgreSqlDbType)
			{
				case NpgsqlDbType.Bytea:
					return OneGb;

				case NpgsqlDbType.Char:
				case NpgsqlDbType.Varchar:
					return PostgreNCharMax;

				case NpgsqlDbType.Money:
				case NpgsqlDbType.Numeric:
					return 38;

				case NpgsqlDbType.Uuid:
					return 32;

				case NpgsqlDbType.Bigint:
				case NpgsqlDbType.Date:
				case NpgsqlDbType.Time:
					return 8;

				case NpgsqlDbType.Integer:
				case NpgsqlDbType.Real:
					return 4;

				case NpgsqlDbType.Smallint:
					return 2;

				case NpgsqlDbType.Bit:
					return 1;

				// Text reports 0. In GetDbType, Text is returned as text earlier, before any size
				// is compared with this.
				case NpgsqlDbType.Text:
					return 0;

				// Types without a case here, such as Timestamp, Boolean, Double or Xml, get TwoGb.
				default:
					return TwoGb;
			}
		}

		/// <summary>
		/// Maps the platform-neutral ParameterTypeId to NpgsqlDbType; unlisted types throw
		/// NotSupportedException. Date, Time and DateTime all map to Timestamp.
		/// </summary>
		public static NpgsqlDbType GetSqlDbType(ParameterTypeId type)
		{
			switch (type)
			{
				case ParameterTypeId.Int:
					return NpgsqlDbType.Integer;

				case ParameterTypeId.Date:
				case ParameterTypeId.Time:
				case ParameterTypeId.DateTime:
					return NpgsqlDbType.Timestamp;

				case ParameterTypeId.Text:
					return NpgsqlDbType.Text;

				case ParameterTypeId.TinyInt:
				case ParameterTypeId.SmallInt:
					return NpgsqlDbType.Smallint;

				case ParameterTypeId.Double:
				case ParameterTypeId.Percent:
					return NpgsqlDbType.Double;

				case ParameterTypeId.Boolean:
					return NpgsqlDbType.Boolean;

				case ParameterTypeId.Char:
					return NpgsqlDbType.Char;

				case ParameterTypeId.Float:
					return NpgsqlDbType.Real;

				case ParameterTypeId.Money:
				case ParameterTypeId.SmallMoney:
					return NpgsqlDbType.Money;

				case ParameterTypeId.Icon:
				case ParameterTypeId.Image:
				case ParameterTypeId.VarBinary:
					return NpgsqlDbType.Bytea;

				// Array values are stored as bytea, the same mapping as binary data.
				case ParameterTypeId.Array:
					return NpgsqlDbType.Bytea;

				case ParameterTypeId.VarChar:
				case ParameterTypeId.NVarChar:
				case ParameterTypeId.Rtf:
				case ParameterTypeId.Html:
				case ParameterTypeId.Binary:
					return NpgsqlDbType.Varchar;

				case ParameterTypeId.NChar:
					return NpgsqlDbType.Varchar;

				case ParameterTypeId.UniqueIdentifier:
				case ParameterTypeId.Guid:
					return NpgsqlDbType.Uuid;

				case ParameterTypeId.Decimal:
					return NpgsqlDbType.Numeric;

				case ParameterTypeId.BigInt:
					return NpgsqlDbType.Bigint;

				case ParameterTypeId.XML:
					return NpgsqlDbType.Xml;

				case ParameterTypeId.DateTimeWithOffset:
					return NpgsqlDbType.TimestampTz;

				case ParameterTypeId.DataTable:
					return NpgsqlDbType.Integer | NpgsqlDbType.Array;

				default:
					throw new NotSupportedException($"No NpgsqlDbType for {type}");
			}
		}

		/// <summary>
		/// Produces a column type name, starting from the lowercased NpgsqlDbType name and then
		/// adjusting it per type. A size of -2 selects the serial types for SmallInt, Int and
		/// BigInt.
		/// </summary>
		public static string GetDbType(this ParameterTypeId type, int size = 0, int scale = -1)
		{
			if (type == ParameterTypeId.SmallInt && size == -2)
			{
				return "smallserial";
			}

			if (type == ParameterTypeId.Int && size == -2)
			{
				return "serial";
			}
			if (type == ParameterTypeId.BigInt && size == -2)
			{
				return "bigserial";
			}

			// For example Integer gives integer, Varchar gives varchar and Double gives double;
			// the cases below add sizes or replace the name.
			var typeName = PostgreSqlExtensions.GetSqlDbType(type).ToString().ToLower();

			// Date, Time and DateTime all come out as timestamp WITHOUT TIME ZONE, so a Time
			// column also stores a date.
			switch (type)
			{
				case ParameterTypeId.Date:
				case ParameterTypeId.DateTime:
				case ParameterTypeId.Time:
					return typeName + " WITHOUT TIME ZONE";
			}

			// Text, VarBinary, Image, Icon and Array all stop here as text or bytea without any
			// length.
			if (typeName == "text" || typeName == "bytea")
			{
				return typeName;
			}

			switch (type)
			{
				case ParameterTypeId.Double:
				case ParameterTypeId.Percent:
					typeName = "double precision";
					break;

				// Char and NChar get a length, which is clamped to GetMaxSize when it is zero,
				// negative or too large. For example, Char with size 10 gives char(10).
				case ParameterTypeId.Char:
				case ParameterTypeId.Array:
				case ParameterTypeId.NChar:
					{
						var maxSize = PostgreSqlExtensions.GetMaxSize(type);
						if (size <= 0 || size > maxSize)
						{
							size = maxSize;
						}

						if (type != ParameterTypeId.Array)
						{
							typeName += string.Format(@"({0})", size);
						}
					}
					break;

				// NVarChar with no size, or with one above the limit, becomes text; NVarChar with
				// size 100 gives varchar(100). VarChar keeps varchar with the clamped length, for
				// example varchar(10485760) for size 0.
				case ParameterTypeId.Text:
				case ParameterTypeId.VarChar:
				case ParameterTypeId.NVarChar:
				case ParameterTypeId.VarBinary:
					{
						var maxSize = PostgreSqlExtensions.GetMaxSize(type);
						if (size <= 0 || size > maxSize)
						{
							size = maxSize;
						}

						if ((type == ParameterTypeId.Text || type == ParameterTypeId.NVarChar) && size == maxSize)
						{
							return "text";
						}

						if (type != ParameterTypeId.VarBinary)
						{
							typeName += string.Format(@"({0})", size);
						}
					}
					break;

				case ParameterTypeId.Rtf:
					{
						return "text";
					}
				// Precision defaults to 38 only when negative, and scale is kept below precision.
				// With no size and no scale given, the result is numeric(38,10).
				case ParameterTypeId.Decimal:
					{
						var maxSize = PostgreSqlExtensions.GetMaxSize(type);
						if (size < 0 || size > maxSize)
						{
							size = maxSize;
						}

						if (scale < 0) // -1 means "not specified"
						{
							scale = 10;
						}

						if (scale >= size)
						{
							scale = size - 1;
						}
						// A precision of 0 leaves plain numeric. Along the way the scale dropped
						// to -1, because it had to be below 0.
						if (size > 0)
						{
							typeName += string.Format(@"({0},{1})", size, scale);
						}
					}
					break;
			}

			return typeName;
		}

		/// <summary>
		/// Same as GetTableFunction with no alias, giving a bare function call.
		/// </summary>
		public static string GetFunction(string schema, bool system, string function, Version platformVersion, params object[] arguments)
		{
			return GetTableFunction(schema, system, function, null, platformVersion, arguments);
		}

		public static string GetTableFunction(string schema, bool system, string function, string alias, Version platformVersion, params object[] arguments)
		{
			return GetTableFunction(schema, system, function, alias, platformVersion, false, arguments);
		}

		/// <summary>
		/// Builds a function call expression. The name is mapped through AliasByPlatformHelper
		/// unless noPlatformAliasCheck is set, then quoted; a non-system function also gets the
		/// schema and is lowercased.
		/// </summary>
		public static string GetTableFunction(string schema, bool system, string function, string alias, Version platformVersion, bool noPlatformAliasCheck, params object[] arguments)
		{
			if (!noPlatformAliasCheck)
			{
				var platformFunction = AliasByPlatformHelper.GetPlatformAlias(function, DatabaseServerType.PostgreSql, null);
				if (!String.IsNullOrEmpty(platformFunction) && platformFunction != function)
				{
					function = platformFunction;
				}
			}

			function = AddBrackets(schema, function, platformVersion);

			// Lowercasing happens after quoting, so schema dbo with function MyFunc gives
			// dbo."myfunc" when the aliases leave the name unchanged.
			if (system == false)
			{
				function = schema + '.' + function.ToLowerInvariant();
			}

			// Arguments are inserted as their ToString text, separated by commas, so string
			// arguments must already be escaped literals. Null arguments give an empty list.
			function += "(" + (arguments == null ? String.Empty : String.Join(", ", arguments)) + ")";

			if (String.IsNullOrEmpty(alias) == true)
			{
				return function;
			}

			return function + " " + GetAlias(schema, alias, platformVersion);
		}

		/// <summary>
		/// Builds a statement that calls a routine through SELECT with the schema and lowercased,
		/// quoted name, ending in a semicolon. For example, with arguments 1 and 2 it gives select
		/// dbo."proc" (1, 2);.
		/// </summary>
		public static string GetProcedure(string schema, string procedure, Version platformVersion, params object[] arguments)
		{
			if (string.IsNullOrEmpty(schema))
			{
				throw new ArgumentNullException("schema");
			}
			var platformProcedure = AliasByPlatformHelper.GetPlatformAlias(procedure, DatabaseServerType.PostgreSql, null);
			if (!String.IsNullOrEmpty(platformProcedure) && platformProcedure != procedure)
			{
				procedure = platformProcedure;
			}

			procedure = "select " + schema + "." + AddBrackets(schema, procedure.ToLowerInvariant(), platformVersion);

			if ((arguments == null) || (arguments.Length == 0))
			{
				return procedure + " ();";
			}
			return procedure + " (" + string.Join(", ", arguments) + ");";
		}

		/// <summary>
		/// Writes the values inline as an array literal with a cast. For example, 1 and 2 give
		/// ARRAY[1,2]::int[].
		/// </summary>
		public static string GetAsArray(IEnumerable<int> values, string postgreTypeName = "int")
		{
			return GetAsArray(values.Cast<object>(), postgreTypeName);
		}
		/// <summary>
		/// A null list yields an empty string, not an empty array literal.
		/// </summary>
		public static string GetAsArray(IEnumerable<object> values, string postgreTypeName = "int")
		{
			if (values == null)
			{
				return string.Empty;
			}
			return "ARRAY[" + string.Join(",", values) + "]::" + postgreTypeName + "[]";
		}
		/// <summary>
		/// Turns the values into a one-column row source by unnesting the array. columnAlias is
		/// appended directly, so it needs its own leading space, for example " AS id".
		/// </summary>
		public static string GetAsTable(IEnumerable<int> values, string postgreTypeName = "int", string columnAlias = "")
		{
			return "(SELECT unnest(" + GetAsArray(values, postgreTypeName) + ")" + columnAlias + ")";
		}
		public static string GetAsTable(IEnumerable<object> values, string postgreTypeName = "int", string columnAlias = "")
		{
			return "(SELECT unnest(" + GetAsArray(values, postgreTypeName) + ")" + columnAlias + ")";
		}

		/// <summary>
		/// Выравнивает генератор идентификаторов таблицы
		/// </summary>
		/// <param name="database">База данных</param>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="columnName">Имя колонки</param>
		public static void ResetTableSequence(DatabaseGateway database, string tableName, string columnName)
		{
			if (database == null)
			{
				throw new ArgumentNullException("database");
			}
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentNullException("tableName");
			}
			if (string.IsNullOrWhiteSpace(columnName))
			{
				throw new ArgumentNullException("columnName");
			}

			// The statements run inside a session from CreateSession, and the restart is committed
			// only when a positive next id was found.
			using (var scopeDatabase = database.CreateSession(null, true, IsolationLevel.Unspecified))
			{
				// pg_get_serial_sequence receives the table as a quoted name inside a string
				// literal, so single quotes in both names are doubled first.
				var seqSql = "SELECT pg_get_serial_sequence('" + database.Schema + ".\"" + GetTableNameOnly(database.Schema, tableName).Replace("'", "''") + "\"', '" + GetTableNameOnly(database.Schema, columnName).Replace("'", "''") + "');";
				// Selects MAX+1 so that the sequence restarts at the first free id. For example, a
				// highest id of 41 makes the sequence restart at 42. This query reads the table
				// in database.Schema.
				var tableSql = "SELECT MAX(tab.\"" + GetTableNameOnly(database.Schema, columnName) + "\")+1 FROM " + database.Schema + ".\"" + GetTableNameOnly(database.Schema, tableName) + "\" tab";

				// The sequence name returned by pg_get_serial_sequence is placed unquoted in the
				// ALTER statement.
				var sequenceName = (String)database.ExecuteScalar(seqSql, -1, "");
				var lastMaxId = database.ExecuteScalar(tableSql, -1, "");
				// An empty table gives a null MAX, and the method returns with the sequence
				// unchanged.
				if (lastMaxId == null || lastMaxId == DBNull.Value)
				{
					return;
				}

				var maxId = lastMaxId.GetInt64Value();
				if (maxId > 0)
				{
					var sql = $"ALTER SEQUENCE {sequenceName} RESTART WITH {maxId}";
					database.ExecuteNonQuery(sql, -1, "");
					scopeDatabase.Commit();
				}
			}
		}

		public static string BuildHintsString(params string[] hints)
		{
			if (hints.Length == 0)
			{
				return string.Empty;
			}

			return " /*+ " + hints.Join(" ") + " */ ";
		}

		/// <summary>
		/// Rewrites a column default taken from Oracle syntax into a PostgreSQL default. Null or
		/// empty input is returned before the gateway is checked.
		/// </summary>
		public static string ConvertFromOracleDefaultValue(DatabaseGateway postgreSqlDatabase, ParameterTypeId type, string defaultValue)
		{
			if (string.IsNullOrEmpty(defaultValue))
			{
				return defaultValue;
			}
			if (postgreSqlDatabase == null)
			{
				throw new ArgumentNullException("postgreSqlDatabase");
			}

			var systemFunctions = postgreSqlDatabase.SystemFunctions;

			// Matching is done on a lowercased copy, while the text that is extracted and returned
			// comes from the unchanged input.
			var origenal = defaultValue;
			defaultValue = defaultValue.ToLowerInvariant();

			// These function markers are checked first and win over any type-specific rule;
			// sysdate and f_getdatetimeoffset both become the gateway's current-time function.
			if (defaultValue.Contains("sys_guid()"))
			{
				return systemFunctions.NewGuid();
			}
			if (defaultValue.Contains("sysdate"))
			{
				return systemFunctions.Now();
			}
			if (defaultValue.Contains("f_getdatetimeoffset"))
			{
				return systemFunctions.Now();
			}

			var isNumber = type == ParameterTypeId.Int
						 || type == ParameterTypeId.TinyInt
						 || type == ParameterTypeId.BigInt
						 || type == ParameterTypeId.SmallInt
				;
			if (isNumber)
			{
				// A quoted numeric default such as ('5') or (N'5') returns the text between the
				// first pair of quotes. Otherwise spaces, quotes and parentheses are trimmed and
				// the rest parsed, so (5) gives 5.
				if (defaultValue.Contains("(n'") || defaultValue.Contains("('"))
				{
					return origenal.ExtractFrom("'", "'");
				}

				if (Int64.TryParse(defaultValue.Trim(' ', '\'', '(', ')'), out var result))
				{
					return result.ToString();
				}
			}

			if (defaultValue.Contains("\u0001")) // Binary
			{
				return Escape(string.Empty).Value;
			}

			// Any 1 or true in the text gives (true); everything else, including 0 and false,
			// gives (false).
			if (type == ParameterTypeId.Boolean)
			{
				if (defaultValue.Contains('1') || defaultValue.IndexOf("true", StringComparison.OrdinalIgnoreCase) > -1)
				{
					return "(true)";
				}
				return "(false)";
			}

			// Only a default containing the Guid.Empty text is rewritten, keeping its quoted part
			// and adding a uuid cast; other uuid defaults fall through unchanged.
			if (type == ParameterTypeId.UniqueIdentifier)
			{
				var val = defaultValue;
				Guid empty = Guid.Empty;
				if (val.Contains(empty.ToString(), StringComparison.CurrentCulture))
				{
					return "'" + origenal.ExtractFrom("'", "'") + "'::uuid";
				}
			}

			// Defaults that match no rule are returned in their original case.
			return origenal;
		}

		/// <summary>
		/// Database names are always quoted as given, with no platform alias mapping; null or
		/// whitespace throws.
		/// </summary>
		public static string GetDatabaseName(string databaseName)
		{
			if (string.IsNullOrWhiteSpace(databaseName))
			{
				throw new ArgumentNullException("databaseName");
			}
			return AddBracketsForced(databaseName);
		}

		#endregion
	}
}
