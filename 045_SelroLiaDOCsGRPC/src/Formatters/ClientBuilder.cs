/*
 * Generates, at run time, a sealed client class that derives from a given client base type and
 * forwards each operation in the method list to an envelope instance held in a private field.
 * Build walks the list and, for most operation kinds, emits a private core method that loads
 * _nativeClient and calls the operation's BuildMethod. It then hands that method and its signature
 * to ClientHandlerBuilder to produce the public member. Notify and Feedback operations instead get
 * parameterless Read methods, whose MethodInfo is stored on the ServiceMethod.
 * BuildClientSystemMembers runs last and reads those stored methods to fill S_ReadNotify, then
 * emits the Channel property, the envelope and storage accessors, and the constructor that creates
 * _nativeClient and _channel.
 */
#pragma warning disable SA1636
#pragma warning disable SA1629
#pragma warning disable SA1623
#pragma warning disable S103
#pragma warning disable S125
#pragma warning disable S127
#pragma warning disable SA1615
#pragma warning disable SA1627
#pragma warning disable CA1502
#pragma warning disable S1066
#pragma warning disable S4136 // Function overloads should be grouped together

namespace SelroLia.DOCs.GRPC.Formatters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using Common.DynamicAssembly;
    using Common.Extensions;
    using RPC.Generator;

    /// <summary>
    /// Holds no state; every type it emits is defined through the shared
    /// DynamicAssemblyHolder.Builder.
    /// </summary>
    internal static class ClientBuilder
    {
        /// <summary>
        /// Returns the baked client type, named by BuilderHelper.CreateClassName from the
        /// namespace, the base type and the "Client" suffix. Operations are emitted in list order.
        /// An OperationType not handled below throws NotSupportedException carrying the enum's
        /// text, and the partly defined TypeBuilder is never finished.
        /// </summary>
        public static Type Build(Type clientBaseType, Type envelopType, List<ServiceMethod> methods)
        {
            var clientTypeName = BuilderHelper.CreateClassName(
                "SelroLia.DOCs.GRPC.Service", clientBaseType, "Client");
            // The base type is clientBaseType, so the emitted constructor can chain to its
            // non-public constructor and use its static Info getter.
            var builder = DynamicAssemblyHolder.Builder.DefineType(
                clientTypeName,
                TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed |
                TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit,
                clientBaseType);
            builder.AddInterfaceImplementation(ClientBuilderTypes.IGrpcClientType);

            // Init-only, so it can only be assigned inside the emitted constructor. Every core
            // method and Read method loads it as the receiver of the forwarded call.
            var nativeClientField = builder.DefineField("_nativeClient", envelopType,
                FieldAttributes.Private | FieldAttributes.InitOnly);
            // The channel type is closed over the envelope type. Its first public constructor is
            // used in the emitted constructor to build _channel from this, Info and _nativeClient.
            var channelType = ClientBuilderTypes.GrpcClientChannelType.MakeGenericType(envelopType);
            var channelField = builder.DefineField("_channel", channelType,
                FieldAttributes.Private | FieldAttributes.InitOnly);

            // Each streaming, unary or message case first emits a private core forwarder. The
            // public handler from ClientHandlerBuilder is then given that forwarder plus the exact
            // return and parameter types it was defined with, so both signatures agree.
            foreach (var method in methods)
            {
                switch (method.Type)
                {
                    case OperationType.Unary:
                    {
                        var (coreMethod, returnType, types) = BuildClientUnaryCoreMethod(builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildUnaryMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    case OperationType.ClientStreaming:
                    {
                        var (coreMethod, returnType, types) = BuildClientStreamingCoreMethod(
                            builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildClientStreamingMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    case OperationType.ServerStreaming:
                    {
                        var (coreMethod, returnType, types) = BuildServerStreamingCoreMethod(
                            builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildServerStreamingMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    case OperationType.DuplexStreaming:
                    {
                        var (coreMethod, returnType, types) = BuildDuplexStreamingCoreMethod(builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildDuplexStreamingMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    // Notify and Feedback get no public handler here. The emitted Read method is
                    // kept in SetupMethod so that S_ReadNotify can call it later.
                    case OperationType.Notify:
                    {
                        method.SetupMethod = BuildClientNotifyMethod(builder, method, nativeClientField);
                        break;
                    }

                    case OperationType.Feedback:
                    {
                        method.SetupMethod = BuildClientFeedbackMethod(builder, method, nativeClientField);
                        break;
                    }

                    case OperationType.RequestMessage:
                    {
                        var (coreMethod, returnType, types) = BuildRequestMessageCoreMethod(builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildRequestMessageMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    case OperationType.ResponseMessage:
                    {
                        var (coreMethod, returnType, types) = BuildResponseMessageCoreMethod(builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildResponseMessageMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    case OperationType.DuplexMessage:
                    {
                        var (coreMethod, returnType, types) = BuildDuplexMessageCoreMethod(builder, method, nativeClientField);
                        ClientHandlerBuilder.BuildDuplexMessageMethod(builder, method, coreMethod, returnType, types);
                        break;
                    }

                    default:
                    {
                        throw new NotSupportedException(method.Type.EnumToString());
                    }
                }
            }

            // Must run after the loop, because S_ReadNotify emits calls to each Notify or Feedback
            // SetupMethod, and those are only assigned above.
            BuildClientSystemMembers(builder, clientBaseType, envelopType, methods, nativeClientField, channelType, channelField);
            // CreateType bakes the type; no member can be added to the builder after this call.
            return builder.CreateType();
        }

        /// <summary>
        /// Emits the members every generated client has regardless of its operations: the Channel
        /// property, the envelope and storage accessors, S_ReadNotify and the constructor. They all
        /// use the fields Build defined, so those field builders are passed in rather than
        /// redefined.
        /// </summary>
        private static void BuildClientSystemMembers(
            TypeBuilder builder, Type clientBaseType, Type envelopType, List<ServiceMethod> methods,
            FieldBuilder nativeClientField, Type channelType, FieldBuilder channelField)
        {
            var serviceInfo = ServiceTypes.GetServiceInfo(clientBaseType);
            // Looked up by name on the base type. It is emitted with Call and no receiver loaded,
            // both for Info.Name and when building _channel.
            var createServiceInfoMethod = clientBaseType.GetMethod("get_Info");

            #region Channel (Instance, Property)

            var grpcClientType = ClientEnvelopBuildCache.GrpcClientType.MakeGenericType(envelopType);
            // Public, virtual and final, so it can fill an interface slot while staying
            // non-overridable. Its declared return type is ServiceTypes.ClientChannelType, not the
            // closed channel type of the field it returns.
            var channelGetter = builder.DefineMethod(
                "get_Channel",
                MethodAttributes.Public | MethodAttributes.Virtual |
                MethodAttributes.Final | MethodAttributes.HideBySig,
                ServiceTypes.ClientChannelType, Type.EmptyTypes);

            var ch = channelGetter.GetILGenerator();
            ch.Emit(OpCodes.Ldarg_0);
            ch.Emit(OpCodes.Ldfld, channelField);
            ch.Emit(OpCodes.Ret);

            // Only a getter is attached; _channel is init-only and set once in the constructor.
            builder.DefineProperty("Channel",
                PropertyAttributes.None, ServiceTypes.ClientChannelType, Type.EmptyTypes
            ).SetGetMethod(channelGetter);

            #endregion

            #region Envelop, Storage (Instance, Field)

            // Envelop S_GetEnvelope() => _nativeClient.S_GetEnvelope();
            var getEnvelopeMethod = builder.DefineMethod(
                "S_GetEnvelope",
                MethodAttributes.Public | MethodAttributes.Virtual |
                MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask,
                ClientBuilderTypes.GrpcClientEnvelopeType, Type.EmptyTypes);

            // The method above is declared with VtableLayoutMask, whose value equals NewSlot, so
            // it takes a fresh vtable slot instead of overriding a base member of the same name.
            // Its body returns whatever the envelope's own S_GetEnvelope returns.
            var ge = getEnvelopeMethod.GetILGenerator();
            ge.Emit(OpCodes.Ldarg_0);
            ge.Emit(OpCodes.Ldfld, nativeClientField);
            ge.Emit(OpCodes.Callvirt, envelopType.GetMethod("S_GetEnvelope"));
            ge.Emit(OpCodes.Ret);

            // Storage S_GetStorage() => _nativeClient.S_GetStorage();
            var getStorageMethod = builder.DefineMethod(
                "S_GetStorage",
                MethodAttributes.Public | MethodAttributes.Virtual |
                MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask,
                ClientBuilderTypes.GrpcMarshallerStorageType, Type.EmptyTypes);

            // Same forwarding pattern and NewSlot layout as S_GetEnvelope, delegating to the
            // envelope's S_GetStorage.
            var gs = getStorageMethod.GetILGenerator();
            gs.Emit(OpCodes.Ldarg_0);
            gs.Emit(OpCodes.Ldfld, nativeClientField);
            gs.Emit(OpCodes.Callvirt, envelopType.GetMethod("S_GetStorage"));
            gs.Emit(OpCodes.Ret);

            // void S_ReadNotify(List<INotifyArgs> args)
            // {
            //     args.Add(..);
            // }
            var readNotifyMethod = builder.DefineMethod("S_ReadNotify",
                MethodAttributes.Public | MethodAttributes.HideBySig,
                null, GrpcServiceTypes.ListNotifyArgsTypes);
            // Names the single parameter so the generated signature reads S_ReadNotify(args).
            BuilderHelper.DefineParameterName(readNotifyMethod, "args");

            var rn = readNotifyMethod.GetILGenerator();
            // Only Notify and Feedback entries had SetupMethod assigned in Build, so this filter
            // keeps the call below from targeting an unset method.
            var notifyGetters = methods.Where(m => m.Type is OperationType.Notify or OperationType.Feedback);
            foreach (var method in notifyGetters)
            {
                // Per operation the stack becomes args, this; the call replaces this with the Read
                // method's INotifyArgs, and Add consumes both. For two notify operations the body
                // is two such Add sequences and then ret; with none it is only ret.
                rn.Emit(OpCodes.Ldarg_1);
                rn.Emit(OpCodes.Ldarg_0);
                rn.Emit(OpCodes.Call, method.SetupMethod);
                rn.Emit(OpCodes.Callvirt, GrpcServiceTypes.ListINotifyArgs_Add_Method);
            }

            rn.Emit(OpCodes.Ret);

            #endregion

            #region Constructor

            // Client(ClientSettings settings)
            // : base(settings)
            // {
            //     if (settings.NamedPipeMode)
            //         _nativeClient = new NativeClient(Info.Name, settings, S_ReadNotify, GrpcUtils.CreateNamedPipeChannel(settings));
            //     else _nativeClient = new NativeClient(Info.Name, settings, S_ReadNotify, GrpcUtils.CreateChannel(settings));
            //     _channel = new ClientChannel<NativeClient>(this, Info, _nativeClient);
            // }
            var ctor = builder.DefineConstructor(
                MethodAttributes.Public | MethodAttributes.HideBySig,
                CallingConventions.Standard, ServiceTypes.ClientSettingsArrayType);
            // Names the constructor's single parameter, whose type comes from
            // ServiceTypes.ClientSettingsArrayType.
            BuilderHelper.DefineParameterName(ctor, "settings");

            var clientCtor = ctor.GetILGenerator();

            // contructorLabel starts the named-pipe branch. endLabel is where both branches meet
            // to store the new envelope.
            var contructorLabel = clientCtor.DefineLabel();
            var endLabel = clientCtor.DefineLabel();

            // this..
            clientCtor.Emit(OpCodes.Ldarg_0);
            // Passes settings to the first non-public instance constructor the base type reports,
            // before any field of this class is assigned.
            clientCtor.Emit(OpCodes.Ldarg_1);
            clientCtor.Emit(OpCodes.Call, clientBaseType.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0]);
            // This this is pushed before the branch and stays under both branches as the target of
            // the Stfld at endLabel. Each branch must therefore leave exactly one new envelope
            // above it.
            clientCtor.Emit(OpCodes.Ldarg_0);

            clientCtor.Emit(OpCodes.Ldarg_1);
            clientCtor.Emit(OpCodes.Callvirt, ServiceTypes.ClientSettings_NamedPipeMode_Property);
            // A true NamedPipeMode jumps to the named-pipe branch; false falls through to the
            // regular channel path.
            clientCtor.Emit(OpCodes.Brtrue_S, contructorLabel);

            // .._nativeClient = new NativeClient(Info.Name, settings, S_ReadNotify, GrpcUtils.CreateChannel(settings));
            clientCtor.Emit(OpCodes.Call, createServiceInfoMethod);
            // Info.Name is the first envelope constructor argument. Because get_Info is called
            // with no receiver, the this pushed earlier stays in place beneath it.
            clientCtor.Emit(OpCodes.Callvirt, ServiceTypes.ServiceInfo_Name_Property);
            clientCtor.Emit(OpCodes.Ldarg_1);
            clientCtor.Emit(OpCodes.Ldarg_0);
            // Ldarg_0 then Ldftn creates an Action over List<INotifyArgs> bound to this instance's
            // S_ReadNotify, which is handed to the envelope as its third argument.
            clientCtor.Emit(OpCodes.Ldftn, readNotifyMethod);
            clientCtor.Emit(OpCodes.Newobj, GrpcServiceTypes.ActionListNotifyArgsCtor);
            clientCtor.Emit(OpCodes.Ldarg_1);
            clientCtor.Emit(OpCodes.Call, ClientBuilderTypes.GrpcUtils_CreateChannel_Method);
            // The stack now holds Name, settings, callback and the channel from
            // GrpcUtils.CreateChannel. The envelope constructor is resolved by
            // ClientBuilderTypes.ChannelTypes, whereas the named-pipe branch resolves it by
            // CallInvokerTypes.
            clientCtor.Emit(OpCodes.Newobj, envelopType.GetConstructor(ClientBuilderTypes.ChannelTypes));
            // Skips the named-pipe branch, so both paths reach endLabel with this and one envelope
            // on the stack.
            clientCtor.Emit(OpCodes.Br_S, endLabel);

            // .. nativeClient = new NativeClient(Info.Name, settings, S_ReadNotify, GrpcUtils.CreateNamedPipeChannel(settings));
            clientCtor.MarkLabel(contructorLabel);
            clientCtor.Emit(OpCodes.Call, createServiceInfoMethod);
            clientCtor.Emit(OpCodes.Callvirt, ServiceTypes.ServiceInfo_Name_Property);
            clientCtor.Emit(OpCodes.Ldarg_1);
            clientCtor.Emit(OpCodes.Ldarg_0);
            clientCtor.Emit(OpCodes.Ldftn, readNotifyMethod);
            clientCtor.Emit(OpCodes.Newobj, GrpcServiceTypes.ActionListNotifyArgsCtor);
            clientCtor.Emit(OpCodes.Ldarg_1);
            clientCtor.Emit(OpCodes.Call, ClientBuilderTypes.GrpcUtils_CreateNamedPipeChannel_Method);
            // Same argument sequence as the other branch, except the fourth argument comes from
            // GrpcUtils.CreateNamedPipeChannel.
            clientCtor.Emit(OpCodes.Newobj, envelopType.GetConstructor(ClientBuilderTypes.CallInvokerTypes));

            // _nativeClient = ...
            clientCtor.MarkLabel(endLabel);
            // Stores the envelope from whichever branch ran. This must happen before building
            // _channel, which reads _nativeClient back.
            clientCtor.Emit(OpCodes.Stfld, nativeClientField);

            // _channel = new ClientChannel<NativeClient>(this, Info, _nativeClient);
            clientCtor.Emit(OpCodes.Ldarg_0);
            // The stack is this (the store target), then this, Info and _nativeClient as the three
            // arguments to the channel type's first constructor.
            clientCtor.Emit(OpCodes.Ldarg_0);
            clientCtor.Emit(OpCodes.Call, createServiceInfoMethod);
            clientCtor.Emit(OpCodes.Ldarg_0);
            clientCtor.Emit(OpCodes.Ldfld, nativeClientField);
            clientCtor.Emit(OpCodes.Newobj, channelType.GetConstructors()[0]);
            clientCtor.Emit(OpCodes.Stfld, channelField);

            clientCtor.Emit(OpCodes.Ret);

            #endregion
        }

        /// <summary>
        /// Shared forwarder for unary and server-streaming operations. It defines a private method
        /// named by GetCoreName whose body passes every argument straight to BuildMethod on
        /// _nativeClient and returns the result unchanged. The supplied return type must therefore
        /// match what BuildMethod returns.
        /// </summary>
        private static MethodInfo BuildClientCoreMethod(TypeBuilder builder, ServiceMethod serviceMethod,
            FieldInfo nativeClientField, Type returnType, Type[] parameterTypes)
        {
            var methodBuilder = builder.DefineMethod(serviceMethod.GetCoreName(), MethodAttributes.Private | MethodAttributes.HideBySig, returnType, parameterTypes);
            // Parameter names are the operation's own names plus "context", matching the one extra
            // slot in parameterTypes.
            methodBuilder.DefineParameterNames(serviceMethod.GetParameterNames("context"));

            var methodIl = methodBuilder.GetILGenerator();

            methodIl.Emit(OpCodes.Ldarg_0);
            methodIl.Emit(OpCodes.Ldfld, nativeClientField);
            // Argument 0 is this, so the loop loads arguments 1 through Parameters.Count + 1,
            // which covers every declared parameter and the context. For an operation with two
            // parameters it loads arguments 1, 2 and 3.
            for (var i = 1; i <= serviceMethod.Parameters.Count + 1; i++)
            {
                methodIl.EmitLdarg(i);
            }

            methodIl.Emit(OpCodes.Callvirt, serviceMethod.BuildMethod);
            methodIl.Emit(OpCodes.Ret);
            return methodBuilder;
        }

        #region Unary

        /// <summary>
        /// One-way unary operations get a void core method; all others return the type from
        /// GetValueTaskReturnType. The parameter types are the operation's own plus the client call
        /// context type.
        /// </summary>
        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildClientUnaryCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            var parameterTypes = serviceMethod.GetParameterTypes(ServiceTypes.ClientCallContextType);
            var returnType = serviceMethod.IsOneWay
                ? ServiceTypes.VoidType
                : serviceMethod.GetValueTaskReturnType();
            return (BuildClientCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion

        #region Streaming

        /// <summary>
        /// Forwarder for streaming shapes whose signature is only the call context. The operation's
        /// declared parameters are not part of this method, and only argument 1 is passed to
        /// BuildMethod.
        /// </summary>
        private static MethodInfo BuildClientStreamingCoreMethod(TypeBuilder builder, ServiceMethod serviceMethod,
            FieldInfo nativeClientField, Type returnType, Type[] parameterTypes)
        {
            var methodBuilder = builder.DefineMethod(serviceMethod.GetCoreName(), MethodAttributes.Private | MethodAttributes.HideBySig, returnType, parameterTypes);
            // A single name is enough because the parameter list is just the context.
            methodBuilder.DefineParameterName("context");

            var methodIl = methodBuilder.GetILGenerator();

            methodIl.Emit(OpCodes.Ldarg_0);
            methodIl.Emit(OpCodes.Ldfld, nativeClientField);

            methodIl.Emit(OpCodes.Ldarg_1); // context
            methodIl.Emit(OpCodes.Callvirt, serviceMethod.BuildMethod);
            methodIl.Emit(OpCodes.Ret);
            return methodBuilder;
        }

        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildClientStreamingCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            var parameterTypes = ServiceTypes.ClientCallContextArrayType;
            // Parameters[0] supplies the request type, so a client-streaming operation must
            // declare at least one parameter. For example, a request parameter of type T with
            // return type R gives StreamingCallType closed over T and R.
            var returnType = ServiceTypes.StreamingCallType.MakeGenericType(serviceMethod.Parameters[0].Type, serviceMethod.ReturnType);
            return (BuildClientStreamingCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion

        #region ServerStreaming

        /// <summary>
        /// Unlike client streaming, the full parameter list is kept and forwarded through
        /// BuildClientCoreMethod. The return type is the response reader type from
        /// GetResponseReaderType.
        /// </summary>
        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildServerStreamingCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            var parameterTypes = serviceMethod.GetParameterTypes(ServiceTypes.ClientCallContextType);
            var returnType = serviceMethod.GetResponseReaderType();
            return (BuildClientCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion

        #region Duplex

        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildDuplexStreamingCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            var parameterTypes = ServiceTypes.ClientCallContextArrayType;
            // Built like client streaming, closing DuplexStreamingCallType over the first
            // parameter's type and the return type, and reusing the context-only forwarder.
            var returnType = ServiceTypes.DuplexStreamingCallType.MakeGenericType(serviceMethod.Parameters[0].Type, serviceMethod.ReturnType);
            return (BuildClientStreamingCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion

        #region Notify

        /// <summary>
        /// Emits a parameterless Read&lt;Name&gt; method returning INotifyArgs. It calls
        /// BuildMethod on _nativeClient with this and a delegate over serviceMethod.Method, and
        /// returns the result; S_ReadNotify adds that result to its list.
        /// </summary>
        private static MethodInfo BuildClientNotifyMethod(TypeBuilder builder, ServiceMethod serviceMethod,
            FieldInfo nativeClientField)
        {
            var methodBuilder = builder.DefineMethod("Read" + serviceMethod.Name,
                MethodAttributes.Private | MethodAttributes.HideBySig, GrpcServiceTypes.INotifyArgsType, Type.EmptyTypes);

            // Implementation
            var methodIl = methodBuilder.GetILGenerator();

            methodIl.Emit(OpCodes.Ldarg_0);
            methodIl.Emit(OpCodes.Ldfld, nativeClientField);
            // The client itself is the first argument to BuildMethod.
            methodIl.Emit(OpCodes.Ldarg_0);

            // new Action(this.YourNotify)
            methodIl.Emit(OpCodes.Ldarg_0);
            // Ldftn takes the exact method without virtual dispatch, so the delegate, bound to
            // this, targets serviceMethod.Method as declared. The delegate type comes from
            // GetActionReturnCtor.
            methodIl.Emit(OpCodes.Ldftn, serviceMethod.Method);
            methodIl.Emit(OpCodes.Newobj, serviceMethod.GetActionReturnCtor());

            methodIl.Emit(OpCodes.Callvirt, serviceMethod.BuildMethod);
            methodIl.Emit(OpCodes.Ret);
            return methodBuilder;
        }

        /// <summary>
        /// Same shape and naming as the notify reader. The only difference is the delegate, whose
        /// constructor comes from GetFuncFeedbackCtor.
        /// </summary>
        private static MethodInfo BuildClientFeedbackMethod(TypeBuilder builder, ServiceMethod serviceMethod,
            FieldInfo nativeClientField)
        {
            var methodBuilder = builder.DefineMethod("Read" + serviceMethod.Name,
                MethodAttributes.Private | MethodAttributes.HideBySig, GrpcServiceTypes.INotifyArgsType, Type.EmptyTypes);

            // Implementation
            var methodIl = methodBuilder.GetILGenerator();

            methodIl.Emit(OpCodes.Ldarg_0);
            methodIl.Emit(OpCodes.Ldfld, nativeClientField);
            methodIl.Emit(OpCodes.Ldarg_0);

            // new Func(this.YourFunction)
            methodIl.Emit(OpCodes.Ldarg_0);
            // As in the notify reader, the delegate is bound to this and points directly at
            // serviceMethod.Method.
            methodIl.Emit(OpCodes.Ldftn, serviceMethod.Method);
            methodIl.Emit(OpCodes.Newobj, serviceMethod.GetFuncFeedbackCtor());

            methodIl.Emit(OpCodes.Callvirt, serviceMethod.BuildMethod);
            methodIl.Emit(OpCodes.Ret);
            return methodBuilder;
        }

        #endregion

        #region RequestMessage

        /// <summary>
        /// Forwarder for request-message operations. It always loads arguments 1 and 2, and loads
        /// argument 3 only when the operation declares parameters. The list from
        /// GetRequestMessageParameters must therefore have two entries for a parameterless
        /// operation and three otherwise.
        /// </summary>
        private static MethodInfo BuildRequestMessageCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField,
            Type returnType, Type[] parameterTypes)
        {
            var methodBuilder = builder.DefineMethod(serviceMethod.GetCoreName(), MethodAttributes.Private | MethodAttributes.HideBySig, returnType, parameterTypes);
            // Names come from GetRequestMessageNames and must line up one to one with
            // parameterTypes.
            methodBuilder.DefineParameterNames(serviceMethod.GetRequestMessageNames());

            var methodIl = methodBuilder.GetILGenerator();

            methodIl.Emit(OpCodes.Ldarg_0);
            methodIl.Emit(OpCodes.Ldfld, nativeClientField);
            methodIl.Emit(OpCodes.Ldarg_1);
            methodIl.Emit(OpCodes.Ldarg_2);
            // With zero parameters the third argument slot does not exist, so loading it
            // unconditionally would make the emitted method invalid.
            if (serviceMethod.Parameters.Count > 0) methodIl.Emit(OpCodes.Ldarg_3);
            methodIl.Emit(OpCodes.Callvirt, serviceMethod.BuildMethod);
            methodIl.Emit(OpCodes.Ret);
            return methodBuilder;
        }

        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildRequestMessageCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            // Parameter types and return type are computed once and returned alongside the method,
            // so ClientHandlerBuilder defines the public handler with the same signature.
            var parameterTypes = serviceMethod.GetRequestMessageParameters();
            var returnType = serviceMethod.GetValueTaskReturnType();
            return (BuildRequestMessageCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion

        #region ResponseMessage

        /// <summary>
        /// Like the request forwarder with one fewer fixed argument. It always loads argument 1,
        /// and loads argument 2 only when Parameters is non-empty.
        /// </summary>
        private static MethodInfo BuildResponseMessageCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField,
            Type returnType, Type[] parameterTypes)
        {
            var methodBuilder = builder.DefineMethod(serviceMethod.GetCoreName(), MethodAttributes.Private | MethodAttributes.HideBySig, returnType, parameterTypes);
            methodBuilder.DefineParameterNames(serviceMethod.GetResponseMessageNames());

            var methodIl = methodBuilder.GetILGenerator();

            methodIl.Emit(OpCodes.Ldarg_0);
            methodIl.Emit(OpCodes.Ldfld, nativeClientField);
            methodIl.Emit(OpCodes.Ldarg_1);
            // The same parameter-count check as the request forwarder decides whether the second
            // slot exists.
            if (serviceMethod.Parameters.Count > 0) methodIl.Emit(OpCodes.Ldarg_2);
            methodIl.Emit(OpCodes.Callvirt, serviceMethod.BuildMethod);
            methodIl.Emit(OpCodes.Ret);
            return methodBuilder;
        }

        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildResponseMessageCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            var parameterTypes = serviceMethod.GetResponseMessageParameters();
            // The return type comes from GetValueTaskResponseMessageReturnType rather than the
            // plain ValueTask return type used by request messages.
            var returnType = serviceMethod.GetValueTaskResponseMessageReturnType();
            return (BuildResponseMessageCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion

        #region DuplexMessages

        /// <summary>
        /// Duplex messages reuse the request-message forwarder and its parameter list but take the
        /// response-message ValueTask type as the return type. The emitted body is therefore
        /// identical to a request-message core; only the declared return type differs.
        /// </summary>
        private static (MethodInfo Method, Type ReturnType, Type[] ParameterTypes) BuildDuplexMessageCoreMethod(
            TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo nativeClientField)
        {
            var parameterTypes = serviceMethod.GetRequestMessageParameters();
            var returnType = serviceMethod.GetValueTaskResponseMessageReturnType();
            return (BuildRequestMessageCoreMethod(builder, serviceMethod,
                    nativeClientField, returnType, parameterTypes), returnType, parameterTypes);
        }

        #endregion
    }
}
