/*
 * Supplies the two factory hooks a DataTableConverter needs to produce FileHistoryRecord objects:
 * a FileHistoryMapping built over a DynamicDataTable, and a record built from that mapping and a
 * row index.
 */
using System.Threading;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders.FileHistory
{
    internal sealed class FileHistoryConverter : DataTableConverter<Model.References.Files.FileHistory.FileHistoryRecord, FileHistoryMapping>
    {
        public FileHistoryConverter(ServerConnection connection, CancellationToken token = default)
            : base(connection, token)
        {
        }

        protected override FileHistoryMapping CreateMapping(DynamicDataTable table) => new(table);

        protected override Model.References.Files.FileHistory.FileHistoryRecord CreateObject(FileHistoryMapping mappingTable, int row) => new(mappingTable, row);
    }
}
