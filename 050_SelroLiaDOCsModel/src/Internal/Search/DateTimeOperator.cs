/*
 * Holds one shared instance of each date-time mask operator and substring operator, and offers two
 * checks that classify an operator. The fields are public and static, so every caller works with
 * the same objects.
 */
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
	public static class DateTimeOperator
	{
		public static ComparisonOperator DateTimeMatchMask = new DateTimeMaskMatchOperator();

		public static ComparisonOperator DateTimeNotMatchMask = new DateTimeNotMatchMaskOperator();

		public static ComparisonOperator DateMatchMask = new DateMaskMatchOperator();

		public static ComparisonOperator DateNotMatchMask = new DateNotMatchMaskOperator();

		public static ComparisonOperator TimeMatchMask = new TimeMaskMatchOperator();

		public static ComparisonOperator TimeNotMatchMask = new TimeNotMatchMaskOperator();

        public static ComparisonOperator ContainsSubstring = new DateTimeContainsSubstringOperator();
        public static ComparisonOperator NotContainSubstring = new DateTimeNotContainsSubstringOperator();

        public static DateTimeMaskMode? GetDateTimeMaskMode(ComparisonOperator comparisonOperator)
		{
			// Returns null for any operator outside the mask-match hierarchy; the match and
			// not-match variants both derive from it, so both report their mode.
			return (comparisonOperator as BaseDateTimeMaskMatchOperator)?.MaskMode;
		}

		public static bool IsSpecialDateTimeOperator(ComparisonOperator comparisonOperator)
		{
            // The not-contains operator derives from the contains operator, so it counts as
            // special too.
            return comparisonOperator is DateTimeContainsSubstringOperator;
		}
	}
}
