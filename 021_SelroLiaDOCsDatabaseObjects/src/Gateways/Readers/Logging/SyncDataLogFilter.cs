/*
 * Single shared filter for the synchronisation log. Its private constructor adds fourteen field
 * names to the inherited _fields collection, matching the fourteen keys of SyncDataLogReader's
 * operand map. HostName is among them, though it is a column of the joined hosts table, not of the
 * log table.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет фильтр для поиска по журналу синхронизации.
	/// </summary>
    internal sealed class SyncDataLogFilter : CommonDataLogFilter
    {
        /// <summary>
        /// The only instance; SyncDataLogReader lists it after CommonDataLogFilter.Instance.
        /// </summary>
        public static readonly SyncDataLogFilter Instance = new SyncDataLogFilter();

        private SyncDataLogFilter()
        {
            _fields.Add("PK");
            _fields.Add("EventTime");
            _fields.Add("Transaction");
            _fields.Add("Description");
            _fields.Add("ExchangeMode");
            _fields.Add("ProcessingMode");
            _fields.Add("MasterDataBinding");
            _fields.Add("Path");
            _fields.Add("ExternalPath");
            _fields.Add("Comment");
            _fields.Add("ObjectStatus");
            _fields.Add("Status");
            _fields.Add("UserId");
            // Resolves through SyncDataLogReader's map to the "ha" hosts alias, so it only works
            // in a query that joins that table.
            _fields.Add("HostName");
        }
    }
}
