/*
 * Table name Logs plus Fields numbered 0 (PK) to 8 (Comment), with no user or host members.
 */
namespace SelroLia.DOCs.Data.Logging.UpdatesLog
{
    public static class UpdatesLogNames
    {
		public const string TableName = "Logs";

		public enum Fields
		{
			PK,
			EventType,
			EventTime,
			AppVersion,
			DBVersion,
			PrevDBVersion,
			ContractVersion,
			Result,
			Comment
		}
    }
}
