using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.SyncData.Model.Service
{
	/// <summary>
	/// Server of the sync data contract: the sync data provider (076) serves an external database's
	/// schema, reads and writes over a named pipe to the process that started it
	/// (<see cref="ProxyDatabaseAdapter"/>).
	/// </summary>
	public abstract class SyncDataServer : ServiceServer
	{
		/// <summary>
		/// Must equal SyncDataClient.Info: both sides describe one contract.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.SyncData.Model.Service", "SyncData", InstanceMode.PerSession, TransferMode.Streamed);

		[AttachedTo("GetSchema")]
		public abstract ValueTask<Schema> GetSchema(ServerCallContext context);

		[AttachedTo("UpdateTable")]
		public abstract ValueTask UpdateTable(Table table, int timeout, ServerCallContext context);

		[AttachedTo("SetSchema")]
		public abstract ValueTask SetSchema(Schema schema, ServerCallContext context);

		[AttachedTo("ExecuteSelectQuery")]
		public abstract ValueTask<DynamicDataSet> ExecuteSelectQuery(TableReadSettings settings, int timeout, ServerCallContext context);

		/// <summary>
		/// The first request carries the read (ChunkInitSelectData); each chunk written waits for the
		/// client's next request.
		/// </summary>
		[AttachedTo("ExecuteChunkSelectQuery")]
		public abstract ValueTask ExecuteChunkSelectQuery(RequestReader<ChunkSelectData> request, ResponseWriter<DynamicDataSet> response, ServerCallContext context);

		[AttachedTo("ExecuteSelectScalarQuery")]
		public abstract ValueTask<int> ExecuteSelectScalarQuery(SelectQueryOptions option, string idColumnName, int timeout, ServerCallContext context);

		[AttachedTo("ExecuteModifyQuery")]
		public abstract ValueTask ExecuteModifyQuery(DynamicDataSet data, Dictionary<string, TableTags> tags, int timeout, ServerCallContext context);

		[AttachedTo("ExecuteDeleteQuery")]
		public abstract ValueTask ExecuteDeleteQuery(DynamicDataSet data, int timeout, ServerCallContext context);
	}
}
