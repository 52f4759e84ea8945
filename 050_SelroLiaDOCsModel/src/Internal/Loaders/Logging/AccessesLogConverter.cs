/*
 * Supplies DataTableConverter hooks for AccessesLog entries: an AccessesLogMapping built over the
 * table, and one entry per row index, which also receives the converter's server connection.
 */
using System.Threading;
using SelroLia.DOCs.Model.Logging;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders.Logging
{
    internal sealed class AccessesLogConverter : DataTableConverter<AccessesLog, AccessesLogMapping>
    {
        public AccessesLogConverter(ServerConnection connection, CancellationToken token = default)
            : base(connection, token)
        {
        }

        protected override AccessesLogMapping CreateMapping(DynamicDataTable table) => new(table);

        protected override AccessesLog CreateObject(AccessesLogMapping mappingTable, int row) => new(Connection, mappingTable, row);
    }
}
