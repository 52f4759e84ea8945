/*
 * Defines the master-server log filter as a sealed singleton. Its private constructor adds twelve
 * field names, including Transaction, Source, Receiver and MasterDataBinding, to the inherited
 * _fields list after the base constructor has run.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    internal sealed class MasterServerLogFilter : CommonDataLogFilter
    {
        private MasterServerLogFilter()
        {
            _fields.Add("PK");
            _fields.Add("EventTime");
            _fields.Add("Transaction");
            _fields.Add("EventType");
            _fields.Add("Description");
            _fields.Add("Source");
            _fields.Add("Receiver");
            _fields.Add("Reference");
            _fields.Add("MasterServer");
            _fields.Add("MasterDataBinding");
            _fields.Add("ExecutionPlace");
            _fields.Add("User");
        }

        /// <summary>
        /// Created once by the static initializer; the private constructor keeps it the only
        /// instance.
        /// </summary>
        public static readonly MasterServerLogFilter Instance = new MasterServerLogFilter();
    }
}
