/*
 * Client side of the sync data RPC contract. Each abstract method is bound by AttachedTo to the
 * operation of the same name on SyncDataServer, and Info describes the service both sides use.
 * Calls that run queries also pass a timeout.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.SyncData.Model.Service
{
	/// <summary>
	/// Client of the sync data contract (<see cref="SyncDataServer"/>).
	/// </summary>
	public abstract class SyncDataClient : ServiceClient
	{
		protected SyncDataClient(ClientSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// The service name, contract name, instance mode and transfer mode here match those of
		/// SyncDataServer.Info exactly.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.SyncData.Model.Service", "SyncData", InstanceMode.PerSession, TransferMode.Streamed);

		[AttachedTo("GetSchema")]
		public abstract ValueTask<Schema> GetSchemaAsync(ClientCallContext context = null);

		[AttachedTo("UpdateTable")]
		public abstract ValueTask UpdateTableAsync(Table table, int timeout, ClientCallContext context = null);

		[AttachedTo("SetSchema")]
		public abstract ValueTask SetSchemaAsync(Schema schema, ClientCallContext context = null);

		[AttachedTo("ExecuteSelectQuery")]
		public abstract ValueTask<DynamicDataSet> ExecuteSelectQueryAsync(TableReadSettings settings, int timeout, ClientCallContext context = null);

		/// <summary>
		/// This returns the duplex call rather than a task. Its first message is a
		/// ChunkInitSelectData, and each later plain ChunkSelectData asks for the next chunk.
		/// </summary>
		[AttachedTo("ExecuteChunkSelectQuery")]
		public abstract DuplexStreamingCall<ChunkSelectData, DynamicDataSet> ExecuteChunkSelectQuery(ClientCallContext context = null);

		/// <summary>
		/// Gives the number of rows that the options' filter selects.
		/// </summary>
		[AttachedTo("ExecuteSelectScalarQuery")]
		public abstract ValueTask<int> ExecuteSelectScalarQueryAsync(SelectQueryOptions option, string idColumnName, int timeout, ClientCallContext context = null);

		/// <summary>
		/// The tags travel beside the data set, since a table's tags are not carried with its data.
		/// </summary>
		[AttachedTo("ExecuteModifyQuery")]
		public abstract ValueTask ExecuteModifyQueryAsync(DynamicDataSet data, Dictionary<string, TableTags> tags, int timeout, ClientCallContext context = null);

		[AttachedTo("ExecuteDeleteQuery")]
		public abstract ValueTask ExecuteDeleteQueryAsync(DynamicDataSet data, int timeout, ClientCallContext context = null);
	}
}
