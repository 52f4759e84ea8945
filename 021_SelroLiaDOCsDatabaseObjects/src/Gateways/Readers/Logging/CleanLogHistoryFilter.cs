/*
 * Singleton filter that makes CommonDataLogFilter accept only the six clean-history log field
 * names added below, and builds their terms with the shared base logic.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	internal sealed class CleanLogHistoryFilter : CommonDataLogFilter
	{
		public static readonly CleanLogHistoryFilter Instance = new CleanLogHistoryFilter();

		private CleanLogHistoryFilter()
		{
			_fields.Add("PK");
			_fields.Add("LogType");
			_fields.Add("EventTime");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("ReferenceId");
		}
	}
}
