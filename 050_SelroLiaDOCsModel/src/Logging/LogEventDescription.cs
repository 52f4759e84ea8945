/*
 * Pairs a fixed event id with settable text; the constructor's value, even null, replaces the
 * empty-string default.
 */
namespace SelroLia.DOCs.Model.Logging
{
	public class LogEventDescription
	{
		internal LogEventDescription(long eventId, string description)
		{
			EventId = eventId;
			Description = description;
		}

		public long EventId { get; }

		public string Description { get; set; } = string.Empty;
	}
}
