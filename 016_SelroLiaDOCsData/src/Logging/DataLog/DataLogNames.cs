/*
 * Table name Logs plus Fields, numbered 0 (PK) to 9 (LinkGuid) by declaration order.
 */
namespace SelroLia.DOCs.Data.Logging.DataLog
{
    public static class DataLogNames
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
			ObjectName,
			ObjectGuid,
			LinkGuid
		}
    }
}
