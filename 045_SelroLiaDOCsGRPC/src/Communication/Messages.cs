/*
 * Wraps gRPC client-streaming and duplex-streaming calls so a caller can send a Stream, optionally
 * with a typed request, and get back a typed result, a byte Stream or a Message. Each public
 * WriteAsync opens the channel, builds the call through the supplied factory and pushes the input
 * in chunks of at most DefaultBufferSize through a WriteCoreAsync overload. It then either awaits
 * the single response and fills the envelope, or hands the live duplex call to a wrapper type that
 * reads the response stream later. RpcExceptions are translated through GrpcUtils.TranslateFault,
 * and every WriteAsync disposes the input stream once writing ends. GrpcMessage is the
 * data-contract shape that pairs a byte chunk with typed data.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
	/// <summary>
	/// Клиентская обертка над вызовами сервиса.
	/// </summary>
	internal static class ClientMessages
	{
		/// <summary>
		/// Отправляет запрос и получает поток входящих данных.
		/// </summary>
		public static async ValueTask<TResponse> WriteAsync<TResponse>(ClientCallContext context, GrpcClientEnvelope envelope, Stream stream,
		   Func<Grpc.Core.AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, TResponse>> createCall)
		{
			// Declared outside the try so that finally can dispose the call once it exists, and
			// skip it when OpenAsync or createCall threw before assignment.
			Grpc.Core.AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, TResponse> call = null;
			try
			{
				// The channel is opened before createCall runs, so the factory always builds its
				// call on an opened channel.
				await context.Client.Channel.OpenAsync().ConfigureAwait(false);
				call = createCall();
				// WriteCoreAsync ends with CompleteAsync, so the request side is closed before the
				// single response is awaited.
				await WriteCoreAsync(call.RequestStream, stream, context.CancellationToken).ConfigureAwait(false);
				TResponse response = await call.ResponseAsync.ConfigureAwait(false);
				// The envelope is filled from the finished call only after ResponseAsync
				// succeeded, so a failed call never reaches FillResponse.
				envelope.FillResponse(call);
				return response;
			}
			catch (Grpc.Core.RpcException e)
			{
				throw GrpcUtils.TranslateFault(context, e, false);
			}
			finally
			{
				// The call and the caller's stream are disposed on success and on failure alike,
				// so the caller must not reuse the stream after this method returns.
				call?.Dispose();
				stream?.Dispose();
			}
		}

		/// <summary>
		/// Отправляет запрос и получает поток входящих данных.
		/// </summary>
		public static async ValueTask<TResponse> WriteAsync<TResponse>(ClientCallContext context, GrpcClientEnvelope envelope, Stream stream, 
			Func<Grpc.Core.AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<TResponse>>> createCall)
		{
			Grpc.Core.AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<TResponse>> call = null;
			try
			{
				await context.Client.Channel.OpenAsync().ConfigureAwait(false);
				call = createCall();
				await WriteCoreAsync(call.RequestStream, stream, context.CancellationToken).ConfigureAwait(false);
				ParametersWrapper<TResponse> response = await call.ResponseAsync.ConfigureAwait(false);
				envelope.FillResponse(call);
				// The server reply arrives wrapped, and Item1 carries the typed value that is
				// returned to the caller.
				return response.Item1;
			}
			catch (Grpc.Core.RpcException e)
			{
				throw GrpcUtils.TranslateFault(context, e, false);
			}
			finally
			{
				call?.Dispose();
				stream?.Dispose();
			}
		}

        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask WriteAsync(ClientCallContext context, GrpcClientEnvelope envelope, Stream stream, 
			Func<Grpc.Core.AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper>> createCall)
        {
            Grpc.Core.AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper> call = null;
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                call = createCall();
                await WriteCoreAsync(call.RequestStream, stream, context.CancellationToken).ConfigureAwait(false);
				// Nothing is returned, but the response is still awaited so server faults surface
				// as RpcException, and the envelope is filled only after completion.
				await call.ResponseAsync.ConfigureAwait(false);
				envelope.FillResponse(call);
			}
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                call?.Dispose();
                stream?.Dispose();
            }
        }
        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask<TResponse> WriteAsync<TRequest, TResponse>(ClientCallContext context, GrpcClientEnvelope envelope, TRequest request, Stream stream, 
			Func<Grpc.Core.AsyncClientStreamingCall<GrpcMessage<TRequest>, TResponse>> createCall)
        {
            Grpc.Core.AsyncClientStreamingCall<GrpcMessage<TRequest>, TResponse> call = null;
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                call = createCall();
                // This overload sends the typed request together with the first chunk; the generic
                // WriteCoreAsync decides which message carries it.
                await WriteCoreAsync(call.RequestStream, request, stream, context.CancellationToken).ConfigureAwait(false);
                TResponse response = await call.ResponseAsync.ConfigureAwait(false);
                envelope.FillResponse(call);
                return response;
            }
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                call?.Dispose();
                stream?.Dispose();
            }
        }

		/// <summary>
		/// Отправляет запрос и получает поток входящих данных.
		/// </summary>
		public static async ValueTask<TResponse> WriteAsync<TRequest, TResponse>(ClientCallContext context, GrpcClientEnvelope envelope, TRequest request, Stream stream, 
			Func<Grpc.Core.AsyncClientStreamingCall<GrpcMessage<TRequest>, ParametersWrapper<TResponse>>> createCall)
		{
			Grpc.Core.AsyncClientStreamingCall<GrpcMessage<TRequest>, ParametersWrapper<TResponse>> call = null;
			try
			{
				await context.Client.Channel.OpenAsync().ConfigureAwait(false);
				call = createCall();
				await WriteCoreAsync(call.RequestStream, request, stream, context.CancellationToken).ConfigureAwait(false);
				ParametersWrapper<TResponse> response = await call.ResponseAsync.ConfigureAwait(false);
				envelope.FillResponse(call);
				return response.Item1;
			}
			catch (Grpc.Core.RpcException e)
			{
				throw GrpcUtils.TranslateFault(context, e, false);
			}
			finally
			{
				call?.Dispose();
				stream?.Dispose();
			}
		}

        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask WriteAsync<TRequest>(ClientCallContext context, GrpcClientEnvelope envelope, TRequest request, Stream stream, 
			Func<Grpc.Core.AsyncClientStreamingCall<GrpcMessage<TRequest>, ParametersWrapper>> createCall)
        {
            Grpc.Core.AsyncClientStreamingCall<GrpcMessage<TRequest>, ParametersWrapper> call = null;
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                call = createCall();
                await WriteCoreAsync(call.RequestStream, request, stream, context.CancellationToken).ConfigureAwait(false);
				await call.ResponseAsync.ConfigureAwait(false);
				envelope.FillResponse(call);
			}
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                call?.Dispose();
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask<Stream> WriteAsync(ClientCallContext context, GrpcClientEnvelope envelope, Stream stream, 
			Func<Grpc.Core.AsyncDuplexStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<ArraySegment<byte>>>> createCall)
        {
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                // The call is a local here and is not disposed in finally: on success it passes to
                // the returned DuplexCallByteResponseStream, which later disposes it or completes
                // it.
                Grpc.Core.AsyncDuplexStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<ArraySegment<byte>>> call = createCall();
                await WriteCoreAsync(call.RequestStream, stream, context.CancellationToken).ConfigureAwait(false);
                // Writing is finished before the wrapper is returned, so the caller only reads the
                // response side.
                return new DuplexCallByteResponseStream<ParametersWrapper<ArraySegment<byte>>>(call, envelope, context);
            }
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                // Only the input stream is released here, because the open call now belongs to the
                // wrapper.
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask<Stream> WriteAsync<TRequest>(ClientCallContext context, GrpcClientEnvelope envelope, TRequest request, Stream stream,
			Func<Grpc.Core.AsyncDuplexStreamingCall<GrpcMessage<TRequest>, ParametersWrapper<ArraySegment<byte>>>> createCall)
        {
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                Grpc.Core.AsyncDuplexStreamingCall<GrpcMessage<TRequest>, ParametersWrapper<ArraySegment<byte>>> call = createCall();
                await WriteCoreAsync(call.RequestStream, request, stream, context.CancellationToken).ConfigureAwait(false);
                return new DuplexCallByteResponseStream<GrpcMessage<TRequest>>(call, envelope, context);
            }
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask<Message<TResponse>> WriteAsync<TResponse>(ClientCallContext context, GrpcClientEnvelope envelope, Stream stream, 
			Func<Grpc.Core.AsyncDuplexStreamingCall<ParametersWrapper<ArraySegment<byte>>, GrpcMessage<TResponse>>> createCall)
        {
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                Grpc.Core.AsyncDuplexStreamingCall<ParametersWrapper<ArraySegment<byte>>, GrpcMessage<TResponse>> call = createCall();
                await WriteCoreAsync(call.RequestStream, stream, context.CancellationToken).ConfigureAwait(false);
                // Returns a Message whose Stream and GetDataAsync read the duplex response lazily;
                // disposing that Message completes the call through the envelope.
                return new DuplexCallResponseMessage<ParametersWrapper<ArraySegment<byte>>, TResponse>(envelope, context, call);
            }
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Отправляет запрос и получает поток входящих данных.
        /// </summary>
        public static async ValueTask<Message<TResponse>> WriteAsync<TRequest, TResponse>(ClientCallContext context, GrpcClientEnvelope envelope, TRequest request, Stream stream,
			Func<Grpc.Core.AsyncDuplexStreamingCall<GrpcMessage<TRequest>, GrpcMessage<TResponse>>> createCall)
        {
            try
            {
                await context.Client.Channel.OpenAsync().ConfigureAwait(false);
                Grpc.Core.AsyncDuplexStreamingCall<GrpcMessage<TRequest>, GrpcMessage<TResponse>> call = createCall();
                await WriteCoreAsync(call.RequestStream, request, stream, context.CancellationToken).ConfigureAwait(false);
                // Same hand-off as above, with the typed request sent alongside the first chunk of
                // the stream.
                return new DuplexCallResponseMessage<GrpcMessage<TRequest>, TResponse>(envelope, context, call);
            }
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(context, e, false);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Sends the stream as ParametersWrapper byte chunks and then completes the request stream;
        /// a null stream sends no chunks, only the completion.
        /// </summary>
        private static async ValueTask WriteCoreAsync(Grpc.Core.IClientStreamWriter<ParametersWrapper<ArraySegment<byte>>> requestStream,
            Stream stream, CancellationToken cancellationToken)
        {
            if (stream != null)
            {
                // A seekable stream is rewound so its whole content is sent even if the caller
                // left the position at the end; a non-seekable stream is sent from its current
                // position.
                if (stream.CanSeek && stream.Position != 0)
					stream.Seek(0, SeekOrigin.Begin);

				// One pooled buffer is rented and reused for every chunk, and it is returned after
				// the loop.
				byte[] buffer = SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Rent(SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize);
				int bytesRead;
				// Example with a buffer size N: 2.5N bytes give chunks of N, N and 0.5N, and the
				// loop stops after the short one; exactly 2N bytes give two full chunks, then
				// ReadBlockAsync returns 0 and ends the loop.
				while ((bytesRead = await ReadBlockAsync(stream, buffer, SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize, cancellationToken).ConfigureAwait(false)) > 0)
				{
					ParametersWrapper<ArraySegment<byte>> parameter = new ParametersWrapper<ArraySegment<byte>>(new ArraySegment<byte>(buffer, 0, bytesRead));
					await requestStream.WriteAsync(parameter).ConfigureAwait(false);
					// A short read is taken as the end of data, which saves one extra read
					// returning zero. The buffer is read until it is full or the source stream
					// has ended.
					if (bytesRead < SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize)
						break;
				}
				SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Return(buffer, false);
			}

            // Completion is sent even when there was no stream, so the server always sees the end
            // of the request.
            await requestStream.CompleteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads until count bytes are in the buffer or the stream ends.
        /// </summary>
        internal static async ValueTask<int> ReadBlockAsync(Stream stream, byte[] buffer, int count, CancellationToken cancellationToken)
        {
            // Stream.ReadAsync may return fewer bytes than asked, so this loops until count is
            // reached or a read returns 0. For count 8, reads of 3 and 5 return 8, while reads of
            // 3 and then 0 return 3. A result below count therefore means the source ended, and
            // both WriteCoreAsync overloads rely on that.
            int total = 0;
            int read;
            while (total < count && (read = await stream.ReadAsync(buffer, total, count - total, cancellationToken).ConfigureAwait(false)) > 0)
                total += read;
            return total;
        }

        /// <summary>
        /// Works like the byte overload, but each chunk is a GrpcMessage that can also carry the
        /// typed request, and the request travels only in the first message.
        /// </summary>
        private static async ValueTask WriteCoreAsync<TRequest>(Grpc.Core.IClientStreamWriter<GrpcMessage<TRequest>> requestStream,
            TRequest request, Stream stream, CancellationToken cancellationToken)
        {
            if (stream != null)
            {
				if ( stream.CanSeek && stream.Position != 0 )
					stream.Seek( 0, SeekOrigin.Begin );

				byte[] buffer = SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Rent( SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize );
				// Records whether any chunk went out, so that the request is still sent when the
				// stream turned out to be empty.
				bool requestIsWriting = false;
				int bytesRead;
				while ((bytesRead = await ReadBlockAsync(stream, buffer, SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize, cancellationToken).ConfigureAwait(false)) > 0)
				{
					// Example with a buffer size N and 2.5N bytes: the messages are (N, request),
					// (N, default) and (0.5N, default).
					GrpcMessage<TRequest> message = new GrpcMessage<TRequest>(buffer, bytesRead, request);
					await requestStream.WriteAsync(message).ConfigureAwait(false);
					requestIsWriting = true;
					if (bytesRead < SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize)
						break;

					// Cleared after the first full chunk so that later messages carry default
					// Data, which EmitDefaultValue false keeps out of the serialized form.
					request = default;
				}
				SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Return(buffer, false);

				// An empty stream produced no chunk, so the request is sent alone; this message is
				// written even when request is null.
				if (!requestIsWriting)
				{
					GrpcMessage<TRequest> message = new GrpcMessage<TRequest>(request);
					await requestStream.WriteAsync(message).ConfigureAwait(false);
				}
			}
            else
            {
                // Without a stream, a null request writes no message at all, and only the
                // completion reaches the server.
                if (request != null)
                {
                    GrpcMessage<TRequest> message = new GrpcMessage<TRequest>(request);
                    await requestStream.WriteAsync(message).ConfigureAwait(false);
                }
            }

            await requestStream.CompleteAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Обертка для двунаправленных потоковых вызовов с данными в ответе.
    /// </summary>
    internal sealed class DuplexCallByteResponseStream<TRequest> : MessageStream
    {
        // Из-за архитектурных различий при дисподинге Grpc.Core.AsyncDuplexStreamingCall
        //	нужно понимать, когда был закрыт поток запросов.
        private readonly Grpc.Core.AsyncDuplexStreamingCall<TRequest, ParametersWrapper<ArraySegment<byte>>> _call;
        private readonly GrpcClientEnvelope _envelope;
        private readonly ClientCallContext _context;
        /// <summary>
        /// Set when the response stream's MoveNext returns false; it stops further MoveNext calls
        /// and selects how Dispose ends the call.
        /// </summary>
        private bool _requestStreamComplete;

        public DuplexCallByteResponseStream(Grpc.Core.AsyncDuplexStreamingCall<TRequest, ParametersWrapper<ArraySegment<byte>>> call,
            GrpcClientEnvelope envelope, ClientCallContext context)
        {
            _call = call;
            _envelope = envelope;
            _context = context;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Pulls response messages one at a time and passes each payload to ReadData, until
            // CanReadData returns false or the response stream ends; ReadCore then serves the read
            // from what was gathered.
            while (CanReadData(offset, count))
            {
                // After the end of the response has been seen, MoveNext is not called again, and
                // any remaining data comes from ReadCore.
                if (_requestStreamComplete)
                    break;

                try
                {
                    if (await _call.ResponseStream.MoveNext(cancellationToken).ConfigureAwait(false))
                    {
                        ReadData(_call.ResponseStream.Current.Item1, cancellationToken);
                    }
                    else
                    {
                        _requestStreamComplete = true;
                    }
                }
                catch (Grpc.Core.RpcException e)
                {
                    throw GrpcUtils.TranslateFault(_context, e, false);
                }
            }
            return ReadCore(buffer, offset, count);
        }

        /// <summary>
        /// A call whose response was read to its end is completed through the envelope; a call
        /// abandoned part-way through the response is disposed directly instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_requestStreamComplete)
                    _envelope.Complete(_call, false);
                else
                    _call.Dispose();
            }
        }
    }

    /// <summary>
    /// Обертка для двунаправленных потоковых вызовов со структурированными данными в ответе.
    /// </summary>
    internal sealed class DuplexCallResponseMessage<TRequest, TResponse> : Message<TResponse>
    {
        private readonly GrpcClientEnvelope _envelope;
        /// <summary>
        /// Holds the response stream and, through its Call property, the duplex call that Dispose
        /// completes.
        /// </summary>
        private readonly DuplexCallResponseStream<TRequest, TResponse> _stream;
        private bool _disposed;

        public DuplexCallResponseMessage(GrpcClientEnvelope envelope, ClientCallContext context, Grpc.Core.AsyncDuplexStreamingCall<TRequest, GrpcMessage<TResponse>> call)
        {
            _envelope = envelope;
            // The stream receives this message so that disposing the stream disposes the message
            // as well, which in turn completes the call.
            _stream = new DuplexCallResponseStream<TRequest, TResponse>(this, context, envelope, call);
        }

        public override Stream Stream
        {
            get { return _stream; }
        }

        public override TResponse GetData()
        {
            // Blocks on GetDataAsync through TaskSyncCall, so it reads the same cached
            // first-message data as the async path.
            return TaskSyncCall.Execute<TResponse>(GetDataAsync);
        }

        public override ValueTask<TResponse> GetDataAsync()
        {
            return _stream.GetDataAsync();
        }

        public override void Dispose()
        {
            // _disposed is set before _stream.Dispose because the stream's Dispose calls back into
            // this method, and the flag makes that nested call return at once.
            if (!_disposed)
            {
                _disposed = true;
                // Unlike DuplexCallByteResponseStream, this always completes the call through the
                // envelope, whether or not the response was read to its end.
                _envelope.Complete(_stream.Call, false);
                _stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Обертка для двунаправленных потоковых вызовов с данными в ответе.
    /// </summary>
    internal sealed class DuplexCallResponseStream<TRequest, TResponse> : MessageStream
    {
        /// <summary>
        /// The owning message, which Dispose disposes so that the call gets completed whichever
        /// object is disposed first.
        /// </summary>
        private readonly Message<TResponse> _message;
        private readonly ClientCallContext _context;
        private readonly GrpcClientEnvelope _envelope;
        /// <summary>
        /// Typed part of the first response message; it stays default when the response stream
        /// holds no message.
        /// </summary>
        private TResponse _data;
        /// <summary>
        /// Marks _data as captured, either by GetDataAsync or by the first ReadAsync, so that no
        /// later message overwrites it.
        /// </summary>
        private bool _dataLoadComplete;
        private bool _requestStreamComplete;

        /// <summary>
        /// The base receives the call context's token, and GetDataAsync later reads through the
        /// stream's own CancellationToken.
        /// </summary>
        public DuplexCallResponseStream(Message<TResponse> message, ClientCallContext context, GrpcClientEnvelope envelope, Grpc.Core.AsyncDuplexStreamingCall<TRequest, GrpcMessage<TResponse>> call) : base(context.CancellationToken)
        {
            _message = message;
            _context = context;
            _envelope = envelope;
            Call = call;
        }

        public Grpc.Core.AsyncDuplexStreamingCall<TRequest, GrpcMessage<TResponse>> Call { get; }

        public async ValueTask<TResponse> GetDataAsync()
        {
            try
            {
                // Repeated calls return the cached value without moving the response stream.
                if (_dataLoadComplete)
                    return _data;

                Grpc.Core.IAsyncStreamReader<GrpcMessage<TResponse>> responseStream = Call.ResponseStream;
                if (await responseStream.MoveNext(CancellationToken).ConfigureAwait(false))
                {
                    _data = responseStream.Current.Data;
                    // The first message's bytes are also queued through ReadData, so a later
                    // ReadAsync still sees them after GetDataAsync consumed the message.
                    ReadData(responseStream.Current.Stream, CancellationToken);
                }
                else
                {
                    // No message at all: _data stays default, and ReadAsync will not call MoveNext
                    // again.
                    _requestStreamComplete = true;
                }
                _dataLoadComplete = true;
                return _data;
            }
            catch (Grpc.Core.RpcException e)
            {
                throw GrpcUtils.TranslateFault(_context, e, false);
            }
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // ReadAsync and GetDataAsync share one response stream in either order; if bytes are
            // read first, the first message's Data is captured here, so a later GetDataAsync
            // returns it without moving the stream.
            while (CanReadData(offset, count))
            {
                if (_requestStreamComplete)
                    break;

                try
                {
                    Grpc.Core.IAsyncStreamReader<GrpcMessage<TResponse>> responseStream = Call.ResponseStream;
                    if (await responseStream.MoveNext(cancellationToken).ConfigureAwait(false))
                    {
                        ReadData(responseStream.Current.Stream, cancellationToken);
                        if (!_dataLoadComplete)
                        {
                            _data = responseStream.Current.Data;
                            _dataLoadComplete = true;
                        }
                    }
                    else
                    {
                        // Reaching the end also marks the data as loaded, so GetDataAsync returns
                        // the current _data instead of calling MoveNext past the end.
                        _dataLoadComplete = true;
                        _requestStreamComplete = true;
                    }
                }
                catch (Grpc.Core.RpcException e)
                {
                    throw GrpcUtils.TranslateFault(_context, e, false);
                }
            }
            return ReadCore(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Disposing the stream disposes the owning message, which completes the call; the
                // message's _disposed flag stops the recursion.
                _message.Dispose();
            }
        }
    }

	/// <summary>
	/// Обертка для сериализации и десерилизации сообщений Grpc.
	/// </summary>
	/// <typeparam name="TData">Тип структуры данных сообщения.</typeparam>
	[DataContract]
    public class GrpcMessage<TData>
    {
        /// <summary>
        /// Data-only message used when there are no bytes; Stream keeps the default ArraySegment,
        /// which EmitDefaultValue false leaves out when the message is serialized.
        /// </summary>
        public GrpcMessage(TData data)
        {
            Data = data;
        }

        public GrpcMessage(byte[] buffer, int count, TData data)
        {
            // ArraySegment wraps the first count bytes of buffer without copying them, so the
            // message refers to the caller's array.
            Stream = new ArraySegment<byte>(buffer, 0, count);
            Data = data;
        }

        /// <summary>
        /// Order fixes the member order in the data contract: the byte chunk is member 1 and the
        /// typed data is member 2.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual ArraySegment<byte> Stream { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual TData Data { get; set; }
    }
}
