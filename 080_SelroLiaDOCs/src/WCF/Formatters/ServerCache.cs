using System;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// Finds the WcfChannelService&lt;TServiceServer&gt; helper that a generated server method calls
    /// for an operation: the base is closed over the server type the operation was read from, and
    /// the helper is the overload whose call delegate has the operation's own signature.
    /// </summary>
    internal static class ServerCache
    {
        private static readonly Type _wcfChannelServiceType = typeof(WcfChannelService<>);

        /// <summary>
        /// ExecuteUnary&lt;T1..Tn[, TResponse]&gt;(call, data, item1..itemN, operationName).
        /// </summary>
        public static MethodInfo BuildUnaryMethod(ServiceMethod method)
        {
            var types = method.Parameters.Select(p => p.Type);
            if (!method.IsVoidReturnType)
                types = types.Append(method.ReturnType);

            return Find(method, "ExecuteUnary", types.ToArray(), method.BuildUnaryFuncServerCtor());
        }

        /// <summary>
        /// ExecuteClientStream&lt;TRequest, TResponse&gt;(call, partCount, data, operationName).
        /// </summary>
        public static MethodInfo BuildClientStreamingMethod(ServiceMethod method)
        {
            return Find(method, "ExecuteClientStream", new[] { method.Parameters[0].Type, method.ReturnType }, method.BuildClientStreamFuncServerCtor());
        }

        /// <summary>
        /// ExecuteServerStream&lt;T1..Tn, TResponse, TCallback&gt;(call, callbackCall, callback, data,
        /// item1..itemN, operationName).
        /// </summary>
        public static MethodInfo BuildServerStreamingMethod(ServiceMethod method, Type callbackInterfaceType)
        {
            var types = method.Parameters.Select(p => p.Type).Append(method.ReturnType).Append(callbackInterfaceType);

            return Find(method, "ExecuteServerStream", types.ToArray(), method.BuildServerStreamFuncServerCtor());
        }

        /// <summary>
        /// ExecuteDuplexStream&lt;TRequest, TResponse, TCallback&gt;(call, callbackCall, callback,
        /// partCount, data, operationName).
        /// </summary>
        public static MethodInfo BuildDuplexStreamingMethod(ServiceMethod method, Type callbackInterfaceType)
        {
            return Find(method, "ExecuteDuplexStream", new[] { method.Parameters[0].Type, method.ReturnType, callbackInterfaceType }, method.BuildDuplexStreamFuncServerCtor());
        }

        public static MethodInfo BuildRequestMessageMethod(ServiceMethod method)
        {
            return Find(method, "ExecuteRequestMessage", GetMessageTypes(method), method.BuildRequestMessageFuncServerCtor());
        }

        public static MethodInfo BuildResponseMessageMethod(ServiceMethod method)
        {
            return Find(method, "ExecuteResponseMessage", GetMessageTypes(method), method.BuildResponseMessageFuncServerCtor());
        }

        public static MethodInfo BuildDuplexMessageMethod(ServiceMethod method)
        {
            return Find(method, "ExecuteDuplexMessage", GetMessageTypes(method), method.BuildDuplexMessageFuncServerCtor());
        }

        /// <summary>
        /// Message helpers are generic over the request value (when there is one) and then the
        /// result value (when there is one).
        /// </summary>
        private static Type[] GetMessageTypes(ServiceMethod method)
        {
            var types = method.Parameters.Take(1).Select(p => p.Type);
            if (!method.IsVoidReturnType)
                types = types.Append(method.ReturnType);

            return types.ToArray();
        }

        private static MethodInfo Find(ServiceMethod method, string name, Type[] genericArguments, ConstructorInfo callCtor)
        {
            // ServerStructure reads the operations from the server base type itself, so the
            // method's reflected type is the type the generated server's base is closed over.
            Type baseType = _wcfChannelServiceType.MakeGenericType(method.Method.ReflectedType);
            Type callType = callCtor.DeclaringType;

            foreach (var candidate in baseType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (candidate.Name != name || candidate.GetGenericArguments().Length != genericArguments.Length)
                    continue;

                var closed = genericArguments.Length == 0 ? candidate : candidate.MakeGenericMethod(genericArguments);
                if (closed.GetParameters()[0].ParameterType == callType)
                    return closed;
            }

            throw new InvalidOperationException($"{baseType.Name}.{name} for {method}");
        }
    }
}
