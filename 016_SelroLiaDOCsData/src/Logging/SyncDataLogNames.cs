/*
 * Table name Logs plus Fields numbered 0 (PK) to 14 (HostName), with a HostName member instead of
 * User and Host members.
 */
namespace SelroLia.DOCs.Data.Logging
{
	public static class SyncDataLogNames
	{
		public const string TableName = "Logs";

		public enum Fields
		{
			PK,
			EventTime,
			Transaction,
			Description,
			ExchangeMode,
			ProcessingMode,
			MasterDataBinding,
			Path,
			ExternalPath,
			Comment,
			ObjectStatus,
			Status,
			UserId,
			HostId,
			HostName
		}
	}
}
