/*
 * Emits IL bodies for generated client methods onto a TypeBuilder, with one builder for each call
 * shape: unary, client, server and duplex streaming, and request, response and duplex message
 * calls. Every body follows the same order. It loads the CallHandler from the client's settings
 * and wraps coreMethod in a delegate bound to the client instance. It then pushes the method's own
 * arguments, calls a ClientCallBuilder preparation method with the client and the method name, and
 * callvirts the CallHandler method chosen by the matching CallHandlerExtensions selector,
 * returning its result. The pushed values must match that handler's signature in count and order;
 * a mismatch shows up only when the generated method runs.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

using SelroLia.DOCs.Common.DynamicAssembly;

namespace SelroLia.DOCs.RPC.Generator
{
    public static class ClientHandlerBuilder
    { 
        public static void BuildUnaryMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
            Type returnType, Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.GetName(),
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);

            method.DefineParameterNames(serviceMethod.GetParameterNames());
            // DefineParameter positions start at 1, with 0 for the return value, so
            // parameterTypes.Length is the last parameter, which is named context and marked
            // optional.
            method.DefineParameter(parameterTypes.Length, ParameterAttributes.Optional, "context");
            var il = method.GetILGenerator();

            // The handler instance is pushed first because it is the receiver of the final
            // callvirt. Settings is reached with a non-virtual call on the client instance.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            // Together with newobj, ldftn builds a delegate bound to this and targeting
            // coreMethod. The delegate constructor takes the target object before the function
            // pointer, so this is pushed first.
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildUnaryFuncClientCtor());

            // Argument 0 is the client itself, so indexes 1 to Count + 1 push every service
            // parameter and then the context. With two parameters this loads arguments 1, 2 and 3.
            for (var i = 1; i <= serviceMethod.Parameters.Count + 1; ++i)
            {
                il.EmitLdarg(i);
            }

            il.Emit(OpCodes.Ldarg_0);
            // The client and method name go on top of the pushed arguments for Prepare. Its result
            // completes the argument list that the handler method consumes.
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_Prepare_Method);
            // The selected overload is closed over the same parameter and return types as the
            // emitted signature, so the callvirt matches the stack.
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerContext());
            il.Emit(OpCodes.Ret);
        }

        public static void BuildClientStreamingMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
            Type returnType, Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.Name,
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);

            // Client-streaming methods take only the context, at position 1, so the ldarg_1 below
            // is the whole argument list.
            method.DefineParameter(1, ParameterAttributes.Optional, "context");
            var il = method.GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildClientStreamFuncClientCtor());

            // context arg
            il.Emit(OpCodes.Ldarg_1);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            // The streaming shapes use PrepareInitiate instead of Prepare, and the handler is the
            // key 0 Func overload closed over the streaming call type.
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_PrepareInitiate_Method);
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerClientStreamContext());
            il.Emit(OpCodes.Ret);
        }

        public static void BuildServerStreamingMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
            Type returnType, Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.GetName(),
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);

            method.DefineParameterNames(serviceMethod.GetParameterNames());
            // The layout is the same as the unary builder. The differences are the delegate
            // constructor, PrepareInitiate, and a handler closed over a ResponseReader of the
            // return type.
            method.DefineParameter(parameterTypes.Length, ParameterAttributes.Optional, "context");
            var il = method.GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildServerStreamFuncClientCtor());

            for (var i = 1; i <= serviceMethod.Parameters.Count + 1; ++i)
            {
                il.EmitLdarg(i);
            }

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_PrepareInitiate_Method);
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerServerStreamContext());
            il.Emit(OpCodes.Ret);
        }

        public static void BuildDuplexStreamingMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
           Type returnType, Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.Name,
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);

            // The layout is the same as client streaming, with the context as the only parameter.
            // The delegate constructor and the handler come from the duplex-streaming helpers.
            method.DefineParameter(1, ParameterAttributes.Optional, "context");

            var il = method.GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildDuplexStreamFuncClientCtor());

            // context arg
            il.Emit(OpCodes.Ldarg_1);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_PrepareInitiate_Method);
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerDuplexStreamContext());
            il.Emit(OpCodes.Ret);
        }

        public static void BuildRequestMessageMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
            Type returnType,
            Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.GetName(),
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);

            // The last name from GetRequestMessageNames is defined as the optional parameter.
            method.DefineParameterNamesWithLastOptional(serviceMethod.GetRequestMessageNames());

            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildRequestMessageFuncClientCtor());

            il.Emit(OpCodes.Ldarg_1); // message

            il.Emit(OpCodes.Ldarg_2); // stream

            // Parameters.Count + 2 arguments are pushed, two without a service parameter and three
            // with one. This matches the selector's key of Count + 1 plus the trailing context.
            if (serviceMethod.Parameters.Count > 0)
            {
                il.Emit(OpCodes.Ldarg_3);
            }

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_Prepare_Method);
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerRequestMessageContext());

            // Returns whatever the CallHandler method produced, unchanged.
            il.Emit(OpCodes.Ret);
        }

        public static void BuildResponseMessageMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
            Type returnType,
            Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.GetName(),
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);

            method.DefineParameterNamesWithLastOptional(serviceMethod.GetResponseMessageNames());
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildResponseMessageFuncClientCtor());

            il.Emit(OpCodes.Ldarg_1);

            // Response messages have no extra Stream argument, so one argument is pushed without a
            // service parameter and two with one.
            if (serviceMethod.Parameters.Count > 0)
            {
                il.Emit(OpCodes.Ldarg_2);
            }

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_Prepare_Method);
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerResponseMessageContext());

            il.Emit(OpCodes.Ret);
        }

        public static void BuildDuplexMessageMethod(TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo coreMethod,
            Type returnType,
            Type[] parameterTypes)
        {
            var method = builder.DefineMethod(serviceMethod.GetName(),
                MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig, returnType,
                parameterTypes);
            // The request-message names and argument layout are reused; only the delegate
            // constructor and the handler selector differ.
            method.DefineParameterNamesWithLastOptional(serviceMethod.GetRequestMessageNames());

            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, ServiceTypes.ServiceClientSettings_Settings_Property);
            il.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_CallHandler_Property);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldftn, coreMethod);

            il.Emit(OpCodes.Newobj, serviceMethod.BuildDuplexMessageFuncClientCtor());
            il.Emit(OpCodes.Ldarg_1); // message
            il.Emit(OpCodes.Ldarg_2); // stream

            // As for request messages, the third argument exists only when the service method has
            // a parameter.
            if (serviceMethod.Parameters.Count > 0)
            {
                il.Emit(OpCodes.Ldarg_3);
            }

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, serviceMethod.Name);
            il.Emit(OpCodes.Call, ServiceTypes.ClientCallBuilder_Prepare_Method);
            il.Emit(OpCodes.Callvirt, serviceMethod.GetCallHandlerDuplexMessageContext());

            il.Emit(OpCodes.Ret);
        }
    }
}
