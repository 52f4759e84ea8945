/*
 * Static helpers shared by the gRPC client and server: they build service and pipe names and
 * session ids, resolve a server address to an IP with its port, create client channels, and carry
 * service errors in binary trailers. On the server, CreateError serializes a ServiceError into a
 * trailer whose key is "tderror", then an optional compression prefix, then "-bin". On the client,
 * TranslateFault finds that trailer, reads the prefix to pick a decompressor, deserializes the
 * error and maps status codes to domain exceptions. Session, connection and authorization failures
 * also mark the client envelope as faulted. Notification helpers mark a streaming call complete
 * with a one-byte trailer that the other side checks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

using Grpc.Core;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.GRPC.NamedPipe;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Resources.Strings;

using ServerCallContext = global::Grpc.Core.ServerCallContext;

namespace SelroLia.DOCs.GRPC.Communication
{
    public static partial class GrpcUtils
    {
	    /// <summary>
	    /// The IPv6 unspecified address, written in brackets so that a ":port" suffix can follow
	    /// it.
	    /// </summary>
	    public const string ServerHost = "[::]";

		/// <summary>
		/// Passed to every channel that CreateChannel builds: send and receive size limits are
		/// raised to int.MaxValue and the default compression level is set to 0.
		/// </summary>
		public static readonly ChannelOption[] Options = {
			new ChannelOption("grpc.max_receive_message_length", int.MaxValue),
			new ChannelOption("grpc.max_send_message_length", int.MaxValue),
			new ChannelOption("grpc.default_compression_level", 0)
		};

		#region Error

		/// <summary>
		/// Only the start of the trailer key. CreateError appends the compression prefix and
		/// "-bin", which gRPC requires on metadata keys that carry byte values.
		/// </summary>
		private static readonly string _errorKey = "tderror";
		private static readonly Func<ServiceError, byte[]> _errorSerializer = DataSerializerManager.GetDefaultCustomSerializer<ServiceError>();
		private static readonly Func<byte[], ServiceError> _errorDeserializer = DataSerializerManager.GetDefaultCustomDeserializer<ServiceError>();
		private static readonly Func<ServiceErrorLegacy, byte[]> _errorLegacySerializer = DataSerializerManager.GetDefaultCustomSerializer<ServiceErrorLegacy>();
		private static readonly CompressionAlgorithm _errorDefaultCompression = CompressionAlgorithm.GZip;
		/// <summary>
		/// Stays null when no compressor exists for the default algorithm. CreateError reads it
		/// only when _errorCompressor is non-null.
		/// </summary>
		private static readonly string _errorCompressionKey;
		private static readonly Func<byte[], byte[]> _errorCompressor;
		/// <summary>
		/// Filled lazily by TranslateInternalException, one entry per algorithm seen in incoming
		/// trailers. A null decompressor is stored as well, so later errors with that prefix are
		/// passed through uncompressed.
		/// </summary>
		private static readonly ConcurrentDictionary<CompressionAlgorithm, Func<byte[], byte[]>> _errorDecompressorMap = new ConcurrentDictionary<CompressionAlgorithm, Func<byte[], byte[]>>();

		#endregion

		#region Notify

		private static readonly string _notifyKey = "tdnotify-bin";
		/// <summary>
		/// IsCompleteNotifyStatus accepts exactly this single byte with value 1.
		/// </summary>
		private static readonly byte[] _completeStatus = { 1 };

		#endregion

		#region Constructor

		static GrpcUtils()
		{
			// Runs before any member is used, so CreateError always sees the compressor and its
			// prefix either both set or both unset.
			_errorCompressor = CompressionManager.GetCompressor(_errorDefaultCompression);
			if (_errorCompressor != null)
			{
				_errorCompressionKey = _errorDefaultCompression.GetPrefix();
			}
		}

		#endregion

		#region Service

		/// <summary>
		/// For name "Orders" with serializer prefix P and compression prefix C this returns
		/// "Orders.P.C". With CompressionAlgorithm.None the compression part is left out, giving
		/// "Orders.P". The capacity of 32 only affects allocation.
		/// </summary>
		public static string GetServiceName(string name, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression)
        {
            var builder = new StringBuilder(name, 32).Append('.').Append(dataSerializer.GetPrefix());
            if (compression != CompressionAlgorithm.None)
            {
                builder.Append('.').Append(compression.GetPrefix());
            }
            return builder.ToString();
        }

        #endregion

        #region Session

        public static string GenerateSessionId()
        {
            // Removing the dashes leaves the 32 hexadecimal digits of a new GUID.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        #endregion

        #region Marshaller

        public static GrpcMarshallerStorage CreateServerMarshaller(ServerBuildSettings settings)
        {
            // Copies the address, name, serializer, compression, DateTime kinds and traffic meter
            // from the build settings into the storage.
            return new GrpcMarshallerStorage(settings.ServiceAddress, settings.Info.Name, settings.DataSerializer, settings.Compression,
                settings.Settings.DateTimeKindToSerialize, settings.Settings.DateTimeKindToDeserialize, settings.Settings.TrafficMeter);
        }

		#endregion

		#region Named pipe

		/// <summary>
		/// Создает имя канала для сервера
		/// </summary>
		/// <param name="instanceName">Название сервера</param>
		public static string GetPipeName(string instanceName)
        {
            // For instance name "Main" this gives "SelroLiaDOCs_Main". CreateNamedPipeChannel
            // passes the client's ServerAddress through this same method, so both sides arrive at
            // one pipe name.
            return "SelroLiaDOCs_" + instanceName;
        }

        #endregion

        #region Channel

        /// <summary>
        /// Never throws. A dispose failure is logged through the channel, and if that logging also
        /// fails, the error goes to the gRPC environment logger instead.
        /// </summary>
        internal static void Clear(ServiceServer channel)
        {
            if (channel is IDisposable disposableChannel)
            {
                try
                {
                    disposableChannel.Dispose();
                }
                catch (Exception exception)
                {
                    try
                    {
                        channel.LogError(exception);
                    }
                    catch (Exception innerException)
                    {
                        GrpcEnvironment.Logger.Error(innerException, "Dispose channel");
                    }
                }
            }
        }

        #endregion

        #region Ip-адрес и порт сервера

        /// <summary>
        /// Traces: "[::1]:5000" finds ']' at index 4 and the port colon at 5, and since "::1"
        /// parses as an IP the input is returned unchanged. "fe80::1" has several colons, so the
        /// whole string is the host and is returned as is. "myhost:5000" splits at index 6,
        /// "myhost" is resolved, and the port is reattached.
        /// </summary>
        public static string GetIpAddressWithPort(string serverAddress)
        {
            if (serverAddress is null)
            {
                throw new ArgumentNullException(nameof(serverAddress));
            }

            // A bracketed host ends at ']' before the port colon; an unbracketed address with more
            // than one colon is a bare IPv6 address without a port.
            int index = serverAddress.StartsWith("[")
                ? serverAddress.IndexOf(':', Math.Max(serverAddress.IndexOf(']'), 0))
                : (serverAddress.IndexOf(':') == serverAddress.LastIndexOf(':') ? serverAddress.IndexOf(':') : -1);
            // When there is no ']' at all, Math.Max turns the -1 into 0, so the search for the
            // colon starts at the beginning.
            var serverHost = index == -1 ? serverAddress : serverAddress.Substring(0, index);
            IPAddress result;
            if (IPAddress.TryParse(serverHost.Trim('[', ']'), out IPAddress _))
            {
                return serverAddress;
            }
            else
            {
                try
                {
                    // The local machine's own host name is mapped straight to the loopback address
                    // without a DNS lookup.
                    if (String.Equals(IPGlobalProperties.GetIPGlobalProperties().HostName, serverHost, StringComparison.OrdinalIgnoreCase))
                    {
                        result = Networks.GetLoopbackIPAddress() ?? throw new InvalidOperationException("Ip address not found for localhost '" + serverHost + "'");
                    }
                    else
                    {
                        // Only IPv4 results are accepted. A host that resolves only to IPv6
                        // addresses fails with the not-found error.
                        result = Dns.GetHostAddresses(serverHost)?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                        if (result is null)
                        {
                            throw new InvalidOperationException("Ip address not found for '" + serverHost + "'");
                        }
                        // A name that resolves to this machine's address is replaced by loopback,
                        // so local connections do not go through the external interface.
                        if (result.Equals(Networks.GetMachineIPAddress()))
                        {
                            result = Networks.GetLoopbackIPAddress() ?? throw new InvalidOperationException("Ip address not found for localhost '" + serverHost + "'");
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Every resolution failure, including the "not found" errors thrown just
                    // above, reaches the caller as ServiceNotFoundException.
                    throw new ServiceNotFoundException(serverHost, serverAddress, exception);
                }
            }

            if (index != -1)
            {
                // Everything after the first host colon, normally the port, is kept verbatim.
                return result.ToString() + ':' + serverAddress.Substring(index + 1);
            }
            return result.ToString();
        }

		#endregion

		#region Create client channel

		public static Channel CreateChannel(this ClientSettings settings)
        {
            // Insecure credentials mean the channel uses plaintext HTTP/2 with no TLS.
            return new Channel(GrpcUtils.GetIpAddressWithPort(settings.ServerAddress), ChannelCredentials.Insecure, GrpcUtils.Options);
        }

        public static CallInvoker CreateNamedPipeChannel(this ClientSettings settings)
        {
            var pipeName = GetPipeName(settings.ServerAddress);
            // "." names the local machine as the pipe server.
            return new NamedPipeClient(".", pipeName);
        }

        #endregion

        #region Create exception

        public static RpcException CreateError(Exception exception, string methodName)
        {
            // The exception is flattened to a string inside RethrowErrorData. On the client this
            // string becomes the message of an InvalidOperationException.
            var serviceError = new ServiceError(methodName, new RethrowErrorData(ExceptionHelper.ExceptionToString(exception)));
            return CreateError(serviceError);
        }

        public static RpcException CreateError(ServiceError serviceError)
		{
			string key = _errorKey;
			byte[] serviceErrorBytes = _errorSerializer(serviceError);
			// Example: a 300-byte payload with GZip available is compressed and keyed "tderror" +
			// GZip prefix + "-bin". A 100-byte payload is sent raw under "tderror-bin".
			if (serviceErrorBytes.Length > 256 && _errorCompressor != null)
			{
				key += _errorCompressionKey;
				serviceErrorBytes = _errorCompressor(serviceErrorBytes);
			}
			var trailers = new Metadata { { key + "-bin", serviceErrorBytes } };
			// StatusCode.Internal is the code TranslateFault checks before it looks for the error
			// trailer.
			return new RpcException(new Status(StatusCode.Internal, String.Empty), trailers);
		}

		public static RpcException CreateError(ServiceErrorLegacy serviceErrorLegacy)
		{
			string key = _errorKey;
			byte[] serviceErrorBytes = _errorLegacySerializer(serviceErrorLegacy);
			// Uses the same size threshold and key layout as the ServiceError overload.
			if (serviceErrorBytes.Length > 256 && _errorCompressor != null)
			{
				key += _errorCompressionKey;
				serviceErrorBytes = _errorCompressor(serviceErrorBytes);
			}
			var trailers = new Metadata { { key + "-bin", serviceErrorBytes } };
			return new RpcException(new Status(StatusCode.Internal, String.Empty), trailers);
		}

		#endregion

		#region Translate exception

		public static Exception TranslateFault(ClientCallContext context, RpcException exception, bool isSystem = false)
		{
			// Counted for every fault, before it is classified.
			context.ErrorCount++;
			switch (exception.Status.StatusCode)
			{
				case StatusCode.Internal:
					// Matching by prefix catches both the plain key and the compressed variants.
					var errorEntry = exception.Trailers.FirstOrDefault(p => p.Key.StartsWith(_errorKey));
					if (errorEntry != null)
					{
						return TranslateInternalException(context, exception, errorEntry);
					}
					// An Internal status without an error trailer falls through to the generic
					// ServiceCommunicationException.
					break;
				case StatusCode.Unknown:
					if (exception.Status.Detail == "Stream removed")
					{
						return TranslateServiceNotFoundException(context, exception);
					}
					if (exception.Status.Detail == "Exception was thrown by handler.")
					{
						return new OperationMismatchException((context.Client as IGrpcClient)?.S_GetStorage().EndpointAddress, context.MethodName, exception);
					}
					break;
				case StatusCode.NotFound:
				case StatusCode.Unavailable:
					return TranslateServiceNotFoundException(context, exception);
				case StatusCode.Unimplemented:
					// For an ordinary call, a missing method means the operation is absent. For a
					// system call, it is treated as the whole service being unreachable.
					if (!isSystem)
					{
						return new OperationNotFoundException((context.Client as IGrpcClient)?.S_GetStorage().EndpointAddress, context.MethodName, exception);
					}
					return TranslateServiceNotFoundException(context, exception);
				case StatusCode.Cancelled:
					return new OperationCanceledException(Messages.OperationCanceledExceptionMessage, exception);
				case StatusCode.DeadlineExceeded:
					return ExceptionCreator.Timeout(context, (context.Client as IGrpcClient)?.S_GetStorage().EndpointAddress, exception);
				case StatusCode.PermissionDenied:
				case StatusCode.Unauthenticated:
					return TranslateAuthorizationException(context, exception);
			}
			return new ServiceCommunicationException(exception);
		}

		private static Exception TranslateInternalException(ClientCallContext context, RpcException exception, Metadata.Entry errorEntry)
		{
			byte[] errorBytes = errorEntry.ValueBytes;
			// The key "tderror" + X + "-bin" is cut to X: first the 7-character error key is
			// removed, then the 4-character "-bin" suffix.
			string compressionPrefix = errorEntry.Key.Substring(_errorKey.Length);
			compressionPrefix = compressionPrefix.Substring(0, compressionPrefix.Length - "-bin".Length);
			CompressionAlgorithm compression = CompressionAlgorithmExtensions.ParsePrefix(compressionPrefix);
			if (compression != CompressionAlgorithm.None)
			{
				var decompressor = _errorDecompressorMap.GetOrAdd(compression, c => CompressionManager.GetDecompressor(c));
				// With no decompressor for the algorithm, the bytes go to the deserializer as
				// received.
				if (decompressor != null)
				{
					errorBytes = decompressor(errorBytes);
				}
			}

			Exception innerException = exception;
			ServiceError serviceError = _errorDeserializer(errorBytes);
			// Any session error faults the client envelope. The two known messages map to
			// dedicated exceptions that carry the keep-alive value. Any other message replaces the
			// RpcException as the inner exception.
			if (serviceError.Error is SessionErrorData sessionError)
			{
				(context.Client as IGrpcClient)?.S_GetEnvelope().Fault();
				if (sessionError.Message == "Session not found")
				{
					return new ServiceConnectionLostException(sessionError.KeepAlive);
				}
				if (sessionError.Message == FaultType.SessionExpired.EnumToString())
				{
					return new SessionExpiredException(sessionError.KeepAlive);
				}
				innerException = new InvalidOperationException(sessionError.Message);
			}
			else if (serviceError.Error is RethrowErrorData rethrowError)
			{
				// Unlike the session branch, this one chains the original RpcException under the
				// server's message.
				innerException = new InvalidOperationException(rethrowError.Message, innerException);
			}
			return new ServiceDetailException(serviceError, innerException);
		}

		private static Exception TranslateServiceNotFoundException(ClientCallContext context, RpcException exception)
		{
			var grpcClient = context.Client as IGrpcClient;
			// The envelope is faulted before the exception is built, so later calls see the broken
			// connection.
			grpcClient?.S_GetEnvelope().Fault();
			return new ServiceNotFoundException(context.Client.GetServerName(), grpcClient?.S_GetStorage().EndpointAddress, exception);
		}

		private static Exception TranslateAuthorizationException(ClientCallContext context, RpcException exception)
		{
			(context.Client as IGrpcClient)?.S_GetEnvelope().Fault();
			return new ServiceAuthorizationException(exception.Status.Detail, exception);
		}

		#endregion

		#region Broadcast channel notify

		/// <summary>
		/// Добавляет в контекст метаданные для индикации завершения получения уведомлений
		/// </summary>
		internal static void CompleteNotifyMetadata(GrpcServerCallContext context)
		{
			// Any failure while adding the trailer is ignored, so marking completion never throws
			// to the caller.
			try
			{
				context.GrpcContext.ResponseTrailers.Add(_notifyKey, _completeStatus);
			}
			catch
			{ }
		}

		/// <summary>
		/// Возвращает значение, указывающее завершил ли получеие уведомлений
		/// </summary>
		internal static bool IsCompleteNotifyStatus(Metadata metadata)
		{
			byte[] value = metadata.FirstOrDefault(e => e.Key == _notifyKey)?.ValueBytes;
			// A missing key, an empty value, a longer value or a byte other than 1 all count as
			// not complete.
			return value != null && value.Length == 1 && value[0] == 1;
		}

		/// <summary>
		/// Возвращает значение, указывающее открыт ли запрос на получение уведомления
		/// </summary>
		internal static bool IsOpenedNotify(ServerCallContext context)
		{
			// A null context or a cancelled call counts as closed. Otherwise the request stays
			// open until CompleteNotifyMetadata has added its trailer.
			if (context?.CancellationToken.IsCancellationRequested == false)
			{
				return !context.ResponseTrailers.Any(e => e.Key == _notifyKey);
			}
			return false;
		}

		#endregion
	}
}
