/*
 * Turns DynamicDataTable results from server calls into typed object lists. The converter holds
 * the server connection. The two-parameter converter builds a mapping once per received table part
 * and then creates one object per row. DataTableLoader supplies a call context with load timeouts,
 * lets the caller's delegate open a reader on the connection's server, and feeds the reader to the
 * converter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;
using RequestHandler = SelroLia.DOCs.RPC.Client.RequestHandler;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal abstract class DataTableConverter<TResult> : LoaderConverter<DynamicDataTable, TResult>
        where TResult : class
    {
        protected DataTableConverter(ServerConnection connection, CancellationToken token = default)
            : base(token)
        {
            // A converter cannot exist without a connection, because the loader takes the server
            // from it.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public ServerConnection Connection { get; }
    }

    internal abstract class DataTableConverter<TResult, TMapping> : DataTableConverter<TResult>
        where TResult : class
        where TMapping : class
    {
        protected DataTableConverter(ServerConnection connection, CancellationToken token = default)
            : base(connection, token)
        {
        }

        /// <summary>
        /// The mapping is built once per part and reused for every row. The returned list always
        /// holds RowCount entries, including nulls wherever CreateObject returns null.
        /// </summary>
        protected sealed override List<TResult> Convert(DynamicDataTable part)
        {
            var mappingTable = CreateMapping(part);
            var result = new List<TResult>(part.RowCount);

            for (var i = 0; i < part.RowCount; i++)
            {
                result.Add(CreateObject(mappingTable, i));
            }

            return result;
        }

        protected abstract TMapping CreateMapping(DynamicDataTable table);
        protected abstract TResult? CreateObject(TMapping mappingTable, int row);
    }

    internal static class DataTableLoader
    {
        public static List<TResult> Load<TResult>(DataTableConverter<TResult> converter, Func<AppClient, ModelCallContext, ResponseReader<DynamicDataTable>> getReader, bool withHandler = false)
            where TResult : class
        {
            // A RequestHandler built with 3 and 50 is passed when withHandler is false. When it is
            // true, the context gets null instead.
            ModelCallContext callContext = new ModelCallContext(ConnectionTimeouts.Load, withHandler ? null : new RequestHandler(3, 50));

            using (var reader = getReader(converter.Connection.Server, callContext))
            {
                // A zero from Read yields a new empty list. Otherwise the converter's accumulated
                // objects are returned. The reader is disposed on both paths.
                return converter.Read(reader) == 0 ? new List<TResult>() : converter.GetObjects();
            }
        }

        public static async Task<List<TResult>> LoadAsync<TResult>(DataTableConverter<TResult> converter, Func<AppClient, ModelCallContext, ValueTask<ResponseReader<DynamicDataTable>>> getReader, bool withHandler = false, CancellationToken token = default)
            where TResult : class
        {
            // Unlike the sync version, the token is also placed in the call context, so it reaches
            // the server call.
            ModelCallContext callContext = new ModelCallContext(ConnectionTimeouts.Load, token, withHandler ? null : new RequestHandler(3, 50));
            using (var reader = await getReader(converter.Connection.Server, callContext).ConfigureAwait(false))
            {
                return await converter.ReadAsync(reader).ConfigureAwait(false) == 0 ? new List<TResult>() : converter.GetObjects();
            }
        }
    }
}
