/*
 * Single shared filter for the structure log that adds seven field names to the inherited _fields
 * collection. The last two name the logged reference, by name and by GUID.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	/// <summary>
	/// Представляет фильтр для поиска по журналу структуры.
	/// </summary>
	internal sealed class StructureLogFilter : CommonDataLogFilter
	{
		public static readonly StructureLogFilter Instance = new StructureLogFilter();

		private StructureLogFilter()
		{
			_fields.Add("PK");
			_fields.Add("EventType");
			_fields.Add("EventTime");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("ReferenceName");
			_fields.Add("ReferenceGuid");
		}
	}
}
