namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	/// <summary>
	/// Accepts only the data change log fields listed below.
	/// </summary>
	internal sealed class DataLogFilter : CommonDataLogFilter
	{
		public static readonly DataLogFilter Instance = new DataLogFilter();

		private DataLogFilter()
		{
			_fields.Add("PK");
			_fields.Add("EventType");
			_fields.Add("EventTime");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("ObjectName");
			_fields.Add("ObjectGuid");
		}
	}
}
