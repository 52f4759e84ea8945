using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// WCF contract shapes of a service operation. Message operations use the message contracts
    /// of WCF.Communication: a request carries a Stream (StreamRequestMessage, or
    /// DataStreamRequestMessage with a value) or only data (EmptyRequestMessage /
    /// DataRequestMessage); a response carries data (DataResponseMessage) or a Stream
    /// (StreamResponseMessage, or DataStreamResponseMessage with a value).
    /// </summary>
    internal static class WcfServiceMethodExtensions
    {
        private static readonly Type[] _streamRequest = { typeof(StreamRequestMessage) };
        private static readonly Type[] _dataStreamRequest = { typeof(DataStreamRequestMessage) };
        private static readonly Type[] _emptyRequest = { typeof(EmptyRequestMessage) };
        private static readonly Type[] _dataRequest = { typeof(DataRequestMessage) };

        public static Type[] GetStreamMessageParameterTypes(this ServiceMethod method)
        {
            return method.Parameters.Count == 0 ? _streamRequest : _dataStreamRequest;
        }

        public static Type[] GetDataMessageParameterTypes(this ServiceMethod method)
        {
            return method.Parameters.Count == 0 ? _emptyRequest : _dataRequest;
        }

        /// <summary>
        /// Result of a request-message operation: nothing, or the value in a DataResponseMessage.
        /// </summary>
        public static Type GetDataMessageReturnType(this ServiceMethod method)
        {
            return method.IsVoidReturnType ? ServiceTypes.VoidType : typeof(DataResponseMessage);
        }

        public static Type GetTaskDataMessageReturnType(this ServiceMethod method)
        {
            return method.IsVoidReturnType ? typeof(Task) : typeof(Task<DataResponseMessage>);
        }

        /// <summary>
        /// Result of a response- or duplex-message operation: the Stream, with the value when
        /// there is one.
        /// </summary>
        public static Type GetStreamMessageReturnType(this ServiceMethod method)
        {
            return method.IsVoidReturnType ? typeof(StreamResponseMessage) : typeof(DataStreamResponseMessage);
        }

        public static Type GetTaskStreamMessageReturnType(this ServiceMethod method)
        {
            return typeof(Task<>).MakeGenericType(method.GetStreamMessageReturnType());
        }

        /// <summary>
        /// A streamed item sent back through the callback: (requestId, part, item).
        /// </summary>
        public static Type[] GetDataPartReturn(this ServiceMethod method)
        {
            return new[] { ServiceTypes.GuidType, ServiceTypes.IntType, method.ReturnType };
        }

        /// <summary>
        /// The value a notify or feedback callback receives; none for a void notification.
        /// </summary>
        public static Type[] GetReturnTypes(this ServiceMethod method)
        {
            return method.IsVoidReturnType ? Type.EmptyTypes : new[] { method.ReturnType };
        }

        /// <summary>
        /// Result of a unary contract operation: the value, or Task of it when async.
        /// </summary>
        public static Type GetOutputType(this ServiceMethod method)
        {
            return method.IsAsync ? method.GetTaskReturnType() : (method.ReturnType ?? ServiceTypes.VoidType);
        }
    }
}
