/*
 * Builds DataLog objects from result tables. CreateMapping wraps a table in a DataLogMapping, and
 * CreateObject makes a DataLog for a row from the inherited Connection, that mapping and the row
 * index.
 */
#nullable enable
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class DataLogConverter : DataTableConverter<DataLog, DataLogMapping>
    {
        #region Constructor

        /// <summary>
        /// An omitted token is default(CancellationToken), which equals CancellationToken.None.
        /// </summary>
        public DataLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
        {
        }


        #endregion
        #region Overrides

        protected override DataLogMapping CreateMapping(DynamicDataTable table)
        {
            return new DataLogMapping(table);
        }

        protected override DataLog CreateObject(DataLogMapping mappingTable, int row)
        {
            return new DataLog(Connection, mappingTable, row);
        }

        #endregion
    }
}
