/*
 * Not-match-mask operator fixed to full date-and-time mode; negation comes from the base classes.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class DateTimeNotMatchMaskOperator : BaseDateTimeNotMatchMaskOperator
	{
		public DateTimeNotMatchMaskOperator() : base(DateTimeMaskMode.DateTime)
		{
		}
	}
}
