/*
 * Emits the WCF contract interface a client uses, plus a callback contract when needed, from a
 * list of service methods. GetInterface names the interface from the service's namespace and name.
 * It builds the callback interface first when any method needs one, then the main interface that
 * refers to it, and returns both in a ServiceInterfaceInfo. Each operation type maps to a fixed
 * set of members: sync, async or one-way calls, a separate request member for client-side
 * streaming, or stream and data message signatures for message operations.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

using BuilderHelper = SelroLia.DOCs.Common.DynamicAssembly.BuilderHelper;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class ClientInterfaceBuilder
    {
        public static ServiceInterfaceInfo GetInterface(ServiceInfo info, List<ServiceMethod> methods)
        {
            // For namespace My.Services and name Calc this gives My.Services.ICalcClient; the
            // Create helpers then combine it with a suffix to form the final type name.
            string typeName = info.Namespace + ".I" + info.Name + "Client";
            // The callback type must exist before the main interface, whose service contract names
            // it. It stays null unless some method is ServerStreaming, DuplexStreaming or Notify.
            Type callbackInterfaceType = InterfaceBuilder.HasCallback(methods) ? BuildCallbackInterface(typeName, methods) : null;
            Type interfaceType = BuildInterface(info, typeName, callbackInterfaceType, methods);
            return new ServiceInterfaceInfo(info, interfaceType, callbackInterfaceType);
        }


        private static Type BuildCallbackInterface(string typeName, List<ServiceMethod> methods)
        {
            // Callback members take the method's return types as their parameters, since in a WCF
            // duplex contract the service calls them on the client.
            TypeBuilder builder = InterfaceBuilder.CreateCallback(typeName, "ClientCallback");

            foreach(ServiceMethod method in methods)
            {
                // Operation types without a case here add no callback member.
                switch(method.Type)
                {
                    // Only async streaming methods get a callback member, which is one-way and
                    // carries the data part of the return under the callback response names; sync
                    // ones add nothing.
                    case OperationType.ServerStreaming:
                    case OperationType.DuplexStreaming:
                        if(method.IsAsync)
                        {
                            InterfaceBuilder.BuildOneWayOperationMethod(
                                builder,
                                method.Name,
                                null,
                                method.GetDataPartReturn(),
                                WcfServiceTypes.CallbackResponseNames);
                        }
                        break;

                    case OperationType.Notify:
                        // Void Notify methods pass no parameter names and others name their one
                        // parameter data. Either way the member is one-way, and its null return
                        // type makes it void.
                        if(method.IsVoidReturnType)
                        {
                            InterfaceBuilder.BuildOneWayOperationMethod(
                                builder,
                                method.Name,
                                null,
                                method.GetReturnTypes(),
                                Array.Empty<string>());
                        }
                        else
                        {
                            InterfaceBuilder.BuildOneWayOperationMethod(
                                builder,
                                method.Name,
                                null,
                                method.GetReturnTypes(),
                                new string[] { "data" });
                        }
                        break;

                    // Feedback becomes a two-way callback returning the task parameter type. This
                    // case runs only if the callback interface is built at all, and Feedback alone
                    // does not trigger that because HasCallback does not list it.
                    case OperationType.Feedback:
                        InterfaceBuilder.BuildOperationMethod(
                            builder,
                            method.Name,
                            method.GetTaskParameterType(),
                            method.GetReturnTypes(),
                            new string[] { "data" });
                        break;
                }
            }

            return builder.CreateType();
        }


        private static Type BuildInterface(ServiceInfo info, string typeName, Type callbackInterfaceType, List<ServiceMethod> methods)
        {
            // Create also adds the one-way S_CancelRequest operation, so every client interface
            // starts with it.
            TypeBuilder builder = InterfaceBuilder.Create(info, typeName, "Client", callbackInterfaceType);

            // -- system operations
            InterfaceBuilder.BuildOperationMethod(
                builder,
                "S_IsAlive",
                ServiceTypes.BoolType,
                Type.EmptyTypes,
                Array.Empty<string>());

            // The async variant is emitted as S_IsAliveAsync with the operation name S_IsAlive, so
            // both members map to one service operation.
            InterfaceBuilder.BuildOperationAsyncMethod(
                builder,
                "S_IsAlive",
                ServiceTypes.TaskBoolType,
                Type.EmptyTypes,
                Array.Empty<string>());

            // Types with no case here, such as Notify and Feedback, add nothing to the main
            // interface and appear only on the callback.
            foreach(ServiceMethod method in methods)
            {
                switch(method.Type)
                {
                    // A unary method becomes exactly one member: one-way when marked so, keeping
                    // its declared return type; otherwise async with the task return type;
                    // otherwise plain sync. All three take the WCF data parameter first, followed
                    // by the method's own parameters.
                    case OperationType.Unary:
                        if(method.IsOneWay)
                        {
                            InterfaceBuilder.BuildOneWayOperationMethod(
                                builder,
                                method.Name,
                                method.ReturnType,
                                method.GetParameterTypesWithFirst(WcfServiceTypes.DataType),
                                method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        }
                        else if(method.IsAsync)
                        {
                            InterfaceBuilder.BuildOperationAsyncMethod(
                                builder,
                                method.Name,
                                method.GetTaskReturnType(),
                                method.GetParameterTypesWithFirst(WcfServiceTypes.DataType),
                                method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        }
                        else
                        {
                            InterfaceBuilder.BuildOperationMethod(
                                builder,
                                method.Name,
                                method.ReturnType,
                                method.GetParameterTypesWithFirst(WcfServiceTypes.DataType),
                                method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        }
                        break;

                    // Client streaming splits into a one-way Name_Request member that sends the
                    // data parts, plus sync and async Name members that take the fixed request
                    // types and return the method's result.
                    case OperationType.ClientStreaming:
                        InterfaceBuilder.BuildOneWayOperationMethod(
                            builder,
                            method.Name + "_Request",
                            ServiceTypes.VoidType,
                            method.GetDataPartParameters(),
                            WcfServiceTypes.ResponseNames);

                        InterfaceBuilder.BuildOperationMethod(
                            builder,
                            method.Name,
                            method.ReturnType,
                            WcfServiceTypes.RequestTypes,
                            WcfServiceTypes.RequestNames);

                        InterfaceBuilder.BuildOperationAsyncMethod(
                            builder,
                            method.Name,
                            method.GetTaskReturnType(),
                            WcfServiceTypes.RequestTypes,
                            WcfServiceTypes.RequestNames);
                        break;

                    // Server streaming returns int, or Task<int> when async, instead of the
                    // declared return type. For async methods the data parts of the return come
                    // back through the same-named callback member.
                    case OperationType.ServerStreaming:
                        if(method.IsAsync)
                        {
                            InterfaceBuilder.BuildOperationAsyncMethod(
                                builder,
                                method.Name,
                                ServiceTypes.TaskIntType,
                                method.GetParameterTypesWithFirst(WcfServiceTypes.DataType),
                                method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        }
                        else
                        {
                            InterfaceBuilder.BuildOperationMethod(
                                builder,
                                method.Name,
                                ServiceTypes.IntType,
                                method.GetParameterTypesWithFirst(WcfServiceTypes.DataType),
                                method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        }
                        break;

                    // Duplex streaming has a one-way Name_Request member for outgoing data parts
                    // and sync and async Name members returning int. For async methods the
                    // returned data parts arrive on the callback.
                    case OperationType.DuplexStreaming:
                        InterfaceBuilder.BuildOneWayOperationMethod(
                            builder,
                            method.Name + "_Request",
                            ServiceTypes.VoidType,
                            method.GetDataPartParameters(),
                            WcfServiceTypes.ResponseNames);

                        InterfaceBuilder.BuildOperationMethod(
                            builder,
                            method.Name,
                            ServiceTypes.IntType,
                            WcfServiceTypes.RequestTypes,
                            WcfServiceTypes.RequestNames);

                        InterfaceBuilder.BuildOperationAsyncMethod(
                            builder,
                            method.Name,
                            ServiceTypes.TaskIntType,
                            WcfServiceTypes.RequestTypes,
                            WcfServiceTypes.RequestNames);
                        break;

                    // Message operations differ only in which side uses stream message types.
                    // RequestMessage takes stream parameters and returns a data message,
                    // ResponseMessage does the reverse, and DuplexMessage streams both; all use
                    // the message parameter names.
                    case OperationType.RequestMessage:
                        if(method.IsAsync)
                        {
                            InterfaceBuilder.BuildOperationAsyncMethod(
                                builder,
                                method.Name,
                                method.GetTaskDataMessageReturnType(),
                                method.GetStreamMessageParameterTypes(),
                                WcfServiceTypes.MessageNames);
                        }
                        else
                        {
                            InterfaceBuilder.BuildOperationMethod(
                                builder,
                                method.Name,
                                method.GetDataMessageReturnType(),
                                method.GetStreamMessageParameterTypes(),
                                WcfServiceTypes.MessageNames);
                        }
                        break;

                    case OperationType.ResponseMessage:
                        if(method.IsAsync)
                        {
                            InterfaceBuilder.BuildOperationAsyncMethod(
                                builder,
                                method.Name,
                                method.GetTaskStreamMessageReturnType(),
                                method.GetDataMessageParameterTypes(),
                                WcfServiceTypes.MessageNames);
                        }
                        else
                        {
                            InterfaceBuilder.BuildOperationMethod(
                                builder,
                                method.Name,
                                method.GetStreamMessageReturnType(),
                                method.GetDataMessageParameterTypes(),
                                WcfServiceTypes.MessageNames);
                        }
                        break;

                    case OperationType.DuplexMessage:
                        if(method.IsAsync)
                        {
                            InterfaceBuilder.BuildOperationAsyncMethod(
                                builder,
                                method.Name,
                                method.GetTaskStreamMessageReturnType(),
                                method.GetStreamMessageParameterTypes(),
                                WcfServiceTypes.MessageNames);
                        }
                        else
                        {
                            InterfaceBuilder.BuildOperationMethod(
                                builder,
                                method.Name,
                                method.GetStreamMessageReturnType(),
                                method.GetStreamMessageParameterTypes(),
                                WcfServiceTypes.MessageNames);
                        }
                        break;
                }
            }

            // CreateType finalizes the interface, so every member must be added before this call.
            return builder.CreateType();
        }
    }
}
