/*
 * Turns result tables into CleanLogHistory objects by filling in the two DataTableConverter hooks.
 * One hook builds a CleanLogHistoryMapping for a table. The other builds each row's object from
 * the inherited Connection, that mapping and the row index.
 */
#nullable enable

using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal sealed class CleanLogHistoryConverter : DataTableConverter<CleanLogHistory, CleanLogHistoryMapping>
    {
        #region Constructor

        public CleanLogHistoryConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
        {
        }

        #endregion
        #region Overrides

        protected override CleanLogHistoryMapping CreateMapping(DynamicDataTable table)
        {
            return new CleanLogHistoryMapping(table);
        }

        protected override CleanLogHistory CreateObject(CleanLogHistoryMapping mappingTable, int row)
        {
            return new CleanLogHistory(Connection, mappingTable, row);
        }
        #endregion
    }
}
