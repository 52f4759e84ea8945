/*
 * Builds the closed generic gRPC stream parameter types that server method signatures use:
 * IAsyncStreamReader<> for incoming streams and IServerStreamWriter<> for outgoing ones. Each is
 * closed over a raw type, a parameters-wrapper type or a message type from
 * GrpcServiceMethodExtensions.BuildMessageType. The open generic definitions are held once in
 * static fields and closed by MakeGenericType on each call.
 */
namespace SelroLia.DOCs.GRPC.Formatters
{
    using System;

    using Grpc.Core;

    using SelroLia.DOCs.RPC.Generator;

    static class ServerCache
    {
        private static readonly Type _iAsyncStreamReaderType = typeof(IAsyncStreamReader<>);

        private static readonly Type _iServerStreamWriterType = typeof(IServerStreamWriter<>);

        public static Type BuildWriterParameterType(this Type type)
        {
            return _iServerStreamWriterType.MakeGenericType(type);
        }

        public static Type BuildReaderParameterType(this ServiceMethod method)
        {
            // Only the first parameter's type is wrapped, so the method must have at least one
            // parameter.
            return _iAsyncStreamReaderType.MakeGenericType(
                ServiceTypes.TParametersWrapperType.MakeGenericType(method.Parameters[0].Type));
        }

        public static Type BuildWriterParameterType(this ServiceMethod method)
        {
            return _iServerStreamWriterType.MakeGenericType(
                ServiceTypes.TParametersWrapperType.MakeGenericType(method.ReturnType));
        }

        public static Type BuildMessageReaderParameterType(this ServiceMethod method)
        {
            // A parameterless method passes null to BuildMessageType instead of reading
            // Parameters[0].
            return _iAsyncStreamReaderType.MakeGenericType(
                GrpcServiceMethodExtensions.BuildMessageType(method.Parameters.Count == 0 ? null : method.Parameters[0].Type));
        }

        public static Type BuildMessageWriterParameterType(this ServiceMethod method)
        {
            // A void method passes null in place of its return type.
            return _iServerStreamWriterType.MakeGenericType(
                GrpcServiceMethodExtensions.BuildMessageType(method.IsVoidReturnType ? null : method.ReturnType));
        }
    }
}
