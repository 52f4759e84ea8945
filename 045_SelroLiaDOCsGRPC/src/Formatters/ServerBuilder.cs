/*
 * Builds the server type with Reflection.Emit in one pass: Build first gathers a Registration for
 * each system operation and each service operation, emitting a handler method for each service
 * operation as it goes. It then emits the constructor, SetupNotify, CopyWriters when needed, and
 * the two static registration methods, and finally creates the type. Every emitted handler follows
 * one local layout: local 0 holds the call context and local 1 the channel. The registration
 * methods use local 0 for the marshaller storage and local 1 for the server instance. The
 * thread-static _sharesWriters flag must be set before any handler is emitted, because
 * BeginHandler reads it.
 */
namespace SelroLia.DOCs.GRPC.Formatters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    using Grpc.Core;

    using SelroLia.DOCs.Common.DynamicAssembly;
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.RPC.Data;
    using SelroLia.DOCs.RPC.Generator;
    using SelroLia.DOCs.RPC.Services;

    /// <summary>
    /// Emits the gRPC server type of a service: a sealed GrpcChannelService&lt;TServer&gt; with one
    /// gRPC handler per operation (it builds the call context, takes the session's channel and hands
    /// the channel's operation to the matching Execute* dispatcher), SetupNotify for the notify and
    /// feedback writers, and the static S_CreateServerDefinition and S_Bind that register every
    /// handler, the S_ system operations included, under the names and message types the client
    /// uses (GrpcClient and ClientEnvelopBuildCache).
    /// </summary>
    internal static class ServerBuilder
    {
        /// <summary>
        /// Maps each channel to the writer made for it. ConditionalWeakTable holds its keys weakly,
        /// so an entry does not keep a channel alive once nothing else references it.
        /// </summary>
        private static readonly Type _writerTableType = typeof(ConditionalWeakTable<ServiceServer, object>);

        /// <summary>
        /// Whether the service being built has notify or feedback operations: its handlers then
        /// share the session's writers with their channel (SessionWriters).
        /// </summary>
        [ThreadStatic]
        private static bool _sharesWriters;

        /// <summary>
        /// These base-type operations are registered as unary ahead of the service's own
        /// operations. Each is found by name on the base type, and its request and response types
        /// are read from its signature.
        /// </summary>
        private static readonly string[] _systemOperations =
        {
            nameof(GrpcChannelService<ServiceServer>.S_IsAlive),
            nameof(GrpcChannelService<ServiceServer>.S_Open),
            nameof(GrpcChannelService<ServiceServer>.S_WindowsAuthentication),
            nameof(GrpcChannelService<ServiceServer>.S_GetSpn),
            nameof(GrpcChannelService<ServiceServer>.S_Close),
        };

        /// <summary>
        /// One registered gRPC operation: its name, kind, handler and message types.
        /// </summary>
        private sealed class Registration
        {
            public string Name;
            /// <summary>
            /// Chooses the method-type opcode, the handler delegate type, and the builder or binder
            /// method used when the operation is registered.
            /// </summary>
            public OperationType Kind;
            public MethodInfo Handler;
            /// <summary>
            /// RequestType and ResponseType are the generic arguments for the marshaller storage
            /// method, the handler delegate and the AddMethod call, so they must match what the
            /// handler's signature carries.
            /// </summary>
            public Type RequestType;
            public Type ResponseType;
        }

        /// <summary>
        /// Emits every handler, collects their registrations in list order (system operations
        /// first, then methods in the given order), and finishes the type. Any operation kind
        /// without a case throws NotSupportedException.
        /// </summary>
        public static Type Build(Type serverBaseType, List<ServiceMethod> methods)
        {
            var cache = new ServerBuildCache(serverBaseType);
            var builder = cache.Builder;
            var registrations = new List<Registration>();

            foreach (var name in _systemOperations)
            {
                // Uses a public lookup by name. The request type is the method's first parameter,
                // and the response type is the T of its Task<T> return type.
                var method = cache.BaseType.GetMethod(name);
                registrations.Add(new Registration
                {
                    Name = name,
                    Kind = OperationType.Unary,
                    Handler = method,
                    RequestType = method.GetParameters()[0].ParameterType,
                    ResponseType = method.ReturnType.GetGenericArguments()[0],
                });
            }

            // Pairs each notify or feedback operation with its table field. The constructor,
            // SetupNotify and CopyWriters all walk this list in the same order.
            var writerTables = new List<(ServiceMethod Method, FieldBuilder Table)>();
            // Set before the loop below, because BeginHandler reads it while emitting each handler
            // to decide whether to emit the SessionWriters.Share call. Being thread-static, a
            // build running on another thread keeps its own value.
            _sharesWriters = methods.Any(m => m.Type is OperationType.Notify or OperationType.Feedback);

            foreach (var method in methods)
            {
                switch (method.Type)
                {
                    case OperationType.Unary:
                        registrations.Add(BuildUnaryHandler(cache, method));
                        break;
                    case OperationType.ServerStreaming:
                        registrations.Add(BuildServerStreamingHandler(cache, method));
                        break;
                    case OperationType.ClientStreaming:
                        registrations.Add(BuildStreamHandler(cache, method, cache.BuildClientStreamingMethod(method)));
                        break;
                    case OperationType.DuplexStreaming:
                        registrations.Add(BuildStreamHandler(cache, method, cache.BuildDuplexStreamingMethod(method)));
                        break;
                    case OperationType.RequestMessage:
                        registrations.Add(BuildStreamHandler(cache, method, cache.BuildRequestMessageMethod(method)));
                        break;
                    case OperationType.DuplexMessage:
                        registrations.Add(BuildStreamHandler(cache, method, cache.BuildDuplexMessageMethod(method)));
                        break;
                    case OperationType.ResponseMessage:
                        registrations.Add(BuildResponseMessageHandler(cache, method));
                        break;
                    case OperationType.Notify:
                    case OperationType.Feedback:
                    {
                        // One readonly table per operation, named "_writers" plus the operation
                        // name. The constructor fills it; SetupNotify and CopyWriters write to it,
                        // and the handler reads from it.
                        var table = builder.DefineField("_writers" + method.Name, _writerTableType, FieldAttributes.Private | FieldAttributes.InitOnly);
                        writerTables.Add((method, table));
                        registrations.Add(BuildWriterHandler(cache, method, table));
                        break;
                    }
                    default:
                        throw new NotSupportedException(method.Type.ToString());
                }
            }

            // The constructor must exist before the two static registration methods are emitted,
            // because both emit newobj on it.
            var ctor = BuildConstructor(cache, writerTables);
            BuildSetupNotify(cache, serverBaseType, writerTables);
            // CopyWriters, together with the ISessionWriters interface, is added only when some
            // operation needs writers.
            if (_sharesWriters)
                BuildCopyWriters(cache, writerTables);
            BuildCreateServerDefinition(cache, ctor, registrations);
            BuildBind(cache, ctor, registrations);

            // CreateType seals the type; nothing can be added to the builder after this call.
            return builder.CreateType();
        }

        #region Handlers

        /// <summary>
        /// Starts a handler: defines it, builds the GrpcServerCallContext into local 0 and the
        /// session's channel into local 1.
        /// </summary>
        private static ILGenerator BeginHandler(ServerBuildCache cache, string name, Type returnType, Type[] parameterTypes,
            bool requestWrapper, out MethodBuilder handler)
        {
            // The handler's name is the operation name. The same string is registered with gRPC
            // and passed to the call context.
            handler = cache.Builder.DefineMethod(name, MethodAttributes.Public | MethodAttributes.HideBySig, returnType, parameterTypes);
            var il = handler.GetILGenerator();
            // Local 0 receives the new call context. Handlers emitted later rely on this index.
            il.DeclareLocal(GrpcServiceTypes.ServerCallContextType);
            // Local 1 is typed as the base type's generic argument and receives the channel for
            // the session.
            il.DeclareLocal(cache.BaseType.GetGenericArguments()[0]);

            // new GrpcServerCallContext(name, [request,] context)
            il.Emit(OpCodes.Ldstr, name);
            // Handlers that receive a request object (unary, server streaming, response message,
            // notify) pass it as argument 1 to the context constructor. Handlers whose first
            // argument is a request stream use the constructor without a request.
            if (requestWrapper)
            {
                il.Emit(OpCodes.Ldarg_1);
                // The gRPC context is always the last parameter. Because argument 0 is this, its
                // index equals the parameter count; for a unary handler with two parameters, that
                // is argument 2.
                BuilderHelper.EmitLdarg(il, parameterTypes.Length);
                il.Emit(OpCodes.Newobj, GrpcServiceTypes.GrpcServerCallContextCtor);
            }
            else
            {
                BuilderHelper.EmitLdarg(il, parameterTypes.Length);
                il.Emit(OpCodes.Newobj, GrpcServiceTypes.GrpcServerCallContextStreamingRequestCtor);
            }
            il.Emit(OpCodes.Stloc_0);

            // channel = GetChannel(context)
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldloc_0);
            // GetChannel is an instance call on this that takes the new call context.
            il.Emit(OpCodes.Call, cache.GetChannelMethod);
            il.Emit(OpCodes.Stloc_1);

            // SessionWriters.Share(this, context, channel)
            if (_sharesWriters)
            {
                // Share receives this, the context and the channel, in that order, and is closed
                // over the channel type.
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldloc_1);
                il.Emit(OpCodes.Call, typeof(SessionWriters).GetMethod(nameof(SessionWriters.Share)).MakeGenericMethod(cache.BaseType.GetGenericArguments()[0]));
            }
            return il;
        }

        /// <summary>
        /// this.Dispatcher(new Func(channel.Operation), ...): pushes this and the delegate.
        /// </summary>
        private static void EmitDispatcherStart(ILGenerator il, ServiceMethod method, MethodInfo dispatcher)
        {
            // Leaves this and the delegate on the stack. The channel is duplicated because
            // ldvirtftn consumes one copy to resolve the override on the channel's runtime type,
            // while the other copy becomes the delegate's target.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldloc_1);
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Ldvirtftn, method.Method);
            // The delegate type is whatever the dispatcher's first parameter is, built through its
            // (object, IntPtr) constructor.
            il.Emit(OpCodes.Newobj, dispatcher.GetParameters()[0].ParameterType.GetConstructor(new[] { typeof(object), typeof(IntPtr) }));
        }

        /// <summary>
        /// The request of a call with parameters: one parameter travels in ParametersWrapper&lt;T&gt;,
        /// none or several in the matching ParametersWrapper type (the client's choice).
        /// </summary>
        private static Type GetRequestType(ServiceMethod method)
        {
            // An operation with exactly one parameter (int a) gets ParametersWrapper<int>. An
            // operation with zero or several parameters gets whatever BuildParametersWrapper
            // produces.
            return method.Parameters.Count == 1
                ? ServiceTypes.TParametersWrapperType.MakeGenericType(method.Parameters[0].Type)
                : method.BuildParametersWrapper();
        }

        /// <summary>
        /// Loads the parameters out of the request wrapper (argument 1): its Item1..ItemN.
        /// </summary>
        private static void EmitUnpackParameters(ILGenerator il, ServiceMethod method, Type requestType)
        {
            // Pushes Item1 through ItemN of argument 1 in parameter order, which is the order the
            // dispatcher expects after the delegate. With no parameters, nothing is emitted.
            for (int i = 1; i <= method.Parameters.Count; i++)
            {
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Callvirt, requestType.GetProperty("Item" + i).GetGetMethod());
            }
        }

        private static Registration BuildUnaryHandler(ServerBuildCache cache, ServiceMethod method)
        {
            // The dispatcher comes from the cache, and the handler's own signature is shaped to
            // feed it.
            var dispatcher = cache.BuildUnaryMethod(method);
            var requestType = GetRequestType(method);
            // The response type is the T of the dispatcher's Task<T>; the handler returns that
            // task unchanged.
            var responseType = dispatcher.ReturnType.GetGenericArguments()[0];

            // Task<TResponse> Name(TRequest request, ServerCallContext context)
            var il = BeginHandler(cache, method.Name, dispatcher.ReturnType,
                new[] { requestType, GrpcServiceTypes.GrpcServerCallContextType }, true, out var handler);
            EmitDispatcherStart(il, method, dispatcher);
            EmitUnpackParameters(il, method, requestType);
            // After this, the delegate and the unpacked parameters, the context from local 0
            // completes the dispatcher's arguments.
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Call, dispatcher);
            il.Emit(OpCodes.Ret);

            return new Registration { Name = method.Name, Kind = method.Type, Handler = handler, RequestType = requestType, ResponseType = responseType };
        }

        private static Registration BuildServerStreamingHandler(ServerBuildCache cache, ServiceMethod method)
        {
            var dispatcher = cache.BuildServerStreamingMethod(method);
            var parameters = dispatcher.GetParameters();
            // The writer is the dispatcher's second-to-last parameter, since the context is always
            // last.
            var writerType = parameters[parameters.Length - 2].ParameterType;
            var requestType = GetRequestType(method);

            // Task Name(TRequest request, IServerStreamWriter<TResponse> responseStream, ServerCallContext context)
            var il = BeginHandler(cache, method.Name, typeof(Task),
                new[] { requestType, writerType, GrpcServiceTypes.GrpcServerCallContextType }, true, out var handler);
            EmitDispatcherStart(il, method, dispatcher);
            EmitUnpackParameters(il, method, requestType);
            // Argument 2 is the response stream, passed straight through to the dispatcher.
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Call, dispatcher);
            il.Emit(OpCodes.Ret);

            return new Registration { Name = method.Name, Kind = method.Type, Handler = handler, RequestType = requestType, ResponseType = writerType.GetGenericArguments()[0] };
        }

        /// <summary>
        /// Client streaming, duplex streaming, request and duplex messages: the dispatcher takes the
        /// delegate, the request stream, the response stream (duplex forms) and the context.
        /// </summary>
        private static Registration BuildStreamHandler(ServerBuildCache cache, ServiceMethod method, MethodInfo dispatcher)
        {
            var parameters = dispatcher.GetParameters();
            // Drops the leading delegate and the trailing context. For a dispatcher (delegate,
            // reader, writer, context), the stream types are [reader, writer], and these become
            // the handler's parameters ahead of the context.
            var streamTypes = parameters.Skip(1).Take(parameters.Length - 2).Select(p => p.ParameterType).ToArray();
            var handlerParameters = streamTypes.Concat(new[] { GrpcServiceTypes.GrpcServerCallContextType }).ToArray();

            // Passes false because the handler has no request object, only a request stream.
            var il = BeginHandler(cache, method.Name, dispatcher.ReturnType, handlerParameters, false, out var handler);
            EmitDispatcherStart(il, method, dispatcher);
            // Arguments 1 through n are the streams, forwarded in the same order the dispatcher
            // declares them.
            for (int i = 1; i <= streamTypes.Length; i++)
            {
                BuilderHelper.EmitLdarg(il, i);
            }
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Call, dispatcher);
            il.Emit(OpCodes.Ret);

            // The request type is the element type of the first stream.
            var requestType = streamTypes[0].GetGenericArguments()[0];
            // With two streams, the response type comes from the second one. With one stream, it
            // comes from the dispatcher's Task<T>.
            var responseType = streamTypes.Length > 1
                ? streamTypes[1].GetGenericArguments()[0]
                : dispatcher.ReturnType.GetGenericArguments()[0];

            return new Registration { Name = method.Name, Kind = method.Type, Handler = handler, RequestType = requestType, ResponseType = responseType };
        }

        /// <summary>
        /// Response message: the request is the empty wrapper, or ParametersWrapper of the message,
        /// which the dispatcher takes as it is.
        /// </summary>
        private static Registration BuildResponseMessageHandler(ServerBuildCache cache, ServiceMethod method)
        {
            var dispatcher = cache.BuildResponseMessageMethod(method);
            var parameters = dispatcher.GetParameters();
            var writerType = parameters[parameters.Length - 2].ParameterType;
            // With parameters, the request type is the dispatcher's parameter 1 type. Without
            // parameters, the request is the plain ParametersWrapper, which reaches only the call
            // context and is not passed to the dispatcher.
            var requestType = method.Parameters.Count > 0 ? parameters[1].ParameterType : ServiceTypes.ParametersWrapperType;

            var il = BeginHandler(cache, method.Name, typeof(Task),
                new[] { requestType, writerType, GrpcServiceTypes.GrpcServerCallContextType }, true, out var handler);
            EmitDispatcherStart(il, method, dispatcher);
            // The request is pushed only when the dispatcher has a parameter for it.
            if (method.Parameters.Count > 0)
            {
                il.Emit(OpCodes.Ldarg_1);
            }
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Call, dispatcher);
            il.Emit(OpCodes.Ret);

            return new Registration { Name = method.Name, Kind = method.Type, Handler = handler, RequestType = requestType, ResponseType = writerType.GetGenericArguments()[0] };
        }

        /// <summary>
        /// Notify and feedback: the dispatcher takes the writer SetupNotify made for the session's
        /// channel (kept in the operation's table), the stream(s) and the context.
        /// </summary>
        private static Registration BuildWriterHandler(ServerBuildCache cache, ServiceMethod method, FieldInfo table)
        {
            bool notify = method.Type == OperationType.Notify;
            var dispatcher = notify ? cache.BuildNotifyMethod(method) : cache.BuildFeedbackMethod(method);
            var parameters = dispatcher.GetParameters();
            // Unlike the other dispatchers, these take the writer first instead of a delegate, so
            // the streams start at parameter 1.
            var writerType = parameters[0].ParameterType;
            var streamTypes = parameters.Skip(1).Take(parameters.Length - 2).Select(p => p.ParameterType).ToArray();

            Type[] handlerParameters;
            Type requestType;
            Type responseType;

            // Notify has one stream, the response writer, and receives its request as the plain
            // ParametersWrapper. Feedback has a request stream and a response stream.
            if (notify)
            {
                // Task Name(ParametersWrapper request, IServerStreamWriter<..> responseStream, ServerCallContext context)
                requestType = ServiceTypes.ParametersWrapperType;
                responseType = streamTypes[0].GetGenericArguments()[0];
                handlerParameters = new[] { requestType, streamTypes[0], GrpcServiceTypes.GrpcServerCallContextType };
            }
            else
            {
                requestType = streamTypes[0].GetGenericArguments()[0];
                responseType = streamTypes[1].GetGenericArguments()[0];
                handlerParameters = new[] { streamTypes[0], streamTypes[1], GrpcServiceTypes.GrpcServerCallContextType };
            }

            // Passing notify as requestWrapper makes a notify handler hand its wrapper to the call
            // context, while a feedback handler uses the streaming-request context constructor.
            var il = BeginHandler(cache, method.Name, typeof(Task), handlerParameters, notify, out var handler);
            // BeginHandler has already declared locals 0 and 1, so this one is local 2, which the
            // ldloc_2 below relies on.
            var writer = il.DeclareLocal(typeof(object));

            // _writersName.TryGetValue(channel, out writer)
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, table);
            il.Emit(OpCodes.Ldloc_1);
            il.Emit(OpCodes.Ldloca_S, writer);
            il.Emit(OpCodes.Callvirt, _writerTableType.GetMethod(nameof(ConditionalWeakTable<ServiceServer, object>.TryGetValue)));
            // The bool returned by TryGetValue is discarded. When the channel has no entry, local
            // 2 stays null, and castclass passes the null on to the dispatcher.
            il.Emit(OpCodes.Pop);

            il.Emit(OpCodes.Ldarg_0);
            // The dispatcher is called on this with the writer as its first argument.
            il.Emit(OpCodes.Ldloc_2);
            il.Emit(OpCodes.Castclass, writerType);
            if (notify)
            {
                // Argument 2 is the response stream. The request wrapper in argument 1 has already
                // gone into the context.
                il.Emit(OpCodes.Ldarg_2);
            }
            else
            {
                // For feedback, the request stream and the response stream follow the writer.
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldarg_2);
            }
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Call, dispatcher);
            il.Emit(OpCodes.Ret);

            return new Registration { Name = method.Name, Kind = method.Type, Handler = handler, RequestType = requestType, ResponseType = responseType };
        }

        #endregion

        #region Constructor, SetupNotify

        /// <summary>
        /// Takes the sessions and settings, forwards both to the base constructor, and then gives
        /// each writer table a fresh instance.
        /// </summary>
        private static ConstructorBuilder BuildConstructor(ServerBuildCache cache, List<(ServiceMethod Method, FieldBuilder Table)> writerTables)
        {
            // Server(SessionCache sessions, ServerBuildSettings settings) : base(sessions, settings)
            var ctor = cache.Builder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig,
                CallingConventions.Standard, GrpcServiceTypes.BuilderCtorTypes);
            BuilderHelper.DefineParameterNames(ctor, GrpcServiceTypes.BuilderCtorNames);

            var il = ctor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            // The base constructor is looked up by the same parameter types, whether it is public
            // or not.
            il.Emit(OpCodes.Call, cache.BaseType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, GrpcServiceTypes.BuilderCtorTypes, null));

            // Each server instance gets its own tables. They must be filled here because every
            // handler, SetupNotify and CopyWriters reads these fields.
            foreach (var (_, table) in writerTables)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Newobj, _writerTableType.GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Stfld, table);
            }

            il.Emit(OpCodes.Ret);
            return ctor;
        }

        /// <summary>
        /// For each notify and feedback operation: a writer for the new channel, handed to the
        /// channel's SetupName method and kept for the operation's handler.
        /// </summary>
        private static void BuildSetupNotify(ServerBuildCache cache, Type serverBaseType, List<(ServiceMethod Method, FieldBuilder Table)> writerTables)
        {
            // Defined as virtual and final, taking the channel as argument 1, so it overrides the
            // base type's SetupNotify with the same signature.
            var method = cache.Builder.DefineMethod(nameof(GrpcChannelService<ServiceServer>.SetupNotify),
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig,
                null, new[] { serverBaseType });
            BuilderHelper.DefineParameterNames(method, GrpcServiceTypes.SetupNotifyNames);

            var il = method.GetILGenerator();

            foreach (var (serviceMethod, table) in writerTables)
            {
                Type writerType;
                if (serviceMethod.Type == OperationType.Notify)
                {
                    // A notify operation with a void return uses the non-generic writer; otherwise
                    // the writer is generic over the return type.
                    writerType = serviceMethod.IsVoidReturnType
                        ? GrpcServiceTypes.GrpcNotifyWriterType
                        : GrpcServiceTypes.TGrpcNotifyWriterType.MakeGenericType(serviceMethod.ReturnType);
                }
                else
                {
                    // The feedback writer is generic over both the operation's return type and its
                    // first parameter type.
                    writerType = GrpcServiceTypes.GrpcFeedbackWriterType.MakeGenericType(serviceMethod.ReturnType, serviceMethod.Parameters[0].Type);
                }

                // writer = new GrpcNotifyWriter..(this, channel)
                var writer = il.DeclareLocal(writerType);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_1);
                // The writer's first constructor is given (this, channel).
                il.Emit(OpCodes.Newobj, writerType.GetConstructors()[0]);
                il.Emit(OpCodes.Stloc, writer);

                // Argument 1 is the channel being set up.
                EmitSetupWriter(il, serviceMethod, table, OpCodes.Ldarg_1, writer);
            }

            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// channel.SetupName(writer); table.Remove(channel); table.Add(channel, writer): the channel
        /// is the argument loadChannel loads, the writer a local.
        /// </summary>
        private static void EmitSetupWriter(ILGenerator il, ServiceMethod serviceMethod, FieldInfo table, OpCode loadChannel, LocalBuilder writer)
        {
            // The channel is cast to the type that declares the setup method, and the writer to
            // that method's parameter type, so the virtual call verifies.
            il.Emit(loadChannel);
            il.Emit(OpCodes.Castclass, serviceMethod.Method.DeclaringType);
            il.Emit(OpCodes.Ldloc, writer);
            il.Emit(OpCodes.Castclass, serviceMethod.Method.GetParameters()[0].ParameterType);
            il.Emit(OpCodes.Callvirt, serviceMethod.Method);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, table);
            il.Emit(loadChannel);
            // The old entry is removed before the add because ConditionalWeakTable.Add throws when
            // the key already exists. Remove's bool result is popped.
            il.Emit(OpCodes.Callvirt, _writerTableType.GetMethod(nameof(ConditionalWeakTable<ServiceServer, object>.Remove)));
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, table);
            il.Emit(loadChannel);
            il.Emit(OpCodes.Ldloc, writer);
            il.Emit(OpCodes.Callvirt, _writerTableType.GetMethod(nameof(ConditionalWeakTable<ServiceServer, object>.Add)));
        }

        /// <summary>
        /// ISessionWriters.CopyWriters: each writer of the first channel is set up on the other and
        /// kept for it.
        /// </summary>
        private static void BuildCopyWriters(ServerBuildCache cache, List<(ServiceMethod Method, FieldBuilder Table)> writerTables)
        {
            // The interface is added only on the path where writers exist.
            cache.Builder.AddInterfaceImplementation(typeof(ISessionWriters));
            var method = cache.Builder.DefineMethod(nameof(ISessionWriters.CopyWriters),
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                null, new[] { typeof(ServiceServer), typeof(ServiceServer) });
            // A single object local serves every operation in turn, and TryGetValue overwrites it
            // on each pass.
            var il = method.GetILGenerator();
            var writer = il.DeclareLocal(typeof(object));

            foreach (var (serviceMethod, table) in writerTables)
            {
                // if (table.TryGetValue(from, out writer)) { to.SetupName(writer); table.Remove(to); table.Add(to, writer); }
                var next = il.DefineLabel();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, table);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldloca_S, writer);
                il.Emit(OpCodes.Callvirt, _writerTableType.GetMethod(nameof(ConditionalWeakTable<ServiceServer, object>.TryGetValue)));
                // If the source channel (argument 1) has no writer for this operation, the
                // operation is skipped.
                il.Emit(OpCodes.Brfalse, next);
                // Argument 2 is the destination channel. It receives the source channel's writer
                // and gets its own table entry.
                EmitSetupWriter(il, serviceMethod, table, OpCodes.Ldarg_2, writer);
                il.MarkLabel(next);
            }

            il.Emit(OpCodes.Ret);
            // Binds the method explicitly to the interface member.
            cache.Builder.DefineMethodOverride(method, typeof(ISessionWriters).GetMethod(nameof(ISessionWriters.CopyWriters)));
        }

        #endregion

        #region Registration

        /// <summary>
        /// The marshaller storage's method for a request/response pair, chosen the way the client
        /// chooses it: ParametersWrapper&lt;T&gt; travels with the wrapper marshaller of T.
        /// </summary>
        private static MethodInfo GetStorageMethod(Type requestType, Type responseType)
        {
            // Only the single-parameter generic wrapper counts. For a request
            // ParametersWrapper<int> with a non-wrapper response R, the result is
            // GetRequestWrapperMethod<int, R>.
            bool requestWrapper = IsSingleWrapper(requestType);
            bool responseWrapper = IsSingleWrapper(responseType);
            var request = requestWrapper ? requestType.GetGenericArguments()[0] : requestType;
            var response = responseWrapper ? responseType.GetGenericArguments()[0] : responseType;

            MethodInfo method;
            if (requestWrapper && responseWrapper)
                method = GrpcServiceTypes.GrpcMarshallerStorage_GetWrapperMethod_Method;
            else if (requestWrapper)
                method = GrpcServiceTypes.GrpcMarshallerStorage_GetRequestWrapperMethod_Method;
            else if (responseWrapper)
                method = GrpcServiceTypes.GrpcMarshallerStorage_GetResponseWrapperMethod_Method;
            else
                method = GrpcServiceTypes.GrpcMarshallerStorage_GetMethod_Method;

            // Wrapper types are unwrapped to their T before being used as generic arguments, so
            // the marshaller works on T itself.
            return method.MakeGenericMethod(request, response);
        }

        private static bool IsSingleWrapper(Type type)
        {
            // Returns false for the plain ParametersWrapper and for any type whose generic
            // definition is not TParametersWrapperType.
            return type.IsGenericType && type.GetGenericTypeDefinition() == ServiceTypes.TParametersWrapperType;
        }

        /// <summary>
        /// Pushes the gRPC method descriptor and the handler delegate bound to the server in local 1,
        /// with the marshaller storage in local 0.
        /// </summary>
        private static void EmitMethodAndHandler(ILGenerator il, Registration registration)
        {
            // Calls storage.Get…<TRequest, TResponse>(name, method type), which leaves the method
            // descriptor on the stack.
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Ldstr, registration.Name);
            il.Emit(registration.Kind.GetTypeOpCode());
            il.Emit(OpCodes.Callvirt, GetStorageMethod(registration.RequestType, registration.ResponseType));

            // Local 1 is the server, the target of the handler delegate. ldftn binds the handler
            // directly, without a virtual lookup.
            il.Emit(OpCodes.Ldloc_1);
            il.Emit(OpCodes.Ldftn, registration.Handler);
            // The delegate type is chosen by operation kind and closed over the same request and
            // response types as the descriptor.
            var delegateType = registration.Kind.GetTypeDelegate().MakeGenericType(registration.RequestType, registration.ResponseType);
            il.Emit(OpCodes.Newobj, delegateType.GetConstructor(new[] { typeof(object), typeof(IntPtr) }));
        }

        /// <summary>
        /// storage = GrpcUtils.CreateServerMarshaller(settings); server = new Server(sessions, settings);
        /// channelsHolder.RegisterChannelInstance(server).
        /// </summary>
        private static void EmitCreateServer(ServerBuildCache cache, ConstructorInfo ctor, ILGenerator il, int channelsHolderArgument)
        {
            // These must be the first locals declared, because the code below and
            // EmitMethodAndHandler address them as locals 0 and 1.
            il.DeclareLocal(GrpcServiceTypes.GrpcMarshallerStorageType);
            // This local is typed as the type under construction and holds the one server instance
            // that every handler is bound to.
            il.DeclareLocal(cache.Builder);

            // Argument 1 is the settings, which the marshaller storage is created from.
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, GrpcServiceTypes.GrpcUtils_CreateServerMarshaller_Method);
            il.Emit(OpCodes.Stloc_0);

            // Argument 0 is the sessions. Together with the settings, they form the constructor's
            // arguments.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Newobj, ctor);
            il.Emit(OpCodes.Stloc_1);

            // The channels-holder argument index differs between the callers: 2 for
            // CreateServerDefinition and 3 for Bind.
            BuilderHelper.EmitLdarg(il, channelsHolderArgument);
            il.Emit(OpCodes.Ldloc_1);
            il.Emit(OpCodes.Callvirt, GrpcServiceTypes.IChannelsHolder_RegisterChannelInstance);
        }

        private static void BuildCreateServerDefinition(ServerBuildCache cache, ConstructorInfo ctor, List<Registration> registrations)
        {
            // A static method returning the finished ServerServiceDefinition, built with the same
            // server instance for every handler.
            var method = cache.Builder.DefineMethod(GrpcServiceTypes.CreateServerDefinitionName,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig,
                GrpcServiceTypes.ServerServiceDefinitionType, GrpcServiceTypes.ServerBuildSettingsTypes);
            BuilderHelper.DefineParameterNames(method, GrpcServiceTypes.ServerBuildSettingsNames);

            var il = method.GetILGenerator();
            EmitCreateServer(cache, ctor, il, 2);

            // The builder stays on the stack throughout, because each AddMethod call returns it
            // for the next call.
            il.Emit(OpCodes.Call, GrpcServiceTypes.ServerServiceDefinition_CreateBuilder_Method);
            foreach (var registration in registrations)
            {
                EmitMethodAndHandler(il, registration);
                il.Emit(OpCodes.Callvirt, registration.Kind.GetMethodDefinitionDelegate().MakeGenericMethod(registration.RequestType, registration.ResponseType));
            }
            il.Emit(OpCodes.Callvirt, GrpcServiceTypes.ServerServiceDefinition_Build_Method);
            il.Emit(OpCodes.Ret);
        }

        private static void BuildBind(ServerBuildCache cache, ConstructorInfo ctor, List<Registration> registrations)
        {
            // A static void method that hands each method and handler to a binder instead of
            // building a definition.
            var method = cache.Builder.DefineMethod(GrpcServiceTypes.BindName,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig,
                null, GrpcServiceTypes.ServerBuildSettingsBindTypes);
            BuilderHelper.DefineParameterNames(method, GrpcServiceTypes.ServerBuildSettingsBindNames);

            var il = method.GetILGenerator();
            EmitCreateServer(cache, ctor, il, 3);

            foreach (var registration in registrations)
            {
                // Argument 2 is the binder, loaded again for each call because its AddMethod
                // leaves nothing on the stack to reuse.
                il.Emit(OpCodes.Ldarg_2);
                EmitMethodAndHandler(il, registration);
                il.Emit(OpCodes.Callvirt, registration.Kind.GetMethodBinderDelegate().MakeGenericMethod(registration.RequestType, registration.ResponseType));
            }
            il.Emit(OpCodes.Ret);
        }

        #endregion
    }
}
