/*
 * Table name Logs plus Fields numbered 0 (PK) to 10 (SchemeStageName), with each id paired with a
 * name.
 */
namespace SelroLia.DOCs.Data.Logging.StagesLog
{
	public static class StagesLogNames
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
			StageId,
			SchemeStageId,
			StageName,
			SchemeStageName
		}
	}
}
