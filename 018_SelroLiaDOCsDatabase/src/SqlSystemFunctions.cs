/*
 * SQL Server dialect of SystemFunctions. Each method returns T-SQL text built around
 * caller-supplied expressions, which are inserted unquoted and unchanged. Trim depends on the
 * feature set, and date-to-text formatting depends on a static format loaded by
 * ReloadAppConfiguration. TextBlobLength, TrimDateTime and RegexpReplace throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.SqlServer;

namespace SelroLia.DOCs.Database
{
    public sealed class SqlSystemFunctions : SystemFunctions
    {
        /// <summary>
        /// Null until ReloadAppConfiguration runs. The instance property copies it at construction,
        /// so instances created before a reload keep the earlier value.
        /// </summary>
        private static string _defaultDateTimeFormat;
        /// <summary>
        /// Fallback format used when the configuration setting is missing or empty.
        /// </summary>
        private const string _defaultDateTimeFormatConst = "dd.MM.yyyy HH:mm:ss.fff";

        public override string DefaultDateTimeFormat { get; set; } = _defaultDateTimeFormat;

        internal SqlSystemFunctions( DatabaseFeatures databaseFeatures )
            : base( databaseFeatures )
        {
        }

        /// <summary>
        /// Shares the gateway's set, so both classes treat the same characters as special in LIKE.
        /// </summary>
        protected sealed override HashSet<char> LikeEscapeChars
        {
            get { return SqlDatabaseGateway.SqlServerLikeEscapeSymbols; }
        }

        #region Overrides of SystemFunctions

        public override string Now()
        {
            return "GETDATE()";
        }

        public override string NewGuid()
        {
            return "NEWID()";
        }

        public override string IsNull( string expression, string defaultValue )
        {
            return "ISNULL(" + expression + ", " + defaultValue + ")";
        }

        public override string Avg( string field )
        {
            return "AVG(" + field + ")";
        }

        public override string Max( string field )
        {
            return "MAX(" + field + ")";
        }

        public override string Min( string field )
        {
            return "MIN(" + field + ")";
        }

        public override string Count( string field )
        {
            return "COUNT(" + field + ")";
        }

        public override string Sum( string field )
        {
            return "SUM(" + field + ")";
        }

        public override string Left( string field, int length )
        {
            return string.Format( "LEFT({0}, {1})", field, length );
        }

        public override string Length( string field )
        {
            return "LEN(" + field + ")";
        }

        public override string TextBlobLength( string field )
        {
            throw new NotSupportedException();
        }

        public override string DataLength( string field )
        {
            return "DATALENGTH(" + field + ")";
        }

        public override string Upper( string field )
        {
            return "UPPER(" + field + ")";
        }

        public override string Lower( string field )
        {
            return "LOWER(" + field + ")";
        }

        /// <summary>
        /// Servers without native TRIM get the equivalent RTRIM(LTRIM(...)) form.
        /// </summary>
        public override string Trim( string field )
        {
            if( !DatabaseFeatures.IsSupported_Trim)
            {
                return "RTRIM(LTRIM(" + field + "))";
            }

            return "TRIM(" + field + ")";
        }

        /// <summary>
        /// Joins with "+". Under SQL Server's default null handling, one NULL operand makes the
        /// whole result NULL. An empty array gives an empty string.
        /// </summary>
        public override string Concat( params string[] fields )
        {
            return String.Join( " + ", fields );
        }

        public override string CastToString( string field )
        {
            return "CONVERT(NVARCHAR(MAX), " + field + ")";
        }
        public override string CastToGuid( string field )
        {
            return "CONVERT(UNIQUEIDENTIFIER, " + field + ")";
        }

        public override string CastToInt32( string field )
        {
            return "CONVERT(INT, " + field + ")";
        }

        public override string CastDateTimeToString( string field )
        {
            return "CONVERT(NVARCHAR(20), " + field + ", 120)"; // ISO 8601 with seconds yyyy-mm-dd hh:mi:ss(24h) 	
        }

        /// <summary>
        /// A numeric format is used as a CONVERT style code, so "104" gives "CONVERT(NVARCHAR(20),
        /// f, 104)". Any other text is passed to FORMAT as a .NET pattern, as with the default
        /// "dd.MM.yyyy HH:mm:ss.fff".
        /// </summary>
        public override string CastDateTimeToFormatedString(string field)
        {
            if(!int.TryParse(DefaultDateTimeFormat, out var sqlFormatCode))
                return "FORMAT(" + field + ", '" + DefaultDateTimeFormat + "')";

            return $"CONVERT(NVARCHAR(20), {field}, {sqlFormatCode})";
        }

        /// <summary>
        /// The millisecond part is subtracted before converting, so 12:34:56.789 becomes 12:34:56.
        /// The expression text appears twice in the output.
        /// </summary>
        public override string CastToTime( string expression )
        {
            return "CONVERT(TIME, DATEADD(MS, -DATEPART(MS, " + expression + "), " + expression + "))";
        }

        public override string TrimDateTime( string field, string unitOfTime )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Bitwise OR sets the flag bits. The flag is parenthesized so compound flag expressions
        /// combine correctly.
        /// </summary>
        public override string AddFlag( string field, string flag )
        {
            return "(" + field + " | (" + flag + "))";
        }

        /// <summary>
        /// AND with the complement clears the bits, so RemoveFlag("F", "4") gives "(F &amp; (~4))".
        /// </summary>
        public override string RemoveFlag( string field, string flag )
        {
            return "(" + field + " & (~" + flag + "))";
        }

        public override string GetFlag( string field, string flag )
        {
            return "(" + field + " & " + flag + ")";
        }

        public override string SwapFlag( string field, string flag )
        {
            return "(" + field + " ^ " + flag + ")";
        }

        public override string IndexOf( string subString, string mainString )
        {
            return "CHARINDEX(" + subString + ", " + mainString + ")";
        }

        /// <summary>
        /// The field name is resolved through GetFieldName with the gateway's schema and server
        /// version. The result is "ISNULL(MAX(field), 0)+ 1", so an empty table yields 1.
        /// </summary>
        public override string IncrementedMax( string fieldName )
        {
            var field = MsSqlExtensions.GetFieldName( DatabaseFeatures.DatabaseGateway.Schema, String.Empty, fieldName, String.Empty, DatabaseFeatures.DatabaseGateway.ServerVersion, true );
            return IsNull( Max( field ), "0" ) + "+ 1";
        }

        /// <summary>
        /// The CASE yields NullValue when the expression differs from value and yields value
        /// otherwise. value is inserted through its text form.
        /// </summary>
        public override string NullIfNot( string expression, object value )
        {
            return $"CASE WHEN {expression} {OperationType.NotEqual.GetOperation()} {value} THEN {NullValue} ELSE {value} END";
        }

        /// <summary>
        /// The '.####' pattern allows up to four fractional digits.
        /// </summary>
        public override string CastMoneyToString( string expression )
        {
            return $"FORMAT({expression}, '.####')";
        }

        /// <summary>
        /// Bracketing makes LIKE treat the character literally, so '_' becomes "[_]".
        /// </summary>
        protected sealed override string GetPreparedCharForLike( char ch )
        {
            return $"[{ch}]";
        }
        public override string DateAdd( string interval, object incrementExpression, string dateExpression )
        {
            return $"DATEADD({interval}, {incrementExpression}, {dateExpression})";
        }

        #endregion

        #region Config

        /// <summary>
        /// Reads "DateTimeToStringFormat.SqlServer". An empty or missing value selects the constant
        /// default. Only instances created afterwards pick up the change.
        /// </summary>
        public static void ReloadAppConfiguration( Assembly assembly = null )
        {
            var appConfig = new ConfigurationManagerHelper( assembly );
            string defaultDateTimeFormat = appConfig.GetStringSetting( "DateTimeToStringFormat.SqlServer" );
            _defaultDateTimeFormat = !string.IsNullOrEmpty(defaultDateTimeFormat) ? defaultDateTimeFormat : _defaultDateTimeFormatConst;
        }

        #endregion


        /// <summary>
        /// Same CHARINDEX as IndexOf: the searched-for text comes first and the source text second.
        /// </summary>
        public override string CharIndex( string expressionToFind, string sourceExpression )
        {
            return "CHARINDEX(" + expressionToFind + "," + sourceExpression + ")";
        }

        public override string RegexpReplace( string field, string pattern, string replacement )
        {
            throw new NotSupportedException();
        }

        public override string Reverse( string field )
        {
            return "REVERSE(" + field + ")";
        }

        /// <summary>
        /// index is used as RIGHT's character count, taken from the end of the string.
        /// </summary>
        public override string Right( string field, string index )
        {
            return "RIGHT(" + field + ", " + index + ")";
        }
    }
}
