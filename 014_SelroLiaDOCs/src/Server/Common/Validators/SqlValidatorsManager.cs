/*
 * Fills the format placeholders of a query text with invariant-culture values. In Syntax mode
 * every argument is checked first, and the first one that is not a number, Guid, date, boolean,
 * enum, null or plain dotted name throws before any text is built.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.Common.Validators
{
    /// <summary>
    /// Puts format arguments into query texts taken from resources, checking them as the mode
    /// asks. A text without arguments is returned as it is, braces included.
    /// </summary>
    public sealed class SqlValidatorsManager
    {
        /// <summary>
        /// A name part starts with a letter, "_" or "#", and dot-separated parts may follow.
        /// "dbo.Users" matches, while "1abc", "a b" and an empty string do not.
        /// </summary>
        private static readonly Regex _plainName = new Regex(@"^[\p{L}_#][\p{L}\p{Nd}_$#]*(\.[\p{L}_#][\p{L}\p{Nd}_$#]*)*$", RegexOptions.Compiled);

        public static SqlValidatorsManager Instance { get; } = new SqlValidatorsManager();

        private SqlValidatorsManager()
        {
        }

        public string GetValidatedSql(DatabaseServerType platform, string sql, SqlValidatorMode validatorMode, params object[] formatArgs)
        {
            if (sql == null)
                throw new ArgumentNullException(nameof(sql));

            // With no arguments the text skips string.Format, so single braces stay literal. With
            // arguments, literal braces must be doubled or string.Format throws a FormatException.
            if (formatArgs == null || formatArgs.Length == 0)
                return sql;

            if (validatorMode == SqlValidatorMode.Syntax)
            {
                for (int i = 0; i < formatArgs.Length; i++)
                {
                    if (!IsSafeValue(formatArgs[i]))
                        throw new ArgumentException($"Query argument {i} ('{formatArgs[i]}') is not a number, Guid, date or plain name.", nameof(formatArgs));
                }
            }

            // Placeholder values use the invariant culture, so 1.5 becomes "1.5" on every machine.
            return string.Format(CultureInfo.InvariantCulture, sql, formatArgs);
        }

        private static bool IsSafeValue(object value)
        {
            switch (value)
            {
                // A null argument is accepted, and string.Format renders it as an empty string.
                case null:
                case byte _:
                case short _:
                case int _:
                case long _:
                case decimal _:
                case double _:
                case float _:
                case Guid _:
                case DateTime _:
                case bool _:
                case Enum _:
                    return true;
                case string text:
                    return _plainName.IsMatch(text);
                // Any other type, such as char, uint or an arbitrary object, is rejected in Syntax
                // mode.
                default:
                    return false;
            }
        }
    }
}
