/*
 * Passes DateTimeMaskMode.Time to the shared mask-match base and adds nothing else.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	class TimeMaskMatchOperator : BaseDateTimeMaskMatchOperator
	{
		#region Constructors

		public TimeMaskMatchOperator() : base(DateTimeMaskMode.Time)
		{
		}

		#endregion
	}
}
