/*
 * Maps each OperationType to the gRPC pieces used to register a handler through reflection: an
 * open generic server-handler delegate type, the matching AddMethod overload on
 * ServerServiceDefinition.Builder or on ServiceBinderBase, and an IL integer constant for the call
 * shape. The static constructor finds the AddMethod overloads once and caches them in fields,
 * which the switch methods then return. Notify and ResponseMessage reuse the server-streaming
 * entries, RequestMessage the client-streaming ones, and Feedback and DuplexMessage the duplex
 * ones. Further helpers build Func and Action type-argument lists from a ServiceMethod and tell
 * whether its return type is treated as a wrapper result.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Grpc.Core;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Generator;

namespace SelroLia.DOCs.GRPC.Formatters
{
    internal static class BuilderExtensions
    {
        /// <summary>
        /// Open generic delegate definitions, each taking two type arguments, for the four gRPC
        /// server handler shapes. GetTypeDelegate returns them unbound.
        /// </summary>
        private static readonly Type _unaryServerMethodType;
        private static readonly Type _clientStreamingServerMethodType;
        private static readonly Type _serverStreamingServerMethodType;
        private static readonly Type _duplexStreamingServerMethodType;

        /// <summary>
        /// Generic AddMethod definitions on ServerServiceDefinition.Builder, one per handler shape.
        /// A field stays null if no overload with that handler type is found.
        /// </summary>
        private static readonly MethodInfo _serverServiceDefinition_AddMethod_Unary_Method;
        private static readonly MethodInfo _serverServiceDefinition_AddMethod_ClientStreaming_Method;
        private static readonly MethodInfo _serverServiceDefinition_AddMethod_ServerStreaming_Method;
        private static readonly MethodInfo _serverServiceDefinition_AddMethod_DuplexStreaming_Method;

        private static readonly MethodInfo _binder_AddMethod_Unary_Method;
        private static readonly MethodInfo _binder_AddMethod_ClientStreaming_Method;
        private static readonly MethodInfo _binder_AddMethod_ServerStreaming_Method;
        private static readonly MethodInfo _binder_AddMethod_DuplexStreaming_Method;

        /// <summary>
        /// Runs once, on first use of the class, so the reflection scans below are not repeated for
        /// each lookup.
        /// </summary>
        static BuilderExtensions()
        {
            _unaryServerMethodType = typeof(UnaryServerMethod<,>);
            _clientStreamingServerMethodType = typeof(ClientStreamingServerMethod<,>);
            _serverStreamingServerMethodType = typeof(ServerStreamingServerMethod<,>);
            _duplexStreamingServerMethodType = typeof(DuplexStreamingServerMethod<,>);

            foreach (var method in typeof(ServerServiceDefinition.Builder).GetMethods())
            {
                if (method.Name == "AddMethod")
                {
                    // Overloads are told apart by the type of their second parameter, which is the
                    // handler delegate. Reflection names a two-argument generic type with a
                    // backtick and its arity, as in UnaryServerMethod`2. Overloads with any other
                    // second parameter fall through the switch unrecorded.
                    var parameterName = method.GetParameters()[1].ParameterType.Name;

                    switch (parameterName)
                    {
                        case "UnaryServerMethod`2":
                            _serverServiceDefinition_AddMethod_Unary_Method = method;
                            break;
                        case "ClientStreamingServerMethod`2":
                            _serverServiceDefinition_AddMethod_ClientStreaming_Method = method;
                            break;
                        case "ServerStreamingServerMethod`2":
                            _serverServiceDefinition_AddMethod_ServerStreaming_Method = method;
                            break;
                        case "DuplexStreamingServerMethod`2":
                            _serverServiceDefinition_AddMethod_DuplexStreaming_Method = method;
                            break;
                    }
                }
            }

            // Same scan as above, run on ServiceBinderBase to fill the _binder_ fields.
            foreach (var method in typeof(ServiceBinderBase).GetMethods())
            {
                if (method.Name == "AddMethod")
                {
                    var parameterName = method.GetParameters()[1].ParameterType.Name;

                    switch (parameterName)
                    {
                        case "UnaryServerMethod`2":
                            _binder_AddMethod_Unary_Method = method;
                            break;
                        case "ClientStreamingServerMethod`2":
                            _binder_AddMethod_ClientStreaming_Method = method;
                            break;
                        case "ServerStreamingServerMethod`2":
                            _binder_AddMethod_ServerStreaming_Method = method;
                            break;
                        case "DuplexStreamingServerMethod`2":
                            _binder_AddMethod_DuplexStreaming_Method = method;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The type is returned unbound, so request and response type arguments still have to be
        /// supplied. For example, Notify yields ServerStreamingServerMethod&lt;,&gt;. Any value not
        /// listed throws NotSupportedException carrying the enum's text.
        /// </summary>
        public static Type GetTypeDelegate(this OperationType type)
        {
            return type switch
            {
                OperationType.Unary => _unaryServerMethodType,
                OperationType.ServerStreaming => _serverStreamingServerMethodType,
                OperationType.ClientStreaming => _clientStreamingServerMethodType,
                OperationType.DuplexStreaming => _duplexStreamingServerMethodType,
                OperationType.Notify => _serverStreamingServerMethodType,
                OperationType.ResponseMessage => _serverStreamingServerMethodType,
                OperationType.RequestMessage => _clientStreamingServerMethodType,
                OperationType.Feedback => _duplexStreamingServerMethodType,
                OperationType.DuplexMessage => _duplexStreamingServerMethodType,
                _ => throw new NotSupportedException(type.EnumToString()),
            };
        }

        /// <summary>
        /// Uses the same grouping as GetTypeDelegate, so for any listed OperationType the AddMethod
        /// overload expects the delegate shape that GetTypeDelegate returns.
        /// </summary>
        public static MethodInfo GetMethodDefinitionDelegate(this OperationType type)
        {
            return type switch
            {
                OperationType.Unary => _serverServiceDefinition_AddMethod_Unary_Method,
                OperationType.ServerStreaming => _serverServiceDefinition_AddMethod_ServerStreaming_Method,
                OperationType.ClientStreaming => _serverServiceDefinition_AddMethod_ClientStreaming_Method,
                OperationType.DuplexStreaming => _serverServiceDefinition_AddMethod_DuplexStreaming_Method,
                OperationType.Notify => _serverServiceDefinition_AddMethod_ServerStreaming_Method,
                OperationType.ResponseMessage => _serverServiceDefinition_AddMethod_ServerStreaming_Method,
                OperationType.RequestMessage => _serverServiceDefinition_AddMethod_ClientStreaming_Method,
                OperationType.Feedback => _serverServiceDefinition_AddMethod_DuplexStreaming_Method,
                OperationType.DuplexMessage => _serverServiceDefinition_AddMethod_DuplexStreaming_Method,
                _ => throw new NotSupportedException(type.EnumToString()),
            };
        }

        /// <summary>
        /// Same mapping again, returning the ServiceBinderBase overload. Both lookups hand back
        /// generic method definitions.
        /// </summary>
        public static MethodInfo GetMethodBinderDelegate(this OperationType type)
        {
            return type switch
            {
                OperationType.Unary => _binder_AddMethod_Unary_Method,
                OperationType.ServerStreaming => _binder_AddMethod_ServerStreaming_Method,
                OperationType.ClientStreaming => _binder_AddMethod_ClientStreaming_Method,
                OperationType.DuplexStreaming => _binder_AddMethod_DuplexStreaming_Method,
                OperationType.Notify => _binder_AddMethod_ServerStreaming_Method,
                OperationType.ResponseMessage => _binder_AddMethod_ServerStreaming_Method,
                OperationType.RequestMessage => _binder_AddMethod_ClientStreaming_Method,
                OperationType.Feedback => _binder_AddMethod_DuplexStreaming_Method,
                OperationType.DuplexMessage => _binder_AddMethod_DuplexStreaming_Method,
                _ => throw new NotSupportedException(type.EnumToString()),
            };
        }

        /// <summary>
        /// Builds Func-style type arguments: the parameter types in order, then the return type.
        /// For (int, string) returning bool the result is [int, string, bool]. With no parameters
        /// it holds only the return type.
        /// </summary>
        public static Type[] GetFuncParameterTypes(this ServiceMethod method)
        {
            var result = new Type[method.Parameters.Count + 1];

            for (int i = 0; i < method.Parameters.Count; i++)
            {
                result[i] = method.Parameters[i].Type;
            }

            result[method.Parameters.Count] = method.ReturnType;
            return result;
        }

        /// <summary>
        /// Action-style counterpart with no return slot, so a parameterless method gives an empty
        /// array.
        /// </summary>
        public static Type[] GetActionParameterTypes(this ServiceMethod method)
        {
            var result = new Type[method.Parameters.Count];

            for (int i = 0; i < method.Parameters.Count; i++)
            {
                result[i] = method.Parameters[i].Type;
            }

            return result;
        }

        /// <summary>
        /// Picks the opcode that pushes a 32-bit integer: 0 for unary, 1 for client streaming, 2
        /// for server streaming and 3 for duplex. The other kinds follow the same grouping, so
        /// RequestMessage emits Ldc_I4_1.
        /// </summary>
        public static OpCode GetTypeOpCode(this OperationType type)
        {
            return type switch
            {
                OperationType.Unary => OpCodes.Ldc_I4_0,
                OperationType.ClientStreaming => OpCodes.Ldc_I4_1,
                OperationType.ServerStreaming => OpCodes.Ldc_I4_2,
                OperationType.DuplexStreaming => OpCodes.Ldc_I4_3,
                OperationType.Notify => OpCodes.Ldc_I4_2,
                OperationType.ResponseMessage => OpCodes.Ldc_I4_2,
                OperationType.RequestMessage => OpCodes.Ldc_I4_1,
                OperationType.Feedback => OpCodes.Ldc_I4_3,
                OperationType.DuplexMessage => OpCodes.Ldc_I4_3,
                _ => throw new NotSupportedException(type.EnumToString()),
            };
        }

        public static bool IsWrapperResultType(this ServiceMethod method)
        {
            // True for any return type that is not a class, such as int or a struct. Interfaces
            // also count, since IsClass is false for them. It is also true for exactly the type in
            // ServiceTypes.ByteArrayType. A string return gives false.
            return !method.ReturnType.IsClass || method.ReturnType == ServiceTypes.ByteArrayType;
        }
    }
}
