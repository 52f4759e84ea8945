/*
 * Not-match-mask operator fixed to date-only mode; the negation and matching come from its base
 * classes.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class DateNotMatchMaskOperator : BaseDateTimeNotMatchMaskOperator
	{
		public DateNotMatchMaskOperator() : base(DateTimeMaskMode.Date)
		{
		}
	}
}
