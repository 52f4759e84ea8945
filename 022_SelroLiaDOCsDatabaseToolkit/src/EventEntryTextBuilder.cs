/*
 * Formats an event log entry as a single line. Information, warning and error entries become "time
 * [source] message", and any other entry type yields only the message text.
 */
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public static class EventEntryTextBuilder
	{
		internal static string BuildEntryString(EventLogEntry entry)
		{
			string msg;
			switch (entry.EntryType)
			{
				case EventLogEntryType.Information:
					msg = $"{entry.TimeGenerated} [{entry.Source}] {entry.Message}";
					break;
				case EventLogEntryType.Warning:
					msg = $"{entry.TimeGenerated} [{entry.Source}] {entry.Message}";
					break;
				case EventLogEntryType.Error:
					msg = $"{entry.TimeGenerated} [{entry.Source}] {entry.Message}";
					break;
				default:
					msg = entry.Message;
					break;
			}
			return msg;
		}
	}
}
