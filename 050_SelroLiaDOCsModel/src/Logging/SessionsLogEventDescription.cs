/*
 * Sealed log event description that only passes its id and text on to the base.
 */
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.Model.Logging
{
	public sealed class SessionsLogEventDescription : LogEventDescription
	{
		internal SessionsLogEventDescription(long eventId, string description) : base(eventId, description)
		{
		}
	}
}
