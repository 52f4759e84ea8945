/*
 * Emits at runtime a sealed server class that derives from WcfChannelService<T>, closed over the
 * given server base type, and implements the contract interface. Build defines a constructor and
 * the fixed S_IsAlive, S_IsAliveAsync and S_CancelRequest members. It then adds one or two public
 * methods per ServiceMethod, chosen by its OperationType. Each generated operation binds a
 * delegate to a method of the object in the base's _channel field and passes it, with the call's
 * arguments and the operation name, to a helper method that ServerCache supplies. Notify and
 * Feedback operations are instead wired once in the constructor through the WCF callback channel
 * taken from OperationContext.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Web;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
	internal static class ServerBuilder
	{
		/// <summary>
		/// Builds and finalizes the server type for one contract. Methods are emitted only for the
		/// OperationType cases handled below; any other type adds nothing here.
		/// </summary>
		public static Type Build( Type serverBaseType, List<ServiceMethod> methods, Type serverImplType, ServiceInterfaceInfo interfaceInfo )
		{
			// Closes the generic base over the server base type, so AppendPart, _channel,
			// CancelRequest and the base constructor are all looked up on that closed type.
			Type baseType = _wcfChannelServiceType.MakeGenericType( serverBaseType );
			// Generic method definition; BuildRequestStreamingMethod closes it over each
			// operation's first parameter type.
			MethodInfo appendPartMethod = baseType.GetMethod( "AppendPart", BindingFlags.NonPublic | BindingFlags.Instance );
			// Every forwarding method reads this field to get the object whose method the delegate
			// targets, and the constructor reads it to call each callback's SetupMethod.
			FieldInfo channelField = baseType.GetField( "_channel", BindingFlags.NonPublic | BindingFlags.Instance );

			string builderName = BuilderHelper.CreateClassName( "SelroLia.DOCs.WCF.Service", serverBaseType, "Server" );

			// The type is sealed and derives from the closed base; its name comes from
			// BuilderHelper so it can be defined in the shared dynamic module.
			TypeBuilder builder = DynamicAssemblyHolder.Builder.DefineType( builderName, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit | TypeAttributes.Sealed, baseType );
			// No explicit overrides are defined, so each interface member is matched by name and
			// signature to the public virtual methods emitted below; CreateType fails if one is
			// left without a match.
			builder.AddInterfaceImplementation( interfaceInfo.InterfaceType );

			BuildCtor( builder, baseType, methods, serverImplType, interfaceInfo.CallbackInterfaceType, channelField );

			// FamANDAssem combined with Family gives Public access, and VtableLayoutMask equals
			// NewSlot, so this is the usual public final virtual newslot shape for an implicit
			// interface implementation; every generated method uses the same attributes.
			var isAliveMethod = builder.DefineMethod( "S_IsAliveAsync",
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual |
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask,
				ServiceTypes.TaskBoolType, Type.EmptyTypes );
			var isAliveIL = isAliveMethod.GetILGenerator();
			// Pushes the constant 1 (true) for Task.FromResult<bool>, so the async liveness check
			// always completes with true.
			isAliveIL.Emit( OpCodes.Ldc_I4_1 );
			isAliveIL.Emit( OpCodes.Call, ServiceTypes.Task_FromResult_Method.MakeGenericMethod( ServiceTypes.BoolType ) );
			isAliveIL.Emit( OpCodes.Ret );

			// The contract also has the synchronous S_IsAlive; it answers true as well.
			var isAliveSyncIL = builder.DefineMethod( "S_IsAlive",
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual |
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask,
				ServiceTypes.BoolType, Type.EmptyTypes ).GetILGenerator();
			// Returns true directly, with no task involved.
			isAliveSyncIL.Emit( OpCodes.Ldc_I4_1 );
			isAliveSyncIL.Emit( OpCodes.Ret );

			var cancelRequestMethod = builder.DefineMethod( "S_CancelRequest",
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask,
				null, ServiceTypes.GuidTypes );
			// The Guid parameter is named so its name matches the contract's request id parameter.
			BuilderHelper.DefineParameterName( cancelRequestMethod, WcfServiceTypes.RequestIdName );
			var cancelRequestIL = cancelRequestMethod.GetILGenerator();
			// Forwards the request id unchanged to the base class's non-public CancelRequest on
			// this instance.
			cancelRequestIL.Emit( OpCodes.Ldarg_0 );
			cancelRequestIL.Emit( OpCodes.Ldarg_1 );
			cancelRequestIL.Emit( OpCodes.Call, baseType.GetMethod( "CancelRequest", BindingFlags.NonPublic | BindingFlags.Instance ) );
			cancelRequestIL.Emit( OpCodes.Ret );

			// Walks the operations in list order; Notify and Feedback are absent from this switch
			// because the constructor sets them up instead.
			foreach( var serviceMethod in methods )
			{
				switch( serviceMethod.Type )
				{
					case OperationType.Unary:
						BuildUnaryMethod( builder, serviceMethod, channelField );
						break;
					case OperationType.ClientStreaming:
						// Client and duplex streaming get two methods: a Name_Request method that
						// receives the streamed parts and the main operation method.
						BuildRequestStreamingMethod( builder, serviceMethod, appendPartMethod );
						BuildClientStreamingMethod( builder, serviceMethod, channelField );
						break;
					case OperationType.ServerStreaming:
						BuildServerStreamingMethod( builder, serviceMethod, interfaceInfo.CallbackInterfaceType, channelField );
						break;
					case OperationType.DuplexStreaming:
						BuildRequestStreamingMethod( builder, serviceMethod, appendPartMethod );
						BuildDuplexStreamingMethod( builder, serviceMethod, interfaceInfo.CallbackInterfaceType, channelField );
						break;
					case OperationType.RequestMessage:
						BuildRequestMessageMethod( builder, serviceMethod, channelField );
						break;
					case OperationType.ResponseMessage:
						BuildResponseMessageMethod( builder, serviceMethod, channelField );
						break;
					case OperationType.DuplexMessage:
						BuildDuplexMessageMethod( builder, serviceMethod, channelField );
						break;
				}
			}

			// Finalizes the type; the builder can take no more members after this call.
			return builder.CreateType();
		}

		/// <summary>
		/// Takes the first public constructor of the non-generic writer, used for Notify callbacks
		/// whose return type is void.
		/// </summary>
		private static readonly ConstructorInfo _wcfNotifyWriter_Constructor_Method = typeof( WcfNotifyWriter ).GetConstructors()[0];
		/// <summary>
		/// Getter of the static OperationContext.Current property, called with no target.
		/// </summary>
		private static readonly MethodInfo _operationContext_Current_Method = typeof( OperationContext ).GetMethod( "get_Current" );
		/// <summary>
		/// Generic method definition, closed over the callback interface wherever a callback
		/// channel is fetched.
		/// </summary>
		private static readonly MethodInfo _operationContext_GetCallbackChannel_Method = typeof( OperationContext ).GetMethod( "GetCallbackChannel" );
		private static readonly Type _wcfChannelServiceType = typeof( WcfChannelService<> );
		private static readonly Type _tWcfNotifyWriterType = typeof( WcfNotifyWriter<> );
		private static readonly Type _tWcfFeedbackWriterType = typeof( WcfFeedbackWriter<,> );
		private static readonly Type _iCommunicationObjectType = typeof( ICommunicationObject );

		/// <summary>
		/// Emits the public parameterless constructor, which calls the base constructor and, when
		/// needed, registers the writers that send Notify and Feedback callbacks to the client.
		/// </summary>
		private static void BuildCtor( TypeBuilder builder, Type baseType, List<ServiceMethod> methods,
			Type serverImplType, Type callbackInterfaceType, FieldInfo channelField )
		{
			// The callback channel is fetched, and the Notify and Feedback setup loop runs, only
			// when a callback interface exists and at least one Notify operation is present.
			var needChannel = callbackInterfaceType != null &&
				methods.Any( m => m.Type == OperationType.Notify );
			// Tells the base whether any operation receives streamed parts, which are exactly the
			// types that also get a Name_Request method.
			var hasDuplex = methods.Any( m => m.Type == OperationType.ClientStreaming || m.Type == OperationType.DuplexStreaming );

			var il = builder.DefineConstructor(
				MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem,
				CallingConventions.Standard,
				Array.Empty<Type>() ).GetILGenerator();

			// Local 0 holds the callback channel for the setup calls below.
			if( needChannel )
				il.DeclareLocal( callbackInterfaceType );

			// Base constructor arguments are this, the manifest module name and the full name of
			// the implementation type, then the duplex flag as 1 or 0; the first non-public
			// instance constructor of the base is assumed to take them in that order.
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldstr, serverImplType.Assembly.ManifestModule.Name );
			il.Emit( OpCodes.Ldstr, serverImplType.FullName );
			il.Emit( hasDuplex ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0 );
			il.Emit( OpCodes.Call, baseType.GetConstructors( BindingFlags.Instance | BindingFlags.NonPublic )[0] );

			if( needChannel )
			{
				// OperationContext.Current is null outside a WCF operation, and the callvirt that
				// follows would then throw.
				il.Emit( OpCodes.Call, _operationContext_Current_Method );
				il.Emit( OpCodes.Callvirt, _operationContext_GetCallbackChannel_Method.MakeGenericMethod( callbackInterfaceType ) );
				il.Emit( OpCodes.Stloc_0 );

				foreach( var serviceMethod in methods )
				{
					switch( serviceMethod.Type )
					{
						case OperationType.Notify:
							BuildNotifyCallbackMethod( serviceMethod, callbackInterfaceType, channelField, il );
							break;
						case OperationType.Feedback:
							BuildFeedbackCallbackMethod( serviceMethod, callbackInterfaceType, channelField, il );
							break;
					}
				}
			}

			il.Emit( OpCodes.Ret );
		}

		/// <summary>
		/// Emits, inside the constructor, the equivalent of _channel.SetupMethod(new
		/// writer((ICommunicationObject)callback, callback.Name)), where the delegate points at the
		/// callback interface method with the operation's name.
		/// </summary>
		private static void BuildNotifyCallbackMethod( ServiceMethod serviceMethod, Type callbackInterfaceType, FieldInfo channelField, ILGenerator il )
		{
			var actionCtor = serviceMethod.GetActionReturnCtor();
			// A void return uses the non-generic writer; otherwise WcfNotifyWriter is closed over
			// the return type.
			var writerCtor = serviceMethod.IsVoidReturnType ? _wcfNotifyWriter_Constructor_Method :
				_tWcfNotifyWriterType.MakeGenericType( serviceMethod.ReturnType ).GetConstructors()[0];

			il.Emit( OpCodes.Ldarg_0 );

			// this._channel is loaded first because it is the target of the final callvirt to
			// SetupMethod.
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Ldloc_0 );

			// The writer's first argument is the same callback object, viewed as
			// ICommunicationObject.
			il.Emit( OpCodes.Castclass, _iCommunicationObjectType );

			il.Emit( OpCodes.Ldloc_0 );
			// dup keeps the callback as the delegate target while ldvirtftn consumes the copy to
			// look up the virtual method, giving the (object, method pointer) pair a delegate
			// constructor expects.
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, callbackInterfaceType.GetMethod( serviceMethod.Name ) );
			il.Emit( OpCodes.Newobj, actionCtor );

			il.Emit( OpCodes.Newobj, writerCtor );
			// Registers the writer on the channel object; the emitted code leaves nothing on the
			// stack.
			il.Emit( OpCodes.Callvirt, serviceMethod.SetupMethod );
		}

		/// <summary>
		/// Same sequence as the Notify case, but the callback is wrapped in a Func from the first
		/// parameter's type to the operation's task return type, and the writer is
		/// WcfFeedbackWriter closed over the first parameter type and the return type.
		/// </summary>
		private static void BuildFeedbackCallbackMethod( ServiceMethod serviceMethod, Type callbackInterfaceType, FieldInfo channelField, ILGenerator il )
		{
			var funcCtor = WrapperExtensions.BuildFuncCtor( serviceMethod.Parameters[0].Type, serviceMethod.GetTaskReturnType() );
			var writerCtor = _tWcfFeedbackWriterType.MakeGenericType( serviceMethod.Parameters[0].Type, serviceMethod.ReturnType ).GetConstructors()[0];

			il.Emit( OpCodes.Ldarg_0 );

			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Ldloc_0 );

			il.Emit( OpCodes.Castclass, _iCommunicationObjectType );

			il.Emit( OpCodes.Ldloc_0 );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, callbackInterfaceType.GetMethod( serviceMethod.Name ) );
			il.Emit( OpCodes.Newobj, funcCtor );

			il.Emit( OpCodes.Newobj, writerCtor );
			il.Emit( OpCodes.Callvirt, serviceMethod.SetupMethod );
		}

		/// <summary>
		/// Emits a unary operation that forwards its arguments, with a delegate to the
		/// implementation method, to the helper ServerCache builds for this operation; the helper's
		/// result is returned unchanged.
		/// </summary>
		private static void BuildUnaryMethod( TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo channelField )
		{
			var parameterTypes = serviceMethod.GetParameterTypesWithFirst( WcfServiceTypes.DataType );
			var parameterNames = serviceMethod.GetParameterNamesWithFirst( WcfServiceTypes.DataName );

			// The contract (ClientInterfaceBuilder) names an async operation's method Name + "Async".
			var methodBuilder = builder.DefineMethod( serviceMethod.IsAsync && !serviceMethod.IsOneWay ? serviceMethod.Name + "Async" : serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask, serviceMethod.GetTaskReturnType(), parameterTypes );
			BuilderHelper.DefineParameterNames( methodBuilder, parameterNames );

			var il = methodBuilder.GetILGenerator();

			// The first ldarg_0 is passed to the helper; the second loads this._channel as the
			// delegate target.
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildUnaryFuncServerCtor() );

			// Number of arguments forwarded. With two service parameters, a two-way call loads
			// arguments 1, 2 and 3 and a one-way call loads only 1 and 2.
			int parametersCount = serviceMethod.Parameters.Count;

			if( !serviceMethod.IsOneWay )
				parametersCount++;

			for( int i = 1; i <= parametersCount; i++ )
				BuilderHelper.EmitLdarg( il, i );

			// The operation name is always the helper's last argument.
			il.Emit( OpCodes.Ldstr, serviceMethod.Name );

			il.Emit( OpCodes.Call, ServerCache.BuildUnaryMethod( serviceMethod ) );
			il.Emit( OpCodes.Ret );
		}

		/// <summary>
		/// Emits Name_Request, which hands each received part to the base's AppendPart, closed over
		/// the operation's first parameter type.
		/// </summary>
		private static void BuildRequestStreamingMethod( TypeBuilder builder, ServiceMethod serviceMethod, MethodInfo appendPartMethod )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name + "_Request",
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask,
				ServiceTypes.VoidType, serviceMethod.GetDataPartParameters() );
			// Parameter names come from WcfServiceTypes.ResponseNames.
			BuilderHelper.DefineParameterNames( methodBuilder, WcfServiceTypes.ResponseNames );

			var il = methodBuilder.GetILGenerator();

			il.Emit( OpCodes.Ldarg_0 );
			// Exactly three arguments are forwarded, so GetDataPartParameters must supply three
			// parameter types matching AppendPart's signature.
			il.Emit( OpCodes.Ldarg_1 );
			il.Emit( OpCodes.Ldarg_2 );
			il.Emit( OpCodes.Ldarg_3 );
			il.Emit( OpCodes.Call, appendPartMethod.MakeGenericMethod( serviceMethod.Parameters[0].Type ) );
			il.Emit( OpCodes.Ret );
		}

		/// <summary>
		/// Emits the main client-streaming method with the fixed request parameters; the streamed
		/// parts themselves reach the base through Name_Request.
		/// </summary>
		private static void BuildClientStreamingMethod( TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo channelField )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask,
				serviceMethod.GetTaskReturnType(), WcfServiceTypes.RequestTypes );
			BuilderHelper.DefineParameterNames( methodBuilder, WcfServiceTypes.RequestNames );

			var il = methodBuilder.GetILGenerator();

			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildClientStreamFuncServerCtor() );
			// The two request arguments are pushed second first, so the helper receives them in
			// the reverse of their declared order.
			il.Emit( OpCodes.Ldarg_2 );
			il.Emit( OpCodes.Ldarg_1 );
			il.Emit( OpCodes.Ldstr, serviceMethod.Name );
			il.Emit( OpCodes.Call, ServerCache.BuildClientStreamingMethod( serviceMethod ) );
			il.Emit( OpCodes.Ret );
		}

		/// <summary>
		/// Emits a server-streaming method that returns Task&lt;int&gt; and sends its results
		/// through the client's callback interface.
		/// </summary>
		private static void BuildServerStreamingMethod( TypeBuilder builder, ServiceMethod serviceMethod,
			Type callbackInterfaceType, FieldInfo channelField )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask,
				ServiceTypes.TaskIntType, serviceMethod.GetParameterTypesWithFirst( WcfServiceTypes.DataType ) );
			BuilderHelper.DefineParameterNames( methodBuilder, serviceMethod.GetParameterNamesWithFirst( WcfServiceTypes.DataName ) );

			var il = methodBuilder.GetILGenerator();

			// Local 0 holds the callback channel for this call only; it is fetched on every
			// invocation, unlike the channel the constructor stores.
			il.DeclareLocal( callbackInterfaceType );

			il.Emit( OpCodes.Call, _operationContext_Current_Method );
			il.Emit( OpCodes.Callvirt, _operationContext_GetCallbackChannel_Method.MakeGenericMethod( callbackInterfaceType ) );
			il.Emit( OpCodes.Stloc_0 );

			il.Emit( OpCodes.Ldarg_0 );

			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildServerStreamFuncServerCtor() );

			// Binds an action to the callback interface method that has the same name as the
			// operation, so streamed responses go back to the caller.
			il.Emit( OpCodes.Ldloc_0 );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, callbackInterfaceType.GetMethod( serviceMethod.Name ) );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildResponseStreamActionServerCtor() );

			// The callback object itself is passed as well, after the two delegates.
			il.Emit( OpCodes.Ldloc_0 );

			// All declared arguments are forwarded: the first-position parameter plus each service
			// parameter, e.g. arguments 1 to 3 for two parameters.
			int parametersCount = serviceMethod.Parameters.Count + 1;

			for( int i = 1; i <= parametersCount; i++ )
				BuilderHelper.EmitLdarg( il, i );

			il.Emit( OpCodes.Ldstr, serviceMethod.Name );

			// The helper is built per operation and per callback interface type.
			il.Emit( OpCodes.Call, ServerCache.BuildServerStreamingMethod( serviceMethod, callbackInterfaceType ) );
			il.Emit( OpCodes.Ret );
		}

		/// <summary>
		/// Same shape as server streaming but with the fixed request parameters, and it pairs with
		/// the Name_Request method emitted before it.
		/// </summary>
		private static void BuildDuplexStreamingMethod( TypeBuilder builder, ServiceMethod serviceMethod,
			Type callbackInterfaceType, FieldInfo channelField )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask, ServiceTypes.TaskIntType, WcfServiceTypes.RequestTypes );
			BuilderHelper.DefineParameterNames( methodBuilder, WcfServiceTypes.RequestNames );

			var il = methodBuilder.GetILGenerator();

			il.DeclareLocal( callbackInterfaceType );

			il.Emit( OpCodes.Call, _operationContext_Current_Method );
			il.Emit( OpCodes.Callvirt, _operationContext_GetCallbackChannel_Method.MakeGenericMethod( callbackInterfaceType ) );
			il.Emit( OpCodes.Stloc_0 );

			il.Emit( OpCodes.Ldarg_0 );

			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildDuplexStreamFuncServerCtor() );

			il.Emit( OpCodes.Ldloc_0 );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, callbackInterfaceType.GetMethod( serviceMethod.Name ) );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildResponseStreamActionServerCtor() );

			il.Emit( OpCodes.Ldloc_0 );

			// As in client streaming, the two request arguments reach the helper in reverse order.
			il.Emit( OpCodes.Ldarg_2 );
			il.Emit( OpCodes.Ldarg_1 );

			il.Emit( OpCodes.Ldstr, serviceMethod.Name );

			il.Emit( OpCodes.Call, ServerCache.BuildDuplexStreamingMethod( serviceMethod, callbackInterfaceType ) );
			il.Emit( OpCodes.Ret );
		}

		/// <summary>
		/// Message-based operations take one message argument and forward it with the delegate and
		/// the name; the three variants differ only in their parameter and return types and in the
		/// ServerCache helper.
		/// </summary>
		private static void BuildRequestMessageMethod( TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo channelField )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask, serviceMethod.GetTaskDataMessageReturnType(), 
				serviceMethod.GetStreamMessageParameterTypes() );
			BuilderHelper.DefineParameterName( methodBuilder, WcfServiceTypes.MessageName );

			var il = methodBuilder.GetILGenerator();

			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildRequestMessageFuncServerCtor() );
			il.Emit( OpCodes.Ldarg_1 );
			il.Emit( OpCodes.Ldstr, serviceMethod.Name );

			il.Emit( OpCodes.Call, ServerCache.BuildRequestMessageMethod( serviceMethod ) );
			il.Emit( OpCodes.Ret );
		}

		private static void BuildResponseMessageMethod( TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo channelField )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask, serviceMethod.GetTaskStreamMessageReturnType(),
				serviceMethod.GetDataMessageParameterTypes() );
			BuilderHelper.DefineParameterName( methodBuilder, WcfServiceTypes.MessageName );

			var il = methodBuilder.GetILGenerator();

			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildResponseMessageFuncServerCtor() );
			il.Emit( OpCodes.Ldarg_1 );
			il.Emit( OpCodes.Ldstr, serviceMethod.Name );

			il.Emit( OpCodes.Call, ServerCache.BuildResponseMessageMethod( serviceMethod ) );
			il.Emit( OpCodes.Ret );
		}

		private static void BuildDuplexMessageMethod( TypeBuilder builder, ServiceMethod serviceMethod, FieldInfo channelField )
		{
			var methodBuilder = builder.DefineMethod( serviceMethod.Name,
				MethodAttributes.FamANDAssem  | MethodAttributes.Family       | MethodAttributes.Final        | MethodAttributes.Virtual | 
				MethodAttributes.HideBySig    | MethodAttributes.VtableLayoutMask, serviceMethod.GetTaskStreamMessageReturnType(),
				serviceMethod.GetStreamMessageParameterTypes() );
			BuilderHelper.DefineParameterName( methodBuilder, WcfServiceTypes.MessageName );

			var il = methodBuilder.GetILGenerator();

			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldarg_0 );
			il.Emit( OpCodes.Ldfld, channelField );
			il.Emit( OpCodes.Dup );
			il.Emit( OpCodes.Ldvirtftn, serviceMethod.Method );
			il.Emit( OpCodes.Newobj, serviceMethod.BuildDuplexMessageFuncServerCtor() );
			il.Emit( OpCodes.Ldarg_1 );
			il.Emit( OpCodes.Ldstr, serviceMethod.Name );

			// The helper returns the task the generated method returns.
			il.Emit( OpCodes.Call, ServerCache.BuildDuplexMessageMethod( serviceMethod ) );
			il.Emit( OpCodes.Ret );
		}
	}
}
