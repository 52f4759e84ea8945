/*
 * Supplies the sessions-log hooks to the table converter: CreateMapping wraps a DynamicDataTable,
 * and CreateObject builds one SessionsLog from that mapping and a row index, together with the
 * converter's Connection.
 */
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class SessionsLogConverter : DataTableConverter<SessionsLog, SessionsLogMapping>
	{
		public SessionsLogConverter(ServerConnection connection, CancellationToken token = default) : base(connection, token)
		{
		}

		protected override SessionsLogMapping CreateMapping(DynamicDataTable table)
		{
			return new SessionsLogMapping(table);
		}

		protected override SessionsLog CreateObject(SessionsLogMapping mappingTable, int row)
		{
			return new SessionsLog(Connection, mappingTable, row);
		}
	}
}
