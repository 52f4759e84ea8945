/*
 * Resolves, once, the open WcfClientHandler methods that carry out each kind of client call, and
 * closes the right one over a ServiceMethod's types on request. The static constructor scans
 * WcfClientHandler's public methods by name. It files unary and server-streaming overloads in
 * dictionaries keyed by how many service parameters they accept, and stores the single
 * client-stream and duplex-stream methods and every message variant in fields. The Build*Handler
 * extension methods then choose an entry from the method's void, one-way and async flags,
 * parameter count and return type, and call MakeGenericMethod where type arguments are needed. The
 * tables are written only in the static constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    internal static class ClientCache
    {
        /// <summary>
        /// The key is the number of service parameters an overload accepts: its own parameter count
        /// minus two, the fixed leading parameters the scan assumes for unary overloads.
        /// </summary>
        private static readonly Dictionary<Int32, MethodInfo> _unaryOneWayMethods;

        /// <summary>
        /// Action tables hold overloads returning void, or ValueTask for the async ones. Function
        /// tables hold every other return type.
        /// </summary>
        private static readonly Dictionary<Int32, MethodInfo> _unaryActionMethods;
        private static readonly Dictionary<Int32, MethodInfo> _unaryActionAsyncMethods;
        private static readonly Dictionary<Int32, MethodInfo> _unaryFunctionMethods;
        private static readonly Dictionary<Int32, MethodInfo> _unaryFunctionAsyncMethods;

        /// <summary>
        /// Client streaming and duplex streaming each resolve to one method, so a plain field
        /// replaces a table.
        /// </summary>
        private static readonly MethodInfo _clientStreamingMethod;

        /// <summary>
        /// These tables are keyed by the overload's parameter count minus three.
        /// </summary>
        private static readonly Dictionary<Int32, MethodInfo> _serverStreamingMethods;
        private static readonly Dictionary<Int32, MethodInfo> _serverStreamingAsyncMethods;

        private static readonly MethodInfo _duplexStreamingMethod;

        /// <summary>
        /// For the message variants, Par marks an overload that takes the service parameter and Ret
        /// one that returns a value. Each name family is split into the four combinations, each
        /// with a synchronous and an async field.
        /// </summary>
        private static readonly MethodInfo _requestMessageMethod;
        private static readonly MethodInfo _requestMessageAsyncMethod;
        private static readonly MethodInfo _requestMessageParMethod;
        private static readonly MethodInfo _requestMessageParAsyncMethod;
        private static readonly MethodInfo _requestMessageRetMethod;
        private static readonly MethodInfo _requestMessageRetAsyncMethod;
        private static readonly MethodInfo _requestMessageParRetMethod;
        private static readonly MethodInfo _requestMessageParRetAsyncMethod;

        private static readonly MethodInfo _responseMessageMethod;
        private static readonly MethodInfo _responseMessageAsyncMethod;
        private static readonly MethodInfo _responseMessageParMethod;
        private static readonly MethodInfo _responseMessageParAsyncMethod;
        private static readonly MethodInfo _responseMessageRetMethod;
        private static readonly MethodInfo _responseMessageRetAsyncMethod;
        private static readonly MethodInfo _responseMessageParRetMethod;
        private static readonly MethodInfo _responseMessageParRetAsyncMethod;

        private static readonly MethodInfo _duplexMessageMethod;
        private static readonly MethodInfo _duplexMessageAsyncMethod;
        private static readonly MethodInfo _duplexMessageParMethod;
        private static readonly MethodInfo _duplexMessageParAsyncMethod;
        private static readonly MethodInfo _duplexMessageRetMethod;
        private static readonly MethodInfo _duplexMessageRetAsyncMethod;
        private static readonly MethodInfo _duplexMessageParRetMethod;
        private static readonly MethodInfo _duplexMessageParRetAsyncMethod;

        static ClientCache()
        {
            _unaryOneWayMethods = new Dictionary<Int32, MethodInfo>();

            _unaryActionMethods = new Dictionary<Int32, MethodInfo>();
            _unaryActionAsyncMethods = new Dictionary<Int32, MethodInfo>();
            _unaryFunctionMethods = new Dictionary<Int32, MethodInfo>();
            _unaryFunctionAsyncMethods = new Dictionary<Int32, MethodInfo>();

            _serverStreamingMethods = new Dictionary<Int32, MethodInfo>();
            _serverStreamingAsyncMethods = new Dictionary<Int32, MethodInfo>();

            // GetMethods returns public members, inherited ones included. Names matching none of
            // the branches, such as those from Object, fall through and are ignored.
            foreach (var m in typeof(WcfClientHandler).GetMethods())
            {
                var name = m.Name;
                var parameters = m.GetParameters();
                if (name == nameof(WcfClientHandler.ExecuteUnary))
                {
                    if (m.ReturnType == ServiceTypes.VoidType)
                    {
                        // Dictionary.Add throws on a repeated key, so two overloads with equal
                        // parameter counts would make the type initializer fail. For example, a
                        // void ExecuteUnary with 5 parameters lands at key 3.
                        _unaryActionMethods.Add(parameters.Length - 2, m);
                    }
                    else
                    {
                        _unaryFunctionMethods.Add(parameters.Length - 2, m);
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteUnaryAsync))
                {
                    // Only a return type equal to ServiceTypes.ValueTaskType counts as an async
                    // action. Any other return type is filed as an async function.
                    if (m.ReturnType == ServiceTypes.ValueTaskType)
                    {
                        _unaryActionAsyncMethods.Add(parameters.Length - 2, m);
                    }
                    else
                    {
                        _unaryFunctionAsyncMethods.Add(parameters.Length - 2, m);
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteUnaryOneWay))
                {
                    // One-way overloads share the minus-two keying with the other unary tables.
                    _unaryOneWayMethods.Add(parameters.Length - 2, m);
                }
                else if (name == nameof(WcfClientHandler.ExecuteClientStream))
                {
                    // A single field holds this method, so if several overloads shared the name,
                    // the last one scanned would be kept.
                    _clientStreamingMethod = m;
                }
                else if (name == nameof(WcfClientHandler.ExecuteServerStream))
                {
                    // Server-streaming overloads carry three fixed parameters, so an overload with
                    // 6 parameters maps to key 3.
                    _serverStreamingMethods.Add(parameters.Length - 3, m);
                }
                else if (name == nameof(WcfClientHandler.ExecuteServerStreamAsync))
                {
                    _serverStreamingAsyncMethods.Add(parameters.Length - 3, m);
                }
                else if (name == nameof(WcfClientHandler.ExecuteDuplexStream))
                {
                    _duplexStreamingMethod = m;
                }
                else if (name == nameof(WcfClientHandler.ExecuteRequestMessage))
                {
                    // Message overloads are told apart by shape. Two generic arguments means
                    // parameter and return. One generic argument with 4 parameters means parameter
                    // only. Any other generic overload means return only, and a non-generic
                    // overload means neither.
                    if (m.IsGenericMethod)
                    {
                        if (m.GetGenericArguments().Length == 2)
                        {
                            _requestMessageParRetMethod = m;
                        }
                        else if (m.GetParameters().Length == 4)
                        {
                            _requestMessageParMethod = m;
                        }
                        else
                        {
                            _requestMessageRetMethod = m;
                        }
                    }
                    else
                    {
                        _requestMessageMethod = m;
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteRequestMessageAsync))
                {
                    if (m.IsGenericMethod)
                    {
                        if (m.GetGenericArguments().Length == 2)
                        {
                            _requestMessageParRetAsyncMethod = m;
                        }
                        else if (m.GetParameters().Length == 4)
                        {
                            _requestMessageParAsyncMethod = m;
                        }
                        else
                        {
                            _requestMessageRetAsyncMethod = m;
                        }
                    }
                    else
                    {
                        _requestMessageAsyncMethod = m;
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteResponseMessage))
                {
                    if (m.IsGenericMethod)
                    {
                        if (m.GetGenericArguments().Length == 2)
                        {
                            _responseMessageParRetMethod = m;
                        }
                        else if (m.GetParameters().Length == 3)
                        {
                            _responseMessageParMethod = m;
                        }
                        else
                        {
                            _responseMessageRetMethod = m;
                        }
                    }
                    else
                    {
                        _responseMessageMethod = m;
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteResponseMessageAsync))
                {
                    if (m.IsGenericMethod)
                    {
                        if (m.GetGenericArguments().Length == 2)
                        {
                            _responseMessageParRetAsyncMethod = m;
                        }
                        else if (m.GetParameters().Length == 3)
                        {
                            _responseMessageParAsyncMethod = m;
                        }
                        else
                        {
                            _responseMessageRetAsyncMethod = m;
                        }
                    }
                    else
                    {
                        _responseMessageAsyncMethod = m;
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteDuplexMessage))
                {
                    if (m.IsGenericMethod)
                    {
                        if (m.GetGenericArguments().Length == 2)
                        {
                            _duplexMessageParRetMethod = m;
                        }
                        else if (m.GetParameters().Length == 4)
                        {
                            _duplexMessageParMethod = m;
                        }
                        else
                        {
                            _duplexMessageRetMethod = m;
                        }
                    }
                    else
                    {
                        _duplexMessageMethod = m;
                    }
                }
                else if (name == nameof(WcfClientHandler.ExecuteDuplexMessageAsync))
                {
                    if (m.IsGenericMethod)
                    {
                        if (m.GetGenericArguments().Length == 2)
                        {
                            _duplexMessageParRetAsyncMethod = m;
                        }
                        else if (m.GetParameters().Length == 4)
                        {
                            _duplexMessageParAsyncMethod = m;
                        }
                        else
                        {
                            _duplexMessageRetAsyncMethod = m;
                        }
                    }
                    else
                    {
                        _duplexMessageAsyncMethod = m;
                    }
                }
            }
        }

        /// <summary>
        /// One-way is checked before async, so a void method that is both uses the one-way table.
        /// The parameter count must be a key in the chosen table, otherwise the indexer throws
        /// KeyNotFoundException. For example, a synchronous void method taking (int, string) gets
        /// _unaryActionMethods[2] closed over int and string.
        /// </summary>
        public static MethodInfo BuildUnaryHandler(this ServiceMethod method)
        {
            if (method.IsVoidReturnType)
            {
                var v = method.IsOneWay ? _unaryOneWayMethods : method.IsAsync ? _unaryActionAsyncMethods : _unaryActionMethods;
                var m = v[method.Parameters.Count];
                // With zero parameters the stored void overload is returned as it is, without
                // calling MakeGenericMethod.
                return method.Parameters.Count == 0 ? m : m.MakeGenericMethod(method.GetParameterTypes());

            }

            // Non-void methods always go through MakeGenericMethod, even with no parameters. Their
            // type arguments come from GetParameterTypes, which is given the return type.
            return (method.IsAsync ? _unaryFunctionAsyncMethods : _unaryFunctionMethods)[method.Parameters.Count]
                .MakeGenericMethod(method.GetParameterTypes(method.ReturnType));
        }

        /// <summary>
        /// Closes over the first parameter's type and the return type. The method needs at least
        /// one parameter, and parameters after the first do not affect the choice.
        /// </summary>
        public static MethodInfo BuildClientStreamingHandler(this ServiceMethod method)
        {
            return _clientStreamingMethod.MakeGenericMethod(method.Parameters[0].Type, method.ReturnType);
        }

        public static MethodInfo BuildServerStreamingHandler(this ServiceMethod method)
        {
            // Selection is keyed by parameter count, as for unary functions, and throws
            // KeyNotFoundException when no overload was filed under that count.
            return (method.IsAsync ? _serverStreamingAsyncMethods : _serverStreamingMethods)[method.Parameters.Count]
                .MakeGenericMethod(method.GetParameterTypes(method.ReturnType));
        }

        public static MethodInfo BuildDuplexStreamingHandler(this ServiceMethod method)
        {
            // Uses the same shape as client streaming: the first parameter's type and the return
            // type.
            return _duplexStreamingMethod.MakeGenericMethod(method.Parameters[0].Type, method.ReturnType);
        }

        /// <summary>
        /// Only the first parameter's type is ever used as a type argument. For example, an async
        /// method with one parameter and a return value gets _requestMessageParRetAsyncMethod
        /// closed over both types. If the scan filled no field for the chosen variant, the call on
        /// null throws.
        /// </summary>
        public static MethodInfo BuildRequestMessageHandler(this ServiceMethod method)
        {
            if (method.Parameters.Count > 0)
            {
                if (!method.IsVoidReturnType)
                {
                    return (method.IsAsync ? _requestMessageParRetAsyncMethod : _requestMessageParRetMethod)
                        .MakeGenericMethod(method.Parameters[0].Type, method.ReturnType);
                }

                return (method.IsAsync ? _requestMessageParAsyncMethod : _requestMessageParMethod)
                    .MakeGenericMethod(method.Parameters[0].Type);
            }

            if (!method.IsVoidReturnType)
            {
                return (method.IsAsync ? _requestMessageRetAsyncMethod : _requestMessageRetMethod)
                    .MakeGenericMethod(method.ReturnType);
            }

            // A parameterless void method gets the stored non-generic method unchanged.
            return method.IsAsync ? _requestMessageAsyncMethod : _requestMessageMethod;
        }

        /// <summary>
        /// Uses the same decision order as the request builder, over the response fields.
        /// </summary>
        public static MethodInfo BuildResponseMessageHandler(this ServiceMethod method)
        {
            if (method.Parameters.Count > 0)
            {
                if (!method.IsVoidReturnType)
                {
                    return (method.IsAsync ? _responseMessageParRetAsyncMethod : _responseMessageParRetMethod)
                        .MakeGenericMethod(method.Parameters[0].Type, method.ReturnType);
                }

                return (method.IsAsync ? _responseMessageParAsyncMethod : _responseMessageParMethod)
                    .MakeGenericMethod(method.Parameters[0].Type);
            }

            if (!method.IsVoidReturnType)
            {
                return (method.IsAsync ? _responseMessageRetAsyncMethod : _responseMessageRetMethod)
                    .MakeGenericMethod(method.ReturnType);
            }

            return method.IsAsync ? _responseMessageAsyncMethod : _responseMessageMethod;
        }

        /// <summary>
        /// Uses the same decision order as the request builder, over the duplex fields.
        /// </summary>
        public static MethodInfo BuildDuplexMessageHandler(this ServiceMethod method)
        {
            if (method.Parameters.Count > 0)
            {
                if (!method.IsVoidReturnType)
                {
                    return (method.IsAsync ? _duplexMessageParRetAsyncMethod : _duplexMessageParRetMethod)
                        .MakeGenericMethod(method.Parameters[0].Type, method.ReturnType);
                }

                return (method.IsAsync ? _duplexMessageParAsyncMethod : _duplexMessageParMethod)
                    .MakeGenericMethod(method.Parameters[0].Type);
            }

            if (!method.IsVoidReturnType)
            {
                return (method.IsAsync ? _duplexMessageRetAsyncMethod : _duplexMessageRetMethod)
                    .MakeGenericMethod(method.ReturnType);
            }

            return method.IsAsync ? _duplexMessageAsyncMethod : _duplexMessageMethod;
        }
    }
}
