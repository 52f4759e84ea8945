/*
 * Supplies the updates-log hooks to the table converter: CreateMapping wraps a DynamicDataTable,
 * and CreateObject builds one UpdatesLog from the mapping, a row index and the converter's
 * Connection.
 */
using System.Threading;

using SelroLia.DOCs.Model.Logging;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class UpdatesLogConverter : DataTableConverter<UpdatesLog, UpdatesLogMapping>
	{
		public UpdatesLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
		{
		}

		protected override UpdatesLogMapping CreateMapping(DynamicDataTable table) => new UpdatesLogMapping(table);

		protected override UpdatesLog CreateObject(UpdatesLogMapping mappingTable, int row) => new UpdatesLog(Connection, mappingTable, row);
	}
}
