/*
 * Table name Logs plus Fields numbered 0 (PK) to 14 (EndTime), with Duration, StartTime and
 * EndTime as separate members.
 */
namespace SelroLia.DOCs.Data.Logging.MacroRunLog
{
	public static class MacroRunLogNames
	{
		public const string TableName = "Logs";

		public enum Fields
		{
			PK,
			EventType,
			EventTime,
			UserId,
			HostId,
			User,
			Host,
			MacroId,
			MacroVersion,
			Duration,
			MacroMethod,
			ErrorText,
			MacroName,
			StartTime,
			EndTime
		}
	}
}
