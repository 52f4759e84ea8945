/*
 * Produces ImportDataLog objects from a table through the DataTableConverter hooks. CreateMapping
 * wraps the table in an ImportDataLogMapping. CreateObject passes the inherited Connection, that
 * mapping and a row index to a new ImportDataLog.
 */
#nullable enable
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class ImportDataLogConverter : DataTableConverter<ImportDataLog, ImportDataLogMapping>
    {
        /// <summary>
        /// Leaving out the token gives CancellationToken.None.
        /// </summary>
        public ImportDataLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
        {
        }

        protected override ImportDataLogMapping CreateMapping(DynamicDataTable table)
        {
            return new ImportDataLogMapping(table);
        }

        protected override ImportDataLog CreateObject(ImportDataLogMapping mappingTable, int row)
        {
            return new ImportDataLog(Connection, mappingTable, row);
        }
    }
}
