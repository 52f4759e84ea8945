/*
 * Filter for the updates log that adds eight names to the inherited _fields collection: event
 * data, several version fields and the result. The constructor is internal, so code in the same
 * assembly can create instances besides Instance.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет фильтр для поиска по журналу обновлений.
	/// </summary>
    internal sealed class UpdatesLogFilter : CommonDataLogFilter
    {
        internal UpdatesLogFilter()
        {
			_fields.Add("PK");
			_fields.Add("EventType");
			_fields.Add("EventTime");
			_fields.Add("AppVersion");
			_fields.Add("PrevDBVersion");
			_fields.Add("DBVersion");
			_fields.Add("ContractVersion");
			_fields.Add("Result");
		}

        public static readonly UpdatesLogFilter Instance = new UpdatesLogFilter();
    }
}
