/*
 * Abstract base for per-database value handling. Subclasses supply escaping, parameter creation
 * and type mapping, and this class builds on them to turn default-value text into escaped SQL,
 * inline parameter values into query text, and expand table parameters into DECLARE/INSERT script.
 * TryParseDefaultValue dispatches on a parameter's real type and calls the abstract Escape on each
 * parsed value. Date types go instead through TryParseDateTime, which builds a function call
 * through the gateway's naming service. The gateway passed to the constructor supplies the server
 * type for the min/max date literals and the context for inlining queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database
{
	public abstract class DatabaseValuesManager
	{
		public const string DefaultFalseString = "0";
		public const string DefaultTrueString = "1";
		public const string DefaultNullString = "NULL";
		public const string DefaultEmptyString = "''";

		protected DatabaseValuesManager(DatabaseGateway databaseGateway)
		{
            this.DatabaseGateway = databaseGateway;
        }

		public virtual DateTime MinDateTimeValue => DateTime.MinValue;

		public virtual string FalseValueString => DefaultFalseString;

		public virtual string TrueValueString => DefaultTrueString;

		public virtual string NullValueString => DefaultNullString;

		public string DateTimeMinValue => GetDateTimeMinValue(DatabaseGateway.DatabaseServer);

		public string DateTimeMaxValue => GetDateTimeMaxValue(DatabaseGateway.DatabaseServer);

		public static DateTime DefaultMinDateTime => new DateTime(1753, 1, 1, 0, 0, 0, 0);

		public static DateTime DefaultMaxDateTime => new DateTime(3000, 12, 31, 0, 0, 0, 0);

		/// <summary>
		/// Each is filled on the first read of its matching property and then reused, so the
		/// server-specific literal is built once per instance.
		/// </summary>
		private EscapedValue _dateTimeMinEscapedValue = null;
		private EscapedValue _dateTimeMaxEscapedValue = null;

		/// <summary>
		/// Pairs the .NET DefaultMinDateTime with the server literal from DateTimeMinValue. The
		/// first read throws NotSupportedException for any server type other than the three handled
		/// below.
		/// </summary>
		public EscapedValue DateTimeMinEscapedValue => _dateTimeMinEscapedValue ?? (_dateTimeMinEscapedValue = EscapedValue.Create(DefaultMinDateTime, DateTimeMinValue));
		public EscapedValue DateTimeMaxEscapedValue => _dateTimeMaxEscapedValue ?? (_dateTimeMaxEscapedValue = EscapedValue.Create(DefaultMaxDateTime, DateTimeMaxValue));

		/// <summary>
		/// A new instance is built on each read, with the NULL text as both the raw and the escaped
		/// form.
		/// </summary>
		public virtual EscapedValue EscapedNullValueString => EscapedValue.Create(NullValueString, NullValueString);

		public virtual string EmptyStringValue => DefaultEmptyString;

		public virtual string BasicEmptyStringValue => string.Empty;

        protected DatabaseGateway DatabaseGateway { get; }

        protected internal abstract DbParameter CreateParameter(string parameterName, SelroLia.DOCs.Data.ParameterTypeId type, int maxSize, object value, bool nullable, SelroLia.DOCs.Data.ParameterTypeId realType, bool encrypted, string typeName = "");

        /// <summary>
        /// Removes one layer of parentheses when the value is wrapped in doubled ones, e.g. "((0))"
        /// becomes "(0)" and "(((1)))" becomes "((1))". Null, empty or otherwise shaped values are
        /// returned unchanged.
        /// </summary>
        public virtual string ConvertDefaultValue(ParameterTypeId type, string defaultValue)
		{
			if (!string.IsNullOrEmpty(defaultValue) && defaultValue.StartsWith("((") && defaultValue.EndsWith("))"))
			{
				defaultValue = defaultValue.Substring(1, defaultValue.Length - 2);
			}
			return defaultValue;
		}

		public abstract EscapedValue Escape(object value);

		public abstract string DbParameterNamePrefix { get; }

		public abstract string GetDbType(SelroLia.DOCs.Data.ParameterTypeId type, int size);

		public abstract int GetMaxSize(SelroLia.DOCs.Data.ParameterTypeId type);

		public abstract ParameterTypeId GetValueParameterTypeID(object value);

		public abstract bool IsParameterRequired(ParameterTypeId type);

		/// <summary>
		/// Builds a unique name from the prefix followed by the next id from CommonSqlExtensions,
		/// then hands off to the abstract overload.
		/// </summary>
		public DbParameter CreateParameter(ParameterTypeId type, int maxSize, object value, bool nullable, ParameterTypeId realType, bool encrypted, string typeName = "")
		{
			return CreateParameter($"{DbParameterNamePrefix}{CommonSqlExtensions.GetNextUniqueId()}", type, maxSize, value, nullable, realType, encrypted, typeName);
		}

		/// <summary>
		/// An empty parameter list returns the query untouched. Procedures get a name = value list
		/// appended; other queries have their values inlined by ParameterManager.
		/// </summary>
		public string ReplaceParameters(string query, IReadOnlyCollection<DbParameter> parameters, bool procedure, bool skipBinary = true)
		{
			if (parameters.IsNullOrEmpty())
			{
				return query;
			}
			query = procedure
				? ReplaceProcedureParameters(query, parameters, skipBinary)
				: ParameterManager.GetUnparameterizedQueryText(query, this.DatabaseGateway, parameters, false, skipBinary);
			return query;
		}

		private string ReplaceProcedureParameters(string query, IEnumerable<DbParameter> parameters, bool skipBinary)
		{
			// Each parameter becomes "Name = value". With skipBinary set, binary parameters show a
			// placeholder instead of their escaped bytes. For example, "proc" with @a escaping to
			// 1 and @b to 'x' yields "proc @a = 1, @b = 'x'".
			var queryParameters = parameters
			    .Select(x => new
			    {
			        Name = x.ParameterName,
			        Value = skipBinary && x.DbType == DbType.Binary ? "<BINARY_DATA>" : (string)Escape(x.Value)
			    })
			    .Select(item => item.Name + " = " + item.Value);

			return query + " " + String.Join(", ", queryParameters);
		}

		/// <summary>
		/// Returns true with an escaped value when a default can be produced. A nullable parameter
		/// short-circuits to DbNull whatever its DefaultValue. With no default text, only string
		/// types succeed, as an escaped empty string; all others return false with a null result.
		/// </summary>
		public bool TryParseDefaultValue(ParameterInfo parameter, Func<string> getDateOffsetValue, out EscapedValue resultEscapedValue)
		{
			if (parameter.Nullable)
			{
				resultEscapedValue = EscapedValue.DbNull;
				return true;
			}

			resultEscapedValue = null;
		    if (string.IsNullOrEmpty(parameter.DefaultValue))
		    {
                if (ParameterTypeInfo.IsString(parameter.RealParameterType))
                {
                    resultEscapedValue = Escape(string.Empty);
                    return true;
                }

                return false;
            }

			// Stays false for types whose branch never sets it, so Text, NText, Image and Binary
			// defaults fail with a null result.
			bool result = false;

			switch (parameter.RealParameterType)
			{
				case ParameterTypeId.Int:
				{
					// NumberStyles.Any with the invariant culture accepts signs, surrounding
					// whitespace and thousands separators, so "1,000" parses to 1000.
					result = int.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var integerValue);

					if (!result)
						break;

					resultEscapedValue = Escape(integerValue);
					break;
				}
				case ParameterTypeId.Date:
				case ParameterTypeId.Time:
				case ParameterTypeId.DateTime:
				{
					// Date types succeed only when the default matches the offset pattern below;
					// plain date text is not parsed.
					result = TryParseDateTime(parameter, getDateOffsetValue, out resultEscapedValue);
					break;
				}
				case ParameterTypeId.TinyInt:
				{
					result = byte.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out byte categoryValue);

					if (!result)
						break;

					resultEscapedValue = Escape(categoryValue);
					break;
				}
				case ParameterTypeId.Double:
				case ParameterTypeId.Real:
				{
					result = double.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue);

					if (!result)
						break;

					resultEscapedValue = Escape(doubleValue);
					break;
				}
				case ParameterTypeId.Boolean:
				{
					// bool.TryParse takes "true"/"False" in any case. Otherwise the text is read
					// as a number, and any nonzero value means true: "0" gives false, "2" gives
					// true.
					result = bool.TryParse(parameter.DefaultValue, out var boolValue);

					if (result)
					{
						resultEscapedValue = Escape(boolValue);
						break;
					}

					result = int.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var integerValue);

					if (!result)
						break;

					resultEscapedValue = Escape(integerValue != 0);
					break;
				}
				case ParameterTypeId.Float:
				{
					result = float.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var floatValue);

					if (!result)
						break;

					resultEscapedValue = Escape(floatValue);
					break;
				}
				case ParameterTypeId.Decimal:
				case ParameterTypeId.Money:
				{
					result = decimal.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalValue);

					if (!result)
						break;

					resultEscapedValue = Escape(decimalValue);
					break;
				}
				case ParameterTypeId.UniqueIdentifier:
				{
					result = Guid.TryParse(parameter.DefaultValue, out Guid guidValue);

					if (!result)
						break;

					resultEscapedValue = Escape(guidValue);
					break;
				}
				case ParameterTypeId.BigInt:
				{
					result = long.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var longValue);

					if (!result)
						break;

					resultEscapedValue = Escape(longValue);
					break;
				}
				case ParameterTypeId.SmallInt:
				{
					result = short.TryParse(parameter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var shortValue);

					if (!result)
						break;

					resultEscapedValue = Escape(shortValue);
					break;
				}
				case ParameterTypeId.Text:
				case ParameterTypeId.NText:
				case ParameterTypeId.Image:
				case ParameterTypeId.Binary:
					break;
				// Any other type, including the string types, passes the raw default text through
				// EscapeDefaultStringValue and always succeeds.
				default:
				{
					resultEscapedValue = EscapeDefaultStringValue(parameter.DefaultValue);
					result = true;
					break;
				}
			}
			return result;
		}

		internal virtual string GetTableParameterAsString(DbParameter par, bool asSelect = false)
		{
			if (DbParameterHelper.IsTableParameter(par))
			{
				DataTable dt = (DataTable)par.Value;
				StringBuilder sb = new StringBuilder(string.Format("DECLARE {0} xRefsIntArrayTable; ", par.ParameterName));
				if (dt.Rows.Count > 0)
				{
					var distinctValues = dt.Rows.Cast<DataRow>().Select(x => x.ItemArray[0]).ToList();
					foreach (var iValues in distinctValues.ConvertAll(v => string.Format("({0})", Convert.ToInt32(v))).SplitBySegments(500))
					{
						sb.AppendFormat("INSERT INTO {0} VALUES ", par.ParameterName);
						string values = iValues.Join(", ");
						sb.Append(values);
						sb.AppendLine("; ");
						sb.AppendLine();
					}
				}
				return sb.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// When a cached parameter with another name is supplied, its declaration is used and the
		/// query's references are renamed to it. The declaration is prepended only if its exact
		/// text is not already present, so repeated calls do not declare the variable twice.
		/// </summary>
		internal virtual string ObjectParameterToString(string query, DbParameter par, DbParameter cachedPar)
		{
			if (DbParameterHelper.IsTableParameter(par))
			{
				string declarationOfTableParameter = string.Format("{0} ", GetTableParameterAsString(cachedPar ?? par));
				if (cachedPar != null && cachedPar.ParameterName != par.ParameterName)
				{
					// The (?!\w) lookahead stops a longer name sharing the prefix from matching,
					// so renaming @p1 leaves @p10 intact.
					query = Regex.Replace(query, Regex.Escape(par.ParameterName) + @"(?!\w)", m => cachedPar.ParameterName);
				}

				if (query.IndexOf(declarationOfTableParameter) < 0)
				{
					return declarationOfTableParameter + " " + query;
				}
			}
			return query;
		}

        /// <summary>
        /// Hook that subclasses can override to treat string defaults differently; the base escapes
        /// them like any value.
        /// </summary>
        protected virtual EscapedValue EscapeDefaultStringValue(string s)
        {
            return Escape(s);
        }

        private bool TryParseDateTime(SelroLia.DOCs.Data.ParameterInfo parameter, Func<string> getDateOffsetValue, out EscapedValue resultEscapedValue)
		{
			// The match is not anchored and the unescaped dots match any character, so "1/2/3
			// 4:5:6" also fits. A failed match sets DbNull but still returns false.
			Match match = _dateTimeOffsetRegex.Match(parameter.DefaultValue);

			if (!match.Success)
			{
				resultEscapedValue = EscapedValue.DbNull;
				return false;
			}

			// Throws for unsupported servers before any parsing or function building is done.
			DatabasePlatformValidator.ThrowIfDatabaseNotSupported(DatabaseGateway.DatabaseServer);

			// Each group is digits with an optional minus sign, so parsing fails only on overflow,
			// such as an over-long digit run, which throws OverflowException.
			int years = int.Parse(match.Groups["years"].Value);
			int months = int.Parse(match.Groups["months"].Value);
			int days = int.Parse(match.Groups["days"].Value);
			int hours = int.Parse(match.Groups["hours"].Value);
			int minutes = int.Parse(match.Groups["minutes"].Value);
			int seconds = int.Parse(match.Groups["seconds"].Value);

            string dateOffsetValue = getDateOffsetValue?.Invoke();
            // A missing offset is sent as the gateway's NULL text, so the function always receives
            // every argument.
            string offsetValue = string.IsNullOrEmpty(dateOffsetValue) ? DatabaseGateway.ValuesManager.NullValueString : dateOffsetValue;
            string function = DatabaseGateway.Naming.GetFunction("f_GetDateTimeOffset", (int)parameter.RealParameterType, years, months, days,
					hours, minutes, seconds, offsetValue);

			// The raw value is the offset text, or empty when there is none, and the escaped value
			// is the generated function call.
			resultEscapedValue = EscapedValue.Create(dateOffsetValue ?? string.Empty, function);
			return true;
		}

		/// <summary>
		/// Expects six signed integer groups laid out as years.months.days hours:minutes:seconds,
		/// e.g. "0.-1.0 00:00:00" gives months -1 and zero for the rest.
		/// </summary>
		private static readonly Regex _dateTimeOffsetRegex = new Regex("(?<years>-?\\d+).(?<months>-?\\d+).(?<days>-?\\d+) (?<hours>-?\\d+):(?<minutes>-?\\d+):(?<seconds>-?\\d+)");

		/// <summary>
		/// Returns a server-specific SQL expression for the lower date bound. Any other server type
		/// throws NotSupportedException.
		/// </summary>
		public static string GetDateTimeMinValue(DatabaseServerType databaseServerType)
		{
			switch (databaseServerType)
			{
				case DatabaseServerType.SqlServer:
					return "CONVERT(DATETIME, '1753-01-01 00:00:00', 104)";
				case DatabaseServerType.Oracle:
					return "TO_DATE('1753-01-01 00:00:00', 'YYYY-MM-DD HH24:MI:SS')";
                case DatabaseServerType.PostgreSql:
                    return "CAST('1753-01-01 00:00:00' AS TIMESTAMP)";
                default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Upper-bound counterpart of GetDateTimeMinValue, covering the same server types and
		/// throwing the same exception for others.
		/// </summary>
		public static string GetDateTimeMaxValue(DatabaseServerType databaseServerType)
		{
			switch (databaseServerType)
			{
				case DatabaseServerType.SqlServer:
					return "CONVERT(DATETIME, '3000-31-12 00:00:00', 104)";
				case DatabaseServerType.Oracle:
					return "TO_DATE('3000-12-31 00:00:00', 'YYYY-MM-DD HH24:MI:SS')";
                case DatabaseServerType.PostgreSql:
                    return "CAST('3000-12-31 00:00:00' AS TIMESTAMP)";
                default:
					throw new NotSupportedException();
			}
		}
	}
}
