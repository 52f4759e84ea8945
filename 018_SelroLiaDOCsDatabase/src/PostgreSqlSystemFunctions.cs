/*
 * Supplies PostgreSQL SQL fragments for the shared system-function abstraction: each method
 * returns expression text built from its arguments and executes nothing. The UUID generator is
 * qualified with the gateway's current schema. The date-to-text format comes from a static setting
 * filled by ReloadAppConfiguration. TextBlobLength and Reverse throw NotSupportedException.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.Configuration;

using OperationTypeExtensions = SelroLia.DOCs.Data.Search.OperationTypeExtensions;

namespace SelroLia.DOCs.Database
{
	public sealed class PostgreSqlSystemFunctions : SystemFunctions
	{
		private const string _defaultDateTimeFormatConst = "dd.mm.yyyy hh24:mi:ss.ms";

		private static string _defaultDateTimeFormat;
		/// <summary>
		/// Each instance copies the static format when it is constructed, so ReloadAppConfiguration
		/// must run first for new instances to get the configured format.
		/// </summary>
		public override string DefaultDateTimeFormat { get; set; } = _defaultDateTimeFormat;

		internal PostgreSqlSystemFunctions(DatabaseFeatures databaseFeatures)
			: base(databaseFeatures)
		{
		}

		public override String Now()
		{
			// Returns a timestamp without time zone, rounded to 4 fractional-second digits.
			return "LOCALTIMESTAMP(4)";
		}
		public override String NewGuid()
		{
			return DatabaseFeatures.DatabaseGateway.Schema + ".gen_random_uuid()";
		}
		public override String IsNull(String expression, String defaultValue)
		{
			return $"COALESCE({expression}, {defaultValue})";
		}
		public override String Avg(String field)
		{
			return $"AVG({field})";
		}
		public override String Max(String field)
		{
			return $"MAX({field})";
		}
		public override String Min(String field)
		{
			return $"MIN({field})";
		}
		public override String Count(String field)
		{
			return $"COUNT({field})";
		}
		public override String Sum(String field)
		{
			return $"SUM({field})";
		}
		public override String Left(String field, Int32 length)
		{
			return $"LEFT({field}, {length})";
		}
		public override String Length(String field)
		{
			return $"length({field})";
		}
		public override String TextBlobLength(String field)
		{
			throw new NotSupportedException("");
		}
		public override String DataLength(String field)
		{
			return $"octet_length({field})";
		}
		public override String Upper(String field)
		{
			return $"UPPER({field})";
		}
		public override String Lower(String field)
		{
			return $"LOWER({field})";
		}
		public override String Trim(String field)
		{
			return $"TRIM({field})";
		}
		public override String Concat(params String[] fields)
		{
			return $"concat({fields.Join(", ")})";
		}
		public override String CastToString(String field)
		{
			return $"{field}::varchar";
		}
		public override String CastToGuid(String field)
		{
			return $"{field}::uuid";
		}
		public override String CastToInt32(String field)
		{
			return $"{field}::int";
		}
		public override String CastDateTimeToString(String field)
		{
			return $"{field}::varchar";
		}
		public override String CastDateTimeToFormatedString(String field)
		{
			return $"TO_CHAR({field}, '{DefaultDateTimeFormat}')";
		}
		public override String CastToTime(String expression)
		{
			return "CAST(" + expression + " AS TIME)";
		}
		public override String TrimDateTime(String field, String unitOfTime)
		{
			return $"date_trunc('{unitOfTime}',{field})";
		}
		public override String AddFlag(String field, String flag)
		{
			return "(" + field + " | (" + flag + "))";
		}
		public override String RemoveFlag(String field, String flag)
		{
			return "(" + field + " & (~" + flag + "))";
		}
		public override String GetFlag(String field, String flag)
		{
			return "(" + field + " & " + flag + ")";
		}
		public override String SwapFlag(String field, String flag)
		{
			// In PostgreSQL, # is bitwise XOR, so the flag bits are toggled.
			return "(" + field + " # " + flag + ")";
		}
		public override String IndexOf(String subString, String mainString)
		{
			// PostgreSQL's position is 1-based and yields 0 when the substring is absent.
			return "position(" + subString + " in " + mainString + ")";
		}

		public override string IncrementedMax(String fieldName)
		{
			string preparedFieldName = PostgreSqlExtensions.GetFieldName(DatabaseFeatures.DatabaseGateway.Schema, string.Empty, fieldName, string.Empty, DatabaseFeatures.DatabaseGateway.ServerVersion, true);
			// COALESCE makes an empty table yield 1; for a maximum of 41 the expression yields 42.
			return IsNull(Max(preparedFieldName), "0") + "+ 1";
		}

		public override String NullIfNot(String expression, Object value)
		{
			// Yields NULL when the expression equals the value, and otherwise yields the value
			// itself, not the expression.
			return $"CASE WHEN {expression} {OperationTypeExtensions.GetOperation(OperationType.Equal)} {value} THEN {NullValue} ELSE {value} END";
		}

		public override String CastMoneyToString(String expression)
		{
			// TRIM removes TO_CHAR's leading sign space, then trailing zeros and a trailing dot
			// are stripped; 12.5 becomes "12.5000", then "12.5", and 12 becomes "12.", then "12".
			return $"RTRIM(RTRIM(TRIM(FROM TO_CHAR({expression}::NUMERIC, '9999999999.0000')), '0'), '.')";
		}

		public override string DateAdd(string interval, object incrementExpression, string dateExpression)
		{
			// The increment is spliced into the literal, so DateAdd("day", 3, "d") gives "d +
			// INTERVAL '3 day'".
			return $"{dateExpression} + INTERVAL '{incrementExpression} {interval}'";
		}

		public static void ReloadAppConfiguration(
			System.Reflection.Assembly assembly = null
			)
		{
			string dateTimeToStringFormat = new ConfigurationManagerHelper(assembly).GetStringSetting("DateTimeToStringFormat.PostgreSql");
			// An empty or missing setting falls back to the built-in day.month.year format with
			// milliseconds.
			_defaultDateTimeFormat = !String.IsNullOrEmpty(dateTimeToStringFormat) ? dateTimeToStringFormat : _defaultDateTimeFormatConst;
		}

		public override string CharIndex(string expressionToFind, string sourceExpression)
		{
			// STRPOS takes the source first, so the arguments are swapped relative to this
			// method's signature.
			return $"STRPOS({sourceExpression},{expressionToFind})";
		}

		public override string RegexpReplace(string field, string pattern, string replacement)
		{
			return $"REGEXP_REPLACE({field}, {pattern}, {replacement})";
		}

		public override string Reverse(string field)
		{
			throw new NotSupportedException("");
		}

		public override string Right(string field, string index)
		{
			// The start position is length minus index plus one; for index 3 on a 10-character
			// value the start evaluates to 8.
			return Substr(field, Length(field) + $" - {index} + 1", index);
		}
	}
}
