/*
 * Mask-match operator fixed to date-only mode; all matching comes from the base class.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class DateMaskMatchOperator : BaseDateTimeMaskMatchOperator
	{
		public DateMaskMatchOperator() : base(DateTimeMaskMode.Date)
		{
		}
	}
}
