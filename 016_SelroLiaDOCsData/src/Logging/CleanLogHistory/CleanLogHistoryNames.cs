/*
 * Table name CleanLogsHistory, unlike the Logs used elsewhere, plus Fields numbered 0 (PK) to 10
 * (ReferenceName).
 */
namespace SelroLia.DOCs.Data.Logging.CleanLogHistory
{
	public static class CleanLogHistoryNames
	{
		public const string TableName = "CleanLogsHistory";

		public enum Fields
		{
			PK,
			LogType,
			EventTime,
			UserId,
			HostId,
			User,
			Host,
			DateFrom,
			DateTo,
			ReferenceId,
			ReferenceName
		}
	}
}
