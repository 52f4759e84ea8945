/*
 * Produces MacroRunLog objects from a table through the DataTableConverter hooks. A
 * MacroRunLogMapping is built from the table, and each row's object gets the inherited Connection,
 * that mapping and its row index.
 */
#nullable enable
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class MacroRunLogConverter : DataTableConverter<MacroRunLog, MacroRunLogMapping>
    {
        public MacroRunLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
        {
        }

        protected override MacroRunLogMapping CreateMapping(DynamicDataTable table)
        {
            return new MacroRunLogMapping(table);
        }

        protected override MacroRunLog CreateObject(MacroRunLogMapping mappingTable, int row)
        {
            return new MacroRunLog(Connection, mappingTable, row);
        }
    }
}
