/*
 * Supplies the structure-log hooks to the table converter: CreateMapping wraps a DynamicDataTable,
 * and CreateObject builds one StructureLog from that mapping and a row index, handing it the
 * converter's Connection.
 */
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class StructureLogConverter : DataTableConverter<StructureLog, StructureLogMapping>
	{
		public StructureLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
		{
		}

		protected override StructureLogMapping CreateMapping(DynamicDataTable table)
		{
			return new StructureLogMapping(table);
		}

		protected override StructureLog CreateObject(StructureLogMapping mappingTable, int row)
		{
			return new StructureLog(Connection, mappingTable, row);
		}
	}
}
