/*
 * Produces Oracle SQL text fragments for the shared function interface. Each method splices its
 * arguments verbatim into NVL, SUBSTR, BITAND, DBMS_LOB, REGEXP and similar expressions, so
 * callers must pass ready SQL expressions or literals. Some builders compose others, such as Right
 * using Substr and Length. The date-to-text format comes from a static setting that
 * ReloadAppConfiguration fills.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Oracle;

namespace SelroLia.DOCs.Database
{
	public sealed class OracleSystemFunctions : SystemFunctions
	{
		private static string _defaultDateTimeFormat;

		/// <summary>
		/// Taken from the static value when the instance is created, so a later
		/// ReloadAppConfiguration does not change existing instances. Until the first reload it
		/// starts as null.
		/// </summary>
		public override string DefaultDateTimeFormat { get; set; } = _defaultDateTimeFormat;

		internal OracleSystemFunctions(DatabaseFeatures databaseFeatures)
			: base(databaseFeatures)
		{
		}

		public override string Now()
		{
			return "SYSDATE";
		}

		public override string NewGuid()
		{
			return "SYS_GUID()";
		}

		public override string IsNull(string expression, string defaultValue)
		{
			return "NVL(" + expression + ", " + defaultValue + ")";
		}

		#region Aggregate Functions
		public override string Avg(string field)
		{
			return "AVG(" + field + ")";
		}

		public override string Max(string field)
		{
			return "MAX(" + field + ")";
		}

		public override string Min(string field)
		{
			return "MIN(" + field + ")";
		}

		public override string Count(string field)
		{
			return "COUNT(" + field + ")";
		}

		public override string Sum(string field)
		{
			return "SUM(" + field + ")";
		}
		#endregion

		#region String Functions
		public override string Left(string field, int length)
		{
			// Oracle treats a start position of 0 as 1, so Left("name", 3) yields SUBSTR(name, 0,
			// 3), the first three characters.
			return string.Format("SUBSTR({0}, 0, {1})", field, length);
		}

		public override string Substr(string field, string startPositionExpression, string lengthExpression)
		{
			return "SUBSTR(" + field + ", " + startPositionExpression + ", " + lengthExpression + ")";
		}

		public override string Length(string field)
		{
			return LengthCore(field, "LENGTH");
		}

		public override string TextBlobCompare(string expression1, string expression2)
		{
			return "DBMS_LOB.COMPARE(" + expression1 + "," + expression2 + ")";
		}

		public override string TextBlobLength(string field)
		{
			// NVL makes a NULL LOB report length 0 instead of NULL.
			return "NVL(DBMS_LOB.GETLENGTH(" + field + "),0)";
		}

		public override string DataLength(string field)
		{
			return LengthCore(field, "LENGTHB");
		}

		public override string Upper(string field)
		{
			return "UPPER(" + field + ")";
		}

		public override string Lower(string field)
		{
			return "LOWER(" + field + ")";
		}

		public override string Trim(string field)
		{
			return "TRIM(" + field + ")";
		}

		public override string Concat(params string[] fields)
		{
			// Joins the expressions with Oracle's || concatenation operator.
			return fields.Join("||");
		}

		/// <summary>
		/// Преобразует выражение в строковый тип данных.
		/// </summary>
		/// <param name="field">Преобразуемое выражение.</param>
		/// <returns>Выражение в строковом представлении.</returns>
		public override string CastToString(string field)
		{
			return "TO_NCHAR(" + field + ")";
		}

		public override string CastToGuid(string field)
		{
			// The GUID is returned as text in the same way as CastToString.
			return "TO_NCHAR(" + field + ")";
		}

		public override string CastToInt32(string field)
		{
			return "TO_NUMBER(" + field + ")";
		}

		/// <summary>
		/// Приводит дату к строке формата 
		/// </summary>
		public override string CastDateTimeToString(string field)
		{
			return "TO_NCHAR(" + field + ", 'YYYY-MM-DD HH24:MI:SS')";
		}

		public override string CastDateTimeToFormatedString(string field)
		{
			return "TO_NCHAR(" + field + ", '" + DefaultDateTimeFormat + "')";
		}

		public override string TrimDateTime(string field, string unitOfTime)
		{
			throw new NotSupportedException("");
		}

		public override string AddFlag(string field, string flag)
		{
			// Adding the flag and subtracting the bits already set works like OR. For field 5 and
			// flag 2 it gives 5+2-0=7, and for field 7 and flag 2 it gives 7+2-2=7.
			return string.Format("({0} + {1} - BITAND({0}, {1}))", field, flag);
		}

		public override string RemoveFlag(string field, string flag)
		{
			// (0 - flag) - 1 equals the bitwise complement of flag in two's complement, so for
			// field 7 and flag 2 the mask is -3 and the result is 5.
			return "BITAND(" + field + ", (0 - " + flag + ") - 1)";
		}

		public override string GetFlag(string field, string flag)
		{
			return "BITAND(" + field + ", " + flag + ")";
		}

		public override string SwapFlag(string field, string flag)
		{
			// Computes field + flag - 2·BITAND(field, flag), which is XOR. Field 7 with flag 2
			// gives 5, and field 5 with flag 2 gives 7.
			return '(' + AddFlag(field, flag) + " - BITAND(" + field + ", " + flag + "))";
		}

		public override string IndexOf(string subString, string mainString)
		{
			// INSTR takes the searched string first, so the arguments are swapped relative to this
			// method. The result is a 1-based position, or 0 when not found.
			return "INSTR(" + mainString + ", " + subString + ")";
		}

		public override string IncrementedMax(string fieldName)
		{
			string columnExpression = OracleExtensions.GetFieldName(
				DatabaseFeatures.DatabaseGateway.Schema,
				string.Empty,
				fieldName,
				string.Empty,
				DatabaseFeatures.DatabaseGateway.ServerVersion,
				true);

			// NVL turns the MAX of an empty table into 0, so the first value produced is 1.
			return IsNull(Max(columnExpression), "0") + "+ 1";
		}

		public override string GetTextFromBlob(string fieldName)
		{
			// Returns only the first 2000 characters of the LOB.
			return "DBMS_LOB.SUBSTR(" + fieldName + ", 2000)";
		}

		public override string TranslateUsingNCharCs(string field)
		{
			// The field text is placed inside single quotes, so it is treated as a literal, not as
			// a column.
			return "TRANSLATE('" + field + "' USING NCHAR_CS)";
		}

		public override string CastToNClob(string fieldName)
		{
			return "TO_NCLOB(" + fieldName + ")";
		}

		public override string NullIfNot(string expression, object value)
		{
			// Yields NULL when the expression differs from value and value when it matches. A NULL
			// expression makes the comparison unknown and so also returns value.
			return string.Format("CASE WHEN {0} {1} {2} THEN {3} ELSE {4} END", expression, OperationType.NotEqual.GetOperation(), value, NullValue, value);
		}

		public override string CastMoneyToString(string expression)
		{
			// The format's leading sign space is trimmed first, then trailing zeros, then a
			// trailing dot. So 12.5 becomes "12.5000" then "12.5", and 12 becomes "12." then "12".
			return "TRIM(TRAILING '.' FROM TRIM(TRAILING '0' FROM TRIM(BOTH ' ' FROM TO_CHAR(" + expression + ", '9999999999.0000'))))";
		}

		public override string DateAdd(string interval, object incrementExpression, string dateExpression)
		{
			// DateAdd("DAY", 3, "d") produces "d + INTERVAL '3' DAY".
			return string.Format("{2} + INTERVAL '{1}' {0}", interval, incrementExpression, dateExpression);
		}

		public static void ReloadAppConfiguration(System.Reflection.Assembly assembly = null)
		{
			string dateTimeFormat = new ConfigurationManagerHelper(assembly).GetStringSetting("DateTimeToStringFormat.Oracle");
			// A missing or empty setting falls back to the built-in DD.MM.YYYY HH24:MI:SS pattern.
			_defaultDateTimeFormat = !string.IsNullOrEmpty(dateTimeFormat) ? dateTimeFormat : _defaultDateTimeFormatConst;
		}

		#endregion
		#region Boolean Logical Functions

		public override string CharIndex(string expressionToFind, string sourceExpression)
		{
			return "INSTR(" + sourceExpression + "," + expressionToFind + ")";
		}
		#endregion
		#region Other Functions

		private const string _defaultDateTimeFormatConst = "DD.MM.YYYY HH24:MI:SS";

		private string LengthCore(string field, string function)
		{
			// A value that is exactly the single character U+0001 reports length 0. Otherwise NVL
			// maps a NULL length to 0.
			return "CASE WHEN " + field + " LIKE '\u0001' THEN 0 ELSE " + IsNull(function + "(" + field + ")", 0) + " END";
		}

		public override string CastEmptyStringToXml(string expression)
		{
			var gateway = DatabaseFeatures.DatabaseGateway;
			var functions = gateway.SystemFunctions;
			var formatter = gateway.ValuesManager;

			// Values matching the empty-string literal become an escaped <NIL/> NCLOB. Other
			// values pass through unchanged.
			return "CASE WHEN " + expression + " LIKE " + formatter.EmptyStringValue + " THEN " + functions.CastToNClob((string)gateway.Escape("<NIL/>")) + " ELSE " + expression + " END";
		}

		// ReSharper disable once InconsistentNaming
		public override string RegexpReplace(string field, string pattern, string replacement)
		{
			return "REGEXP_REPLACE(" + field + ", " + pattern + ", " + replacement + ")";
		}

		// ReSharper disable once InconsistentNaming
		public override string RegexpLike(string field, string pattern)
		{
			return "REGEXP_LIKE(" + field + ", " + pattern + ")";
		}

		public override string Reverse(string field)
		{
			throw new NotSupportedException("");
		}

		public override string Right(string field, string index)
		{
			// For "ABCDE" and index 2, the start is 5-2+1=4 and the length is 2, giving "DE". An
			// index of 9 clamps the start to 1 and the length to 5.
			return Substr(field, "GREATEST(" + Length(field) + " - " + index + ", 0) + 1", "LEAST(" + Length(field) + ", " + index + ")");
		}
		#endregion

		public const string DbmsLobPackage = "DBMS_LOB";

		// ReSharper disable once InconsistentNaming
		public const string RegexpLikeFunction = "REGEXP_LIKE";
	}
}
