/*
 * Single shared filter for the stages log, whose private constructor adds seven field names to the
 * inherited _fields collection. Five are the common event fields; the other two are StageName and
 * SchemeStageName.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	/// <summary>
	/// Представляет фильтр для поиска по журналу этапов.
	/// </summary>
	internal sealed class StagesLogFilter : CommonDataLogFilter
	{
		public static readonly StagesLogFilter Instance = new StagesLogFilter();

		private StagesLogFilter()
		{
			_fields.Add("PK");
			_fields.Add("EventType");
			_fields.Add("EventTime");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("StageName");
			_fields.Add("SchemeStageName");
		}
	}
}
