/*
 * Defines the import-log filter as a singleton whose private constructor adds the import log's
 * filterable field names, including FileName and Caption, to the inherited _fields list.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    internal class ImportDataLogFilter : CommonDataLogFilter
    {
        private ImportDataLogFilter()
        {
            _fields.Add("PK");
            _fields.Add("EventType");
            _fields.Add("EventTime");
            _fields.Add("HostId");
            _fields.Add("UserId");
            _fields.Add("FileName");
            _fields.Add("Caption");
        }

        public static readonly ImportDataLogFilter Instance = new ImportDataLogFilter();
    }
}
