/*
 * Implements the RPC service by forwarding each call to Program.Connection and passing on the
 * call's cancellation token. Most handlers request a garbage collection in finally, after success
 * or failure. Select handlers use CollectSync and the others use Collect, while SetSchema and
 * ExecuteSelectScalarQuery request none. ExecuteChunkSelectQuery is a two-way stream that starts
 * with an init message and then sends packets paced by client messages. ExecuteModifyQuery copies
 * per-table key and column lists into table tags before forwarding.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.SyncData.Model.Service;

namespace SelroLia.DOCs.SyncData.Provider
{
    internal sealed class SyncDataServerImpl : SyncDataServer
    {
        public override async ValueTask<Schema> GetSchema(
            ServerCallContext context)
        {
            try
            {
                var schema = await Program.Connection
                    .GetSchemaAsync(context.CancellationToken)
                    .ConfigureAwait(false);

                // A null schema from the adapter is returned as null instead of being converted.
                return schema?.ToServiceData();
            }
            finally
            {
                GarbageCollectorRunner.Collect();
            }
        }

        public override async ValueTask UpdateTable(Table table, int timeout, ServerCallContext context)
        {
            try
            {
                await Program.Connection
                    .UpdateTableAsync(table, timeout, context.CancellationToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                GarbageCollectorRunner.Collect();
            }
        }

        public override ValueTask SetSchema(Schema schema, ServerCallContext context)
        {
            // Runs synchronously; default is an already completed ValueTask.
            Program.Connection.SetSchema(schema.Convert());

            return default;
        }

        public override async ValueTask<DynamicDataSet> ExecuteSelectQuery(TableReadSettings settings, int timeout, ServerCallContext context)
        {
            try
            {
                return await Program.Connection.ExecuteSelectQueryAsync(settings,
                  timeout, context.CancellationToken).ConfigureAwait(false);
            }
            finally
            {
                GarbageCollectorRunner.CollectSync();
            }
        }

        public override async ValueTask ExecuteChunkSelectQuery(
            RequestReader<ChunkSelectData> request,
            ResponseWriter<DynamicDataSet> response,
            ServerCallContext context)
        {
            try
            {
                ChunkInitSelectData initSelectData;

                // If the client sends nothing, or its first message is not an init message, the
                // call ends without querying.
                if (await request.MoveNextAsync().ConfigureAwait(false) is false ||
                    request.Current is not ChunkInitSelectData chunkInitSelectData)
                    return;

                initSelectData = chunkInitSelectData;

                await Program.Connection
                    .ExecuteChunkSelectQueryAsync(
                      initSelectData.Settings,
                      async (dataSet) =>
                      {
                          // After each packet is written, the next packet waits for another client
                          // message, so the client sets the pace; the message content is not read.
                          await response.WriteAsync(dataSet).ConfigureAwait(false);
                          await request.MoveNextAsync().ConfigureAwait(false);
                      },
                      initSelectData.PacketSize,
                      initSelectData.Timeout,
                      context.CancellationToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                GarbageCollectorRunner.CollectSync();
            }
        }

        public override ValueTask<int> ExecuteSelectScalarQuery(
            SelectQueryOptions option, 
            string idColumnName, 
            int timeout, 
            ServerCallContext context)
        {
            // The adapter's task is returned directly, with no try/finally and no collection
            // request.
            return Program.Connection
                .ExecuteSelectScalarQueryAsync(option, idColumnName, timeout, context.CancellationToken);
        }

        public override async ValueTask ExecuteModifyQuery(
            DynamicDataSet data, 
            Dictionary<string, TableTags> tags, 
            int timeout, 
            ServerCallContext context)
        {
            try
            {
                foreach (var item in data.Tables)
                {
                    // Tables with no entry in tags are forwarded unchanged, and null lists are not
                    // added.
                    if (tags.TryGetValue(item.Name, out var listsInfo))
                    {
                        if (listsInfo.Keys is not null)
                            item.Tags.Add("Keys", listsInfo.Keys);

                        if (listsInfo.Columns is not null)
                            item.Tags.Add("Columns", listsInfo.Columns);
                    }
                }

                await Program.Connection
                    .ExecuteModifyQueryAsync(data, timeout, context.CancellationToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                GarbageCollectorRunner.Collect();
            }
        }

        public override async ValueTask ExecuteDeleteQuery(DynamicDataSet data, int timeout, ServerCallContext context)
        {
            try
            {
                // Forwards the data set as-is; unlike ExecuteModifyQuery, no tags are attached.
                await Program.Connection
                    .ExecuteDeleteQueryAsync(data, timeout, context.CancellationToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                GarbageCollectorRunner.Collect();
            }
        }
    }
}
