/*
 * Mask-match operator fixed to full date-and-time mode; matching comes from the base class.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class DateTimeMaskMatchOperator : BaseDateTimeMaskMatchOperator
	{
		public DateTimeMaskMatchOperator() : base(DateTimeMaskMode.DateTime)
		{
		}
	}
}
