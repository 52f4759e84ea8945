/*
 * Formats an event log record as a short string for identification or as a longer string with its
 * reference name and event type for import logging.
 */
namespace SelroLia.DOCs.DatabaseObjects.LogSync
{
	public static class EventLogRecordExtensions
	{
		public static string ToShortString( this EventLogRecord eventLog )
		{
			return string.Format
			(
				"{0}: {1}"
			  , nameof( EventLogRecord )
			  , eventLog.EventGuid
			);
		}

		/// <summary>
		/// Gives "EventLogRecord: 'name'\Type\guid"; each "\\" in the format string becomes one
		/// literal backslash.
		/// </summary>
		public static string ToInfoString( this EventLogRecord eventLog )
		{
			return string.Format
			(
				"{0}: '{1}'\\{2}\\{3}"
			  , nameof( EventLogRecord )
			  , eventLog.ReferenceName
			  , eventLog.EventType
			  , eventLog.EventGuid
			);
		}
	}
}
