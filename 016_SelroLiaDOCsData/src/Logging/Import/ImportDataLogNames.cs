/*
 * Holds the import log table name as a constant and its column names as enum members.
 */
namespace SelroLia.DOCs.Data.Logging.Import
{
	public class ImportDataLogNames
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
			FileName,
			GroupId,
			Caption,
			ImportedObjects,
			ErrorText,
			ErrorStack,
		}
	}
}
