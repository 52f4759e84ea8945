/*
 * Table name Logs plus Fields numbered 0 (PK) to 8 (ConfigurationName), with SessionGuid placed
 * before UserId.
 */
namespace SelroLia.DOCs.Data.Logging.SessionsLog
{
	public static class SessionsLogNames
	{
		public const string TableName = "Logs";

		public enum Fields
		{
			PK,
			EventType,
			EventTime,
			SessionGuid,
			UserId,
			HostId,
			User,
			Host,
			ConfigurationName
		}
	}
}
