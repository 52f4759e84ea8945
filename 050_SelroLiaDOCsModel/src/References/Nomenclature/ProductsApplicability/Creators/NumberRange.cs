/*
 * Represents an inclusive range of positive integers entered as text such as "5", "5 -", "5 - 9"
 * or "5 - ...". GetValidationMessage checks the text against the combined patterns and returns an
 * error message, or an empty string when the text is accepted. CreateNumberRange then splits the
 * text on dashes and builds the range, storing "..." as int.MaxValue to mark an open end. ToString
 * turns that value back into "...".
 */
using System.Linq;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    #region NumberRange
    public class NumberRange
    {
        #region Public methods

        /// <summary>
        /// A single number makes a one-element range, with start equal to end.
        /// </summary>
        public NumberRange(int startNumber)
        {
            StartNumber = startNumber;
            EndNumber = startNumber;
        }

        public NumberRange(int startNumber, int endNumber)
        {
            StartNumber = startNumber;
            EndNumber = endNumber;
        }

        public int StartNumber { get; private set; }

        public int EndNumber { get; private set; }

        public static bool Validate(int startNumber, int endNumber)
        {
            if (startNumber <= 0 || endNumber <= 0)
            {
                return false;
            }

            if (startNumber > endNumber)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects text that already passed GetValidationMessage, since int.Parse throws on
        /// anything else. "5 -" leaves one non-blank piece, so it becomes the single-number range
        /// 5.
        /// </summary>
        public static NumberRange CreateNumberRange(string numberRangeString)
        {
            if (numberRangeString.IsNullOrEmpty())
            {
                return null;
            }
            return CreateNumberRange(numberRangeString.Split('-').Where(s => !s.IsEmpty() && s.IsNotNullOrWhiteSpace()).ToArray());
        }

        public static string GetValidationMessage(string NumberRangeString)
        {
            if (!Regex.IsMatch(NumberRangeString, NumberRangesRegex))
            {
                return Messages.WrongNumberRangesInputError;
            }

            if (Regex.IsMatch(NumberRangeString, BothNumberRegex))
            {
                var numbers = NumberRangeString.Split('-');
                // The end pattern allows any number of digits, so TryParse also rejects values
                // that overflow int, such as "1 - 99999999999".
                if (!int.TryParse(numbers[0], out var startNumber) || !int.TryParse(numbers[1], out var endNumber))
                {
                    return Messages.WrongNumberRangesInputError;
                }
                // Equal ends pass; "3 - 0" matches the pattern but fails here.
                if (startNumber > endNumber)
                {
                    return Messages.IntervalBeginMustBeLessThanEnd;
                }
            }

            return string.Empty;
        }

        public override string ToString()
        {
            // The open end is checked first, so "5 - ..." round-trips. A literal end of
            // int.MaxValue also prints as open.
            if (EndNumber == MaxNumberValue)
            {
                return $"{StartNumber} - ...";
            }

            if (StartNumber == EndNumber)
            {
                return $"{StartNumber}";
            }

            return $"{StartNumber} - {EndNumber}";
        }
        #endregion

        #region Private methods
        private static NumberRange CreateNumberRange(string[] numbersString)
        {
            if (numbersString.Length == 1)
            {
                // int.Parse accepts the surrounding whitespace left by Split, so "3 - 7" parses as
                // 3 and 7.
                return new NumberRange(int.Parse(numbersString[0]));
            }

            var startNumber = int.Parse(numbersString[0]);
            var endNumber = numbersString[1].Trim().Equals(InfinityRangeChar) ? MaxNumberValue : int.Parse(numbersString[1]);

            return new NumberRange(startNumber, endNumber);
        }
        #endregion

        #region Fields

        private static readonly string EscapingInfinityRangeChar = @"\.\.\.";
        private static readonly string InfinityRangeChar = "...";

        private static readonly string StartNumberOnlyRegex = @"(^[1-9][0-9]*\s*$)"; // 1
        private static readonly string StartNumberWithDashRegex = @"(^[1-9][0-9]*\s*-\s*$)"; // 1 -
        private static readonly string BothNumberRegex = @"(^[1-9][0-9]*\s*-\s*\d+\s*$)"; // 1 - 2
        private static readonly string InfinityRangeRegex = $@"(^[1-9][0-9]*\s*-\s*{EscapingInfinityRangeChar}\s*$)"; // 1 - ...
        /// <summary>
        /// Each alternative carries its own anchors, so the whole string must match one form. A
        /// start with a leading zero is rejected.
        /// </summary>
        private static readonly string NumberRangesRegex = StartNumberOnlyRegex + "|" + StartNumberWithDashRegex + "|" + BothNumberRegex + "|" + InfinityRangeRegex;
        #endregion

        #region Public fields
        public static readonly int DefaultNumberValue = default;
        public static readonly int MinNumberValue = 1;
        public static readonly int MaxNumberValue = int.MaxValue;
        #endregion
    }
    #endregion
}
