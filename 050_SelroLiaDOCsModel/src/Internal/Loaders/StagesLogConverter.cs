/*
 * Supplies the stages-log hooks to the table converter: CreateMapping wraps a DynamicDataTable,
 * and CreateObject builds one StagesLog from the mapping, a row index and the converter's
 * Connection.
 */
using System.Threading;

using SelroLia.DOCs.Model.Logging;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class StagesLogConverter : DataTableConverter<StagesLog, StagesLogMapping>
	{
		public StagesLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
		{
		}

		protected override StagesLogMapping CreateMapping(DynamicDataTable table)
		{
			return new StagesLogMapping(table);
		}

		protected override StagesLog CreateObject(StagesLogMapping mappingTable, int row)
		{
			return new StagesLog(Connection, mappingTable, row);
		}
	}
}
