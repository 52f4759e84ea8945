/*
 * Table name Logs plus Fields numbered 0 (PK) to 12 (Response), with no EventType member.
 */
namespace SelroLia.DOCs.Data.Logging.WebServices
{
	public static class WebServiceLogNames
	{
		public const string TableName = "Logs";

		public enum Fields
		{
			PK,
			EventTime,
			WebServiceGuid,
			ServiceContract,
			OperationName,
			UserId,
			ClientViewId,
			HostId,
			ExecutionPlace,
			ProtocolType,
			Uri,
			Request,
			Response
		}
    }
}
