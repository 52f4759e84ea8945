/*
 * Sealed log event description that adds nothing of its own beyond the event id and text held by
 * its base class.
 */
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.Model.Logging
{
	public sealed class DownloadsLogEventDescription : LogEventDescription
	{
		internal DownloadsLogEventDescription(long eventId, string description) : base(eventId, description)
		{
		}
	}
}
