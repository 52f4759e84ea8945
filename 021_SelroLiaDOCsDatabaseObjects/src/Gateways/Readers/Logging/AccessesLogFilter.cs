/*
 * Singleton filter that makes CommonDataLogFilter accept only the eight accesses-log field names
 * added in the private constructor, and builds their terms with the shared base logic.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	internal sealed class AccessesLogFilter : CommonDataLogFilter
	{
		public static readonly AccessesLogFilter Instance  = new AccessesLogFilter();

		private AccessesLogFilter()
		{
			_fields.Add("PK");
			_fields.Add("EventType");
			_fields.Add("EventTime");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("ReferenceName");
			_fields.Add("ReferenceGuid");
			_fields.Add("ObjectId");
		}
	}
}
