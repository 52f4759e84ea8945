/*
 * Table name Logs plus Fields, numbered 0 (PK) to 9 (ObjectId) by declaration order.
 */
namespace SelroLia.DOCs.Data.Logging.AccessesLog
{
	public static class AccessesLogNames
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
			ReferenceName,
			ReferenceGuid,
			ObjectId
		}
	}
}
