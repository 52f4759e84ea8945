/*
 * Builds lookup tables of CallHandler's public Handle* methods once, when the class is first used,
 * and then picks and closes the right generic overload for a ServiceMethod. The static constructor
 * sorts each method into one table by its name and by whether its first parameter is an Action or
 * a Func. Each table is keyed by the number of delegate arguments that come before the trailing
 * ClientCallContext. The selectors choose a table from IsAsync and IsVoidReturnType, index it with
 * a count derived from the method's parameters, and call MakeGenericMethod with the matching type
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// Содержит селекторы MethodInfo для вызовы внутренних методов CallHandler-а
    /// </summary>
    public static class CallHandlerExtensions
    {
        /// <summary>
        /// Add throws on a second method with the same key, which would fail type initialization. A
        /// lookup for an unregistered count throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, MethodInfo> _actions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _async_Actions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _functions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _async_Functions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _stream_Functions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _asyncStream_Functions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _message_Functions = new Dictionary<int, MethodInfo>();
        private static readonly Dictionary<int, MethodInfo> _asyncMessage_Functions = new Dictionary<int, MethodInfo>();


        static CallHandlerExtensions()
        {
            // Type.GetMethods() without binding flags returns public members only, so non-public
            // overloads never enter the tables.
            foreach (var method in typeof(CallHandler).GetMethods())
            {
                var @params = method.GetParameters();
                // The first parameter is the delegate that drives classification, so methods
                // without one, or without the Handle prefix, are skipped.
                if (!method.Name.StartsWith("Handle") || @params.Length == 0)
                {
                    continue;
                }

                var p1 = @params[0].ParameterType;
                // Matching on the metadata name keeps only generic Action types, since the
                // non-generic Action has no backtick. Action methods go into _actions whatever
                // their Handle* name is.
                if (p1.Name.StartsWith("Action`"))
                {
                    var args = p1.GetGenericArguments();
                    // The context must be the last generic argument: Action<T1, T2,
                    // ClientCallContext> has three arguments, giving key 2.
                    var paramCount = args.Length - 1;

                    if (paramCount < 0 || args[paramCount] != ServiceTypes.ClientCallContextType)
                    {
                        continue;
                    }

                    _actions.Add(paramCount, method);
                }
                else if (p1.Name.StartsWith("Func`"))
                {
                    var args = p1.GetGenericArguments();
                    // For Func the context sits just before the return type: Func<T1,
                    // ClientCallContext, TResult> has three arguments, so the key is 1 and args[1]
                    // is checked.
                    var paramCount = args.Length - 2;

                    if (paramCount < 0 || args[paramCount] != ServiceTypes.ClientCallContextType)
                    {
                        continue;
                    }

                    var returnType = args[args.Length - 1];
                    if (method.Name == "Handle")
                    {
                        _functions.Add(paramCount, method);
                        continue;
                    }

                    // HandleAsync does not continue, but no later name check can match it. A
                    // return type that is neither ValueTask nor ValueTask<T> leaves the method out
                    // of every table.
                    if (method.Name == "HandleAsync")
                    {
                        if (returnType == ServiceTypes.ValueTaskType)
                        {
                            _async_Actions.Add(paramCount, method);
                        }
                        else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == ServiceTypes.TValueTaskType)
                        {
                            _async_Functions.Add(paramCount, method);
                        }
                    }

                    if (method.Name == "HandleStream")
                    {
                        _stream_Functions.Add(paramCount, method);
                        continue;
                    }

                    if (method.Name == "HandleStreamAsync")
                    {
                        _asyncStream_Functions.Add(paramCount, method);
                        continue;
                    }

                    if (method.Name == "HandleMessage")
                    {
                        _message_Functions.Add(paramCount, method);
                        continue;
                    }

                    if (method.Name == "HandleMessageAsync")
                    {
                        _asyncMessage_Functions.Add(paramCount, method);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// These accessors index a table directly and throw KeyNotFoundException when no overload
        /// exists for the count.
        /// </summary>
        public static MethodInfo GetCallHandlerContextFunctions(int parameterCount) => _functions[parameterCount];

        public static MethodInfo GetCallHandlerAsyncContextActions(int parameterCount) => _async_Actions[parameterCount];

        public static MethodInfo GetCallHandlerAsyncContextFunctions(int parameterCount) => _async_Functions[parameterCount];

        /// <summary>
        /// The overload is chosen by parameter count and closed over what GetParameterTypes yields
        /// when given the ResponseReader closed over the return type.
        /// </summary>
        public static MethodInfo GetCallHandlerServerStreamContext(this ServiceMethod method) =>
            (method.IsAsync ? _async_Functions : _functions)[method.Parameters.Count]
            .MakeGenericMethod(method.GetParameterTypes(ServiceTypes.ResponseReaderType.MakeGenericType(method.ReturnType)));

        /// <summary>
        /// Key 0 is the Func&lt;ClientCallContext, TResult&gt; overload, so its only type argument
        /// is the streaming call type.
        /// </summary>
        public static MethodInfo GetCallHandlerClientStreamContext(this ServiceMethod method) =>
            _functions[0].MakeGenericMethod(method.GetStreamingCallType());

        public static MethodInfo GetCallHandlerDuplexStreamContext(this ServiceMethod method) =>
            _functions[0].MakeGenericMethod(method.GetDuplexStreamingCallType());

        public static MethodInfo GetCallHandlerContext(this ServiceMethod method)
        {
            // With no parameters the Action<ClientCallContext> overload has no type parameters and
            // is returned as is, because MakeGenericMethod throws on a non-generic method.
            if (method.IsVoidReturnType)
            {
                var m = (method.IsAsync ? _async_Actions : _actions)[method.Parameters.Count];
                return method.Parameters.Count == 0 ? m : m.MakeGenericMethod(method.GetParameterTypes());
            }

            return (method.IsAsync ? _async_Functions : _functions)[method.Parameters.Count]
                        .MakeGenericMethod(method.GetParameterTypes(method.ReturnType));
        }

        public static MethodInfo GetCallHandlerRequestMessageContext(this ServiceMethod method)
        {
            if (method.IsVoidReturnType)
            {
                // The key is one above the parameter count because a Stream argument follows the
                // optional first parameter. One parameter of type T gives key 2, closed over T and
                // Stream.
                return (method.IsAsync ? _async_Actions : _actions)[method.Parameters.Count + 1].
                    MakeGenericMethod(method.Parameters.Count == 0 ?
                        ServiceTypes.StreamArrayType :
                        new[] { method.Parameters[0].Type, ServiceTypes.StreamType });
            }

            // Non-void methods add the return type last, so zero parameters closes key 1 over
            // Stream and the return type.
            return (method.IsAsync ? _async_Functions : _functions)[method.Parameters.Count + 1]
                .MakeGenericMethod(
                    method.Parameters.Count == 0 ?
                        new[] { ServiceTypes.StreamType, method.ReturnType } :
                        new[] { method.Parameters[0].Type, ServiceTypes.StreamType, method.ReturnType });
        }

        public static MethodInfo GetCallHandlerResponseMessageContext(this ServiceMethod method)
        {
            // Void methods use the Stream tables and others the Message tables, keyed only by
            // whether a first parameter exists. The zero-parameter void overload is used unclosed.
            if (method.IsVoidReturnType)
            {
                if (method.Parameters.Count == 0)
                {
                    return (method.IsAsync ? _asyncStream_Functions : _stream_Functions)[0];
                }
                return (method.IsAsync ? _asyncStream_Functions : _stream_Functions)[1].MakeGenericMethod(method.Parameters[0].Type);
            }

            if (method.Parameters.Count == 0)
            {
                return (method.IsAsync ? _asyncMessage_Functions : _message_Functions)[0].MakeGenericMethod(method.ReturnType);
            }

            return (method.IsAsync ? _asyncMessage_Functions : _message_Functions)[1]
                .MakeGenericMethod(method.Parameters[0].Type, method.ReturnType);
        }

        public static MethodInfo GetCallHandlerDuplexMessageContext(this ServiceMethod method)
        {
            // The key gains one for the added Stream argument. A void method with one parameter T
            // takes the key 2 overload, closed over T and Stream.
            if (method.IsVoidReturnType)
            {
                if (method.Parameters.Count == 0)
                {
                    return (method.IsAsync ? _asyncStream_Functions : _stream_Functions)[1].MakeGenericMethod(ServiceTypes.StreamType);
                }

                return (method.IsAsync ? _asyncStream_Functions : _stream_Functions)[2].MakeGenericMethod(method.Parameters[0].Type,
                    ServiceTypes.StreamType);
            }

            if (method.Parameters.Count == 0)
            {
                return (method.IsAsync ? _asyncMessage_Functions : _message_Functions)[1]
                    .MakeGenericMethod(ServiceTypes.StreamType, method.ReturnType);
            }

            return (method.IsAsync ? _asyncMessage_Functions : _message_Functions)[2].MakeGenericMethod(method.Parameters[0].Type,
                ServiceTypes.StreamType, method.ReturnType);
        }
    }
}
