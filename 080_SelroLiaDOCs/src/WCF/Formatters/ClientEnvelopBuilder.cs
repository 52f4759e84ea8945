/*
 * Emits at runtime a sealed public client class that implements the service interface. It derives
 * from ClientBase, or from DuplexClientBase when the interface has a callback interface, closed
 * over that interface. Each emitted method loads the base class's protected Channel and forwards
 * its own arguments, unchanged and in order, to the interface method with the same name. Build
 * stores each emitted method on its ServiceMethod as BuildMethod, SetupMethod or BuildAsyncMethod,
 * then calls CreateType in the shared dynamic assembly and returns the finished type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.RPC.Generator;
using static SelroLia.DOCs.RPC.Generator.ServiceTypes;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class ClientEnvelopBuilder
    {
        /// <summary>
        /// clientBaseType only feeds the generated class name, and the real base class comes from
        /// interfaceInfo. CreateType fails unless the three S_ methods and the per-operation
        /// forwards together implement every member of the interface with a matching name and
        /// signature.
        /// </summary>
        public static Type Build(Type clientBaseType, List<ServiceMethod> methods, ServiceInterfaceInfo interfaceInfo)
        {
            var isDuplex = interfaceInfo.CallbackInterfaceType != null;
            var clientType = (isDuplex ? ClientBuilderTypes.DuplexClientBaseType : ClientBuilderTypes.ClientBaseType).MakeGenericType(interfaceInfo.InterfaceType);
            // Channel is a protected property of the WCF client base, hence NonPublic. Its getter
            // returns the interface-typed channel that every forward calls into.
            var getMethod = clientType.GetMethod("get_Channel", BindingFlags.Instance | BindingFlags.NonPublic);

            var name = BuilderHelper.CreateClassName("SelroLia.DOCs.WCF.Service", clientBaseType, "Envelop");
            var builder = DynamicAssemblyHolder.Builder.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, clientType);
            builder.AddInterfaceImplementation(interfaceInfo.InterfaceType);

            var ctorTypes = isDuplex ? ClientBuilderTypes.DuplexClientCtorTypes : ClientBuilderTypes.ClientCtorTypes;
            var ctorNames = isDuplex ? ClientBuilderTypes.DuplexClientCtorNames : ClientBuilderTypes.ClientCtorNames;
            // FamANDAssem combined with Family gives the same bits as Public, so this constructor
            // is public.
            var ctorBuilder = builder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.HasThis, ctorTypes);
            BuilderHelper.DefineParameterNames(ctorBuilder, ctorNames);
            var ilctor = ctorBuilder.GetILGenerator();
            // Loads this, then the first two arguments. For duplex these are (context, binding),
            // and Ldarg_3 adds remoteAddress before the base call.
            ilctor.Emit(OpCodes.Ldarg_0);
            ilctor.Emit(OpCodes.Ldarg_1);
            ilctor.Emit(OpCodes.Ldarg_2);
            if (isDuplex)
            {
                // Matches the base constructor by exact parameter types in order. First throws if
                // the base class has no such non-public constructor.
                var baseCtor = clientType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic).First(c =>
                {
                    var ps = c.GetParameters();
                    return ps.Length == 3 && ps[0].ParameterType == ClientBuilderTypes.DuplexClientCtorTypes[0] && ps[1].ParameterType == ClientBuilderTypes.DuplexClientCtorTypes[1] && ps[2].ParameterType == ClientBuilderTypes.DuplexClientCtorTypes[2];
                });
                ilctor.Emit(OpCodes.Ldarg_3);
                ilctor.Emit(OpCodes.Call, baseCtor);
            }
            else
            {
                var baseCtor = clientType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic).First(c =>
                {
                    var ps = c.GetParameters();
                    return ps.Length == 2 && ps[0].ParameterType == ClientBuilderTypes.ClientCtorTypes[0] && ps[1].ParameterType == ClientBuilderTypes.ClientCtorTypes[1];
                });
                ilctor.Emit(OpCodes.Call, baseCtor);
            }

            ilctor.Emit(OpCodes.Ret);

            // Public access with Final, Virtual and VtableLayoutMask, which is the NewSlot bit,
            // makes a sealed method in a new vtable slot. The runtime accepts that as the
            // implementation of the same-named interface method.
            var isAliveBuilder = builder.DefineMethod("S_IsAlive", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask, BoolType, Type.EmptyTypes);
            var ileng = isAliveBuilder.GetILGenerator();
            ileng.Emit(OpCodes.Ldarg_0);
            // The base getter is called directly on this. The interface method is then invoked
            // with Callvirt on the channel it returns.
            ileng.Emit(OpCodes.Call, getMethod);
            ileng.Emit(OpCodes.Callvirt, interfaceInfo.InterfaceType.GetMethod("S_IsAlive"));
            ileng.Emit(OpCodes.Ret);

            var isAliveAsyncBuilder = builder.DefineMethod("S_IsAliveAsync", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask, TaskBoolType, Type.EmptyTypes);
            var isaileng = isAliveAsyncBuilder.GetILGenerator();
            isaileng.Emit(OpCodes.Ldarg_0);
            isaileng.Emit(OpCodes.Call, getMethod);
            isaileng.Emit(OpCodes.Callvirt, interfaceInfo.InterfaceType.GetMethod("S_IsAliveAsync"));
            isaileng.Emit(OpCodes.Ret);

            // A null return type declares void, and the single Guid argument is passed straight
            // through to the channel.
            var cancelRequestBuilder = builder.DefineMethod("S_CancelRequest", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask, null, GuidTypes);
            BuilderHelper.DefineParameterName(cancelRequestBuilder, WcfServiceTypes.RequestIdName);
            var creng = cancelRequestBuilder.GetILGenerator();
            creng.Emit(OpCodes.Ldarg_0);
            creng.Emit(OpCodes.Call, getMethod);
            creng.Emit(OpCodes.Ldarg_1);
            creng.Emit(OpCodes.Callvirt, interfaceInfo.InterfaceType.GetMethod("S_CancelRequest"));
            creng.Emit(OpCodes.Ret);

            // Operation kinds without a case here get no emitted method, and their Build
            // properties keep their previous values.
            foreach (var method in methods)
            {
                switch (method.Type)
                {
                    case OperationType.Unary:
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.GetName(), method.GetOutputType(), method.GetParameterTypesWithFirst(WcfServiceTypes.DataType), method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        break;
                    case OperationType.ClientStreaming:
                        // Client streaming emits three forwards. Name_Request returns void and
                        // takes the data-part parameters. Name and NameAsync take the fixed
                        // request parameters, one returning the service's type and the other its
                        // task form.
                        method.SetupMethod = BuildMethod(builder, interfaceInfo, getMethod, method.Name + "_Request", VoidType, method.GetDataPartParameters(), WcfServiceTypes.ResponseNames);
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.Name, method.ReturnType, WcfServiceTypes.RequestTypes, WcfServiceTypes.RequestNames);
                        method.BuildAsyncMethod = BuildMethod(builder, interfaceInfo, getMethod, method.Name + "Async", method.GetTaskReturnType(), WcfServiceTypes.RequestTypes, WcfServiceTypes.RequestNames);
                        break;
                    case OperationType.ServerStreaming:
                        // Server-streaming forwards return IntType, or TaskIntType when async, in
                        // place of the service's declared return type.
                        var serverStreamingReturnType = method.IsAsync ? TaskIntType : IntType;
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.GetName(), serverStreamingReturnType, method.GetParameterTypesWithFirst(WcfServiceTypes.DataType), method.GetParameterNamesWithFirst(WcfServiceTypes.DataName));
                        break;
                    case OperationType.DuplexStreaming:
                        // Duplex streaming follows client streaming, except that both request
                        // forms return IntType or TaskIntType.
                        method.SetupMethod = BuildMethod(builder, interfaceInfo, getMethod, method.Name + "_Request", VoidType, method.GetDataPartParameters(), WcfServiceTypes.ResponseNames);
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.Name, IntType, WcfServiceTypes.RequestTypes, WcfServiceTypes.RequestNames);
                        method.BuildAsyncMethod = BuildMethod(builder, interfaceInfo, getMethod, method.Name + "Async", TaskIntType, WcfServiceTypes.RequestTypes, WcfServiceTypes.RequestNames);
                        break;
                    case OperationType.RequestMessage:
                        // The message kinds only change which return and parameter types are
                        // declared. Every one of them still forwards to the interface method of
                        // the same name.
                        var requestMessageReturnType = method.IsAsync ? method.GetTaskDataMessageReturnType() : method.GetDataMessageReturnType();
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.GetName(), requestMessageReturnType, method.GetStreamMessageParameterTypes(), WcfServiceTypes.MessageNames);
                        break;
                    case OperationType.ResponseMessage:
                        var responseMessageReturnType = method.IsAsync ? method.GetTaskStreamMessageReturnType() : method.GetStreamMessageReturnType();
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.GetName(), responseMessageReturnType, method.GetDataMessageParameterTypes(), WcfServiceTypes.MessageNames);
                        break;
                    case OperationType.DuplexMessage:
                        var duplexMessageReturnType = method.IsAsync ? method.GetTaskStreamMessageReturnType() : method.GetStreamMessageReturnType();
                        method.BuildMethod = BuildMethod(builder, interfaceInfo, getMethod, method.GetName(), duplexMessageReturnType, method.GetStreamMessageParameterTypes(), WcfServiceTypes.MessageNames);
                        break;
                }
            }

            return builder.CreateType();
        }

        /// <summary>
        /// parameterNames pairs by index with parameterTypes. GetMethod finds the target by name
        /// alone, so an overloaded interface name throws AmbiguousMatchException. The declared
        /// types must also match that target's signature, or the forwarding call is not valid. The
        /// MethodBuilder is returned so callers can keep it.
        /// </summary>
        private static MethodInfo BuildMethod(TypeBuilder builder, ServiceInterfaceInfo interfaceInfo, MethodInfo channelGetMethod, string name, Type returnType, Type[] parameterTypes, params String[] parameterNames)
        {
            var methodBuilder = builder.DefineMethod(name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask, returnType, parameterTypes);
            BuilderHelper.DefineParameterNames(methodBuilder, parameterNames);
            var ileng = methodBuilder.GetILGenerator();
            ileng.Emit(OpCodes.Ldarg_0);
            ileng.Emit(OpCodes.Call, channelGetMethod);
            // Argument 0 is this, already used by the channel getter, so service arguments start
            // at 1. For example, three parameter types emit loads of arguments 1, 2 and 3 in that
            // order.
            for (var i = 1; i <= parameterTypes.Length; i++)
            {
                ileng.EmitLdarg(i);
            }
            ileng.Emit(OpCodes.Callvirt, interfaceInfo.InterfaceType.GetMethod(name));
            ileng.Emit(OpCodes.Ret);

            return methodBuilder;
        }
    }
}
