using System;

using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// Parameter types and names of the generated WCF contract operations (they must match the
    /// Execute* methods of WcfChannelService and WcfClientHandler).
    /// </summary>
    internal static class WcfServiceTypes
    {
        /// <summary>OperationData, the first parameter of unary and server-streaming operations.</summary>
        public static readonly Type DataType = typeof(OperationData);
        public const string DataName = "data";

        public const string RequestIdName = "requestId";

        public const string MessageName = "message";
        public static readonly string[] MessageNames = { MessageName };

        /// <summary>Final call of a client-streaming or duplex operation: (data, partCount), as the
        /// client handler's Func&lt;OperationData, int, TResponse&gt; calls it.</summary>
        public static readonly Type[] RequestTypes = { DataType, typeof(int) };
        public static readonly string[] RequestNames = { DataName, "partCount" };

        /// <summary>A data part sent to the server: (requestId, part, data).</summary>
        public static readonly string[] ResponseNames = { RequestIdName, "part", DataName };

        /// <summary>A data part sent back through the callback: (requestId, part, data).</summary>
        public static readonly string[] CallbackResponseNames = { RequestIdName, "part", DataName };
    }
}
