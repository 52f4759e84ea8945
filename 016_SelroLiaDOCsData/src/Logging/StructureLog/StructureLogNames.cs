/*
 * Table name Logs plus Fields numbered 0 (PK) to 8 (ReferenceGuid) by declaration order.
 */
namespace SelroLia.DOCs.Data.Logging.StructureLog
{
	public static class StructureLogNames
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
			ReferenceGuid
		}
	}
}
