/*
 * Passes DateTimeMaskMode.Time to the shared not-match mask base and adds nothing else.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	class TimeNotMatchMaskOperator : BaseDateTimeNotMatchMaskOperator
	{
		#region Constructors

		public TimeNotMatchMaskOperator() : base(DateTimeMaskMode.Time)
		{
		}

		#endregion
	}
}
