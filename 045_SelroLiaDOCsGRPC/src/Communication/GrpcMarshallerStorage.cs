/*
 * Builds and caches the gRPC method descriptors and byte marshallers for one service under one
 * fixed serializer, compression and DateTime setting. Callers ask for a method by name and message
 * types; the descriptor is created once, and its request and response marshallers come from a
 * per-type cache. Each marshaller wraps the serializer in a chain of optional stages: DateTime
 * conversion, uncompressed traffic count, compression, then wire traffic count. Messages can
 * travel bare or inside ParametersWrapper, so four method shapes exist. Byte buffers are handed
 * over whole when the context supports segments and copied otherwise.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.GRPC.Communication.Buffers;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.ObjectSubstitute;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using ByteBuffers = SelroLia.DOCs.Common.Helpers.ArrayBuffers<System.Byte>;
using GrpcMethodType = Grpc.Core.MethodType;

namespace SelroLia.DOCs.GRPC.Communication
{
	public sealed class GrpcMarshallerStorage
	{
		private readonly ServiceInfo _info;
		private readonly DataSerializerAlgorithm _dataSerializer;
		private readonly CompressionAlgorithm _compression;
		private readonly DateTimeKind _dateTimeKindToSerialize;
		private readonly DateTimeKind _dateTimeKindToDeserialize;
		private readonly ITrafficMeter _trafficMeter;

		private readonly String _serviceName;
		private readonly String _endpointAddress;

		private readonly Func<ArraySegment<Byte>, ArraySegment<Byte>> _compressor;
		private readonly Func<ArraySegment<Byte>, ArraySegment<Byte>> _decompressor;

		/// <summary>
		/// Keyed by method name only, so a name must always be requested with the same type
		/// arguments and wrapper shape; the cached object is cast back and a mismatch throws
		/// InvalidCastException.
		/// </summary>
		private readonly ConcurrentDictionary<String, Grpc.Core.IMethod> _methods = new ConcurrentDictionary<String, Grpc.Core.IMethod>();
		/// <summary>
		/// Keyed by message type; values are Grpc.Core.Marshaller&lt;T&gt; stored as Object and
		/// cast back in GetMarshaller and GetWrapperMarshaller.
		/// </summary>
		private readonly ConcurrentDictionary<Type, Object> _marshallers = new ConcurrentDictionary<Type, Object>();

		#region Init

		internal GrpcMarshallerStorage(String serviceAddress, String serviceName,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			DateTimeKind dateTimeKindToSerialize,
			DateTimeKind dateTimeKindToDeserialize,
			ITrafficMeter trafficMeter)
		{
			// Default is refused because the concrete algorithm is baked into the service name and
			// serializer lookup below.
			if (dataSerializer == DataSerializerAlgorithm.Default)
				throw new NotSupportedException($"{nameof(DataSerializerAlgorithm)}.{nameof(DataSerializerAlgorithm.Default)}");

			_dataSerializer = dataSerializer;
			_compression = compression;
			_dateTimeKindToSerialize = dateTimeKindToSerialize;
			_dateTimeKindToDeserialize = dateTimeKindToDeserialize;
			_trafficMeter = trafficMeter;

			// With None both delegates stay null, and GetSerializer and GetDeserializer then skip
			// the compression stage entirely.
			if (compression != CompressionAlgorithm.None)
			{
				_compressor = CompressionManager.GetSegmentCompressor(compression);
				_decompressor = CompressionManager.GetSegmentDecompressor(compression);

				if (_compressor == null || _decompressor == null)
					throw new InvalidOperationException($"{nameof(CompressionAlgorithm)} '{compression}' not found");
			}

			// The service name is derived from the name, the serializer and the compression, so a
			// server binding several serializer and compression pairs registers each under its own
			// name; the endpoint is that name appended to the address, e.g. address a and name s
			// give a/s.
			_serviceName = GrpcUtils.GetServiceName(serviceName, dataSerializer, compression);
			_endpointAddress = $"{serviceAddress}/{_serviceName}";

			// The non-generic ParametersWrapper carries no data: it writes an empty payload and
			// reads back the shared Instance, so a method with no parameters costs no
			// serialization.
			_marshallers.TryAdd(typeof(ParametersWrapper), new Grpc.Core.Marshaller<ParametersWrapper>(o => new Byte[0], b => ParametersWrapper.Instance));
		}

		internal GrpcMarshallerStorage(String serviceAddress, String serviceName, ClientSettings settings) :
			this(serviceAddress, serviceName,
				 settings.DataSerializer,
				 settings.Compression,
				 settings.DateTimeKindToSerialize,
				 settings.DateTimeKindToDeserialize,
				 settings.TrafficMeter
				)
		{

		}

		#endregion Init

		public ServiceInfo Info => _info;

		public DataSerializerAlgorithm DataSerializer => _dataSerializer;
		public CompressionAlgorithm Compression => _compression;

		public DateTimeKind DateTimeKindToSerialize => _dateTimeKindToSerialize;
		public DateTimeKind DateTimeKindToDeserialize => _dateTimeKindToDeserialize;

		public ITrafficMeter TrafficMeter => _trafficMeter;

		public String ServiceName => _serviceName;
		public String EndpointAddress => _endpointAddress;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Grpc.Core.Method<TRequest, TResponse> GetMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			// ConcurrentDictionary.GetOrAdd may run the factory more than once under contention,
			// but only one result is stored, so every caller gets the same descriptor.
			return (Grpc.Core.Method<TRequest, TResponse>)_methods.GetOrAdd(name, CreateMethod<TRequest, TResponse>, type);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Grpc.Core.Method<TRequest, TResponse> CreateMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return new Grpc.Core.Method<TRequest, TResponse>(type,
				_serviceName, name,
				GetMarshaller<TRequest>(),
				GetMarshaller<TResponse>());
		}

		/// <summary>
		/// Uses the wrapper marshaller for the request only, so a parameter set packed in
		/// ParametersWrapper&lt;TRequest&gt; travels as its serialized contents.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Grpc.Core.Method<ParametersWrapper<TRequest>, TResponse> GetRequestWrapperMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return (Grpc.Core.Method<ParametersWrapper<TRequest>, TResponse>)_methods.GetOrAdd(name, CreateRequestWrapperMethod<TRequest, TResponse>, type);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Grpc.Core.Method<ParametersWrapper<TRequest>, TResponse> CreateRequestWrapperMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return new Grpc.Core.Method<ParametersWrapper<TRequest>, TResponse>(type,
				_serviceName, name,
				GetWrapperMarshaller<TRequest>(),
				GetMarshaller<TResponse>());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Grpc.Core.Method<TRequest, ParametersWrapper<TResponse>> GetResponseWrapperMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return (Grpc.Core.Method<TRequest, ParametersWrapper<TResponse>>)_methods.GetOrAdd(name, CreateResponseWrapperMethod<TRequest, TResponse>, type);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Grpc.Core.Method<TRequest, ParametersWrapper<TResponse>> CreateResponseWrapperMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return new Grpc.Core.Method<TRequest, ParametersWrapper<TResponse>>(type,
				_serviceName, name,
				GetMarshaller<TRequest>(),
				GetWrapperMarshaller<TResponse>());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Grpc.Core.Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> GetWrapperMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return (Grpc.Core.Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>>)_methods.GetOrAdd(name, CreateWrapperMethod<TRequest, TResponse>, type);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Grpc.Core.Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> CreateWrapperMethod<TRequest, TResponse>(String name, GrpcMethodType type)
		{
			return new Grpc.Core.Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>>(type,
				_serviceName, name,
				GetWrapperMarshaller<TRequest>(),
				GetWrapperMarshaller<TResponse>());
		}

		/// <summary>
		/// Passes the object through ObjectSubstituteConvert.Transform with the configured kind
		/// before the inner serializer runs, so DateTime values are converted ahead of encoding.
		/// </summary>
		private Func<T, ArraySegment<Byte>> DateTimeSerialize<T>(Func<T, ArraySegment<Byte>> serializer)
		{
			return o => serializer(ObjectSubstituteConvert.Transform(o, _dateTimeKindToSerialize));
		}

		private Func<ArraySegment<Byte>, T> DateTimeDeserialize<T>(Func<ArraySegment<Byte>, T> deserializer)
		{
			return buffer => ObjectSubstituteConvert.Transform(deserializer(buffer), _dateTimeKindToDeserialize);
		}

		/// <summary>
		/// Counts the serializer output before compression; BytesSentMeter wraps the compressed
		/// result, so the two counters differ by the compression ratio.
		/// </summary>
		private Func<T, ArraySegment<Byte>> UnzippedBytesSentMeter<T>(Func<T, ArraySegment<Byte>> serializer)
		{
			return o =>
			{
				var buffer = serializer(o);
				_trafficMeter.UnzippedBytesSent += buffer.Count;
				return buffer;
			};
		}

		private Func<T, ArraySegment<Byte>> BytesSentMeter<T>(Func<T, ArraySegment<Byte>> serializer)
		{
			return o =>
			{
				var buffer = serializer(o);
				_trafficMeter.BytesSent += buffer.Count;
				return buffer;
			};
		}

		/// <summary>
		/// Counts the payload after decompression, since GetDeserializer places this stage inside
		/// Decompress.
		/// </summary>
		private Func<ArraySegment<Byte>, T> UnzippedBytesReceivedMeter<T>(Func<ArraySegment<Byte>, T> deserializer)
		{
			return buffer =>
			{
				_trafficMeter.UnzippedBytesReceived += buffer.Count;
				return deserializer(buffer);
			};
		}

		private Func<ArraySegment<Byte>, T> BytesReceivedMeter<T>(Func<ArraySegment<Byte>, T> deserializer)
		{
			return buffer =>
			{
				_trafficMeter.BytesReceived += buffer.Count;
				return deserializer(buffer);
			};
		}

		private Func<T, ArraySegment<Byte>> Compress<T>(Func<T, ArraySegment<Byte>> serializer)
		{
			return o => _compressor(serializer(o));
		}

		private Func<ArraySegment<Byte>, T> Decompress<T>(Func<ArraySegment<Byte>, T> deserializer)
		{
			return buffer => deserializer(_decompressor(buffer));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Grpc.Core.Marshaller<T> GetMarshaller<T>()
		{
			// The factory receives typeof(T) but ignores it; the marshaller is built from T alone.
			return (Grpc.Core.Marshaller<T>)_marshallers.GetOrAdd(typeof(T), CreateMarshaller<T>);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Grpc.Core.Marshaller<ParametersWrapper<T>> GetWrapperMarshaller<T>()
		{
			return (Grpc.Core.Marshaller<ParametersWrapper<T>>)_marshallers.GetOrAdd(typeof(ParametersWrapper<T>), CreateWrapperMarshaller<T>);
		}

		private Grpc.Core.Marshaller<T> CreateMarshaller<T>(Type type)
		{
			return new Grpc.Core.Marshaller<T>(Serialize(GetSerializer<T>()), Deserialize(GetDeserializer<T>()));
		}

		/// <summary>
		/// For the one wrapper type matching ServiceTypes.ByteArrayParametersWrapperType the whole
		/// wrapper object is serialized; every other wrapper writes only Item1 and rebuilds the
		/// wrapper on read.
		/// </summary>
		private Grpc.Core.Marshaller<ParametersWrapper<T>> CreateWrapperMarshaller<T>(Type type)
		{
			if (type == ServiceTypes.ByteArrayParametersWrapperType)
			{
				return new Grpc.Core.Marshaller<ParametersWrapper<T>>(
					Serialize(GetSerializer<ParametersWrapper<T>>()),
					Deserialize(GetDeserializer<ParametersWrapper<T>>()));
			}

			return new Grpc.Core.Marshaller<ParametersWrapper<T>>(
				SerializeWrapper(GetSerializer<T>()),
				DeserializeWrapper(GetDeserializer<T>()));
		}

		private static Action<T, Grpc.Core.SerializationContext> Serialize<T>(Func<T, ArraySegment<Byte>> serializer)
		{
			return (obj, context) =>
			{
				var buffer = serializer(obj);

				// A segment-aware context takes the buffer as is and becomes responsible for it;
				// otherwise the bytes are copied into the gRPC writer and the segment goes back to
				// ByteBuffers, so it must not be used after this point.
				if (context is ISegmentSerializationContext sc)
				{
					sc.Complete(buffer);
				}
				else
				{
					var writer = context.GetBufferWriter();
					var span = writer.GetSpan(buffer.Count);

					buffer.AsSpan().TryCopyTo(span);

					writer.Advance(buffer.Count);
					context.Complete();

					ByteBuffers.ReturnSegment(buffer, false);
				}
			};
		}

		private static Func<Grpc.Core.DeserializationContext, T> Deserialize<T>(Func<ArraySegment<Byte>, T> deserializer)
		{
			return context =>
			{
				// A segment-aware context already holds the payload as a segment, so no copy is
				// needed.
				if (context is ISegmentDeserializationContext sc)
					return deserializer(sc.GetBuffer());

				var length = context.PayloadLength;

				// Small payloads get an exact new array; from 512 bytes up a pooled array is
				// rented, which may be longer than the payload, so the segment is cut to length,
				// e.g. 1000 bytes gives a segment of offset 0 and count 1000 over a larger rented
				// array.
				if (length < 512)
				{
					var buffer = new Byte[length];
					context.PayloadAsReadOnlySequence().CopyTo(buffer);
					return deserializer(new ArraySegment<Byte>(buffer));
				}
				else
				{
					var buffer = ArrayPool<Byte>.Shared.Rent(length);
					context.PayloadAsReadOnlySequence().CopyTo(buffer);
					return deserializer(new ArraySegment<Byte>(buffer, 0, length));
				}
			};
		}

		private static Action<ParametersWrapper<T>, Grpc.Core.SerializationContext> SerializeWrapper<T>(Func<T, ArraySegment<Byte>> serializer)
		{
			return (wrapper, context) =>
			{
				// Only the wrapped value is encoded; the wrapper itself adds nothing to the
				// payload.
				var buffer = serializer(wrapper.Item1);

				if (context is ISegmentSerializationContext sc)
				{
					sc.Complete(buffer);
				}
				else
				{
					var writer = context.GetBufferWriter();
					var span = writer.GetSpan(buffer.Count);

					buffer.AsSpan().TryCopyTo(span);

					writer.Advance(buffer.Count);
					context.Complete();

					ByteBuffers.ReturnSegment(buffer, false);
				}
			};
		}

		private static Func<Grpc.Core.DeserializationContext, ParametersWrapper<T>> DeserializeWrapper<T>(Func<ArraySegment<Byte>, T> deserializer)
		{
			return context =>
			{
				// Mirrors Deserialize, but wraps the decoded value in a new ParametersWrapper<T>
				// on every path.
				if (context is ISegmentDeserializationContext sc)
					return new ParametersWrapper<T>(deserializer(sc.GetBuffer()));

				var length = context.PayloadLength;

				if (length < 512)
				{
					var buffer = new Byte[length];
					context.PayloadAsReadOnlySequence().CopyTo(buffer);
					return new ParametersWrapper<T>(deserializer(new ArraySegment<Byte>(buffer)));
				}
				else
				{
					var buffer = ArrayPool<Byte>.Shared.Rent(length);
					context.PayloadAsReadOnlySequence().CopyTo(buffer);
					return new ParametersWrapper<T>(deserializer(new ArraySegment<Byte>(buffer, 0, length)));
				}
			};
		}

		/// <summary>
		/// Stages are applied inside out, so the finished chain runs in this order: DateTime
		/// conversion, serialize, count uncompressed bytes, compress, count wire bytes.
		/// </summary>
		private Func<T, ArraySegment<Byte>> GetSerializer<T>()
		{
			var serializer = DataSerializerManager.GetSegmentSerializer<T>(_dataSerializer);
			// A serializer algorithm that offers nothing for T fails here, while the marshaller is
			// first built, not on the first call.
			if (serializer == null)
				throw new ArgumentNullException(nameof(serializer), _dataSerializer.EnumToString());

			// Conversion is skipped when the kind is Unspecified or when T has no transform
			// registered, so most types pay no extra cost.
			if (_dateTimeKindToSerialize != DateTimeKind.Unspecified && ObjectSubstituteConvert.HasTransform<T>())
				serializer = DateTimeSerialize(serializer);

			if (_trafficMeter != null)
				serializer = UnzippedBytesSentMeter(serializer);

			if (_compressor != null)
				serializer = Compress(serializer);

			if (_trafficMeter != null)
				serializer = BytesSentMeter(serializer);

			return serializer;
		}

		private Func<ArraySegment<Byte>, T> GetDeserializer<T>()
		{
			// Reverse of GetSerializer: at run time wire bytes are counted first, then
			// decompressed, counted again, deserialized and finally DateTime converted.
			var deserializer = DataSerializerManager.GetSegmentDeserializer<T>(_dataSerializer);
			if (deserializer == null)
				throw new ArgumentNullException(nameof(deserializer), _dataSerializer.EnumToString());

			if (_dateTimeKindToDeserialize != DateTimeKind.Unspecified && ObjectSubstituteConvert.HasTransform<T>())
				deserializer = DateTimeDeserialize(deserializer);

			if (_trafficMeter != null)
				deserializer = UnzippedBytesReceivedMeter(deserializer);

			if (_decompressor != null)
				deserializer = Decompress(deserializer);

			if (_trafficMeter != null)
				deserializer = BytesReceivedMeter(deserializer);

			return deserializer;
		}

		public override string ToString()
		{
			return _serviceName;
		}
	}
}
