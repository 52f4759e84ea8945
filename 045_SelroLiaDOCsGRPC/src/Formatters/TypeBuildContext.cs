/*
 * Gathers the reflection handles used to emit a gRPC client "envelope" type at runtime.
 * ClientBuilderTypes holds fixed member names, framework types and paired parameter-type/name
 * arrays for constructor signatures. ClientEnvelopBuildCache scans GrpcClient<>'s non-public
 * instance methods once, in its static constructor, and sorts them by name and shape into open
 * method handles. Each instance defines one sealed type whose base is GrpcClient<> closed over
 * that same type, then maps the open handles onto that base: six unary variants at construction,
 * the rest lazily on first use. The Build* methods read a ServiceMethod's parameters, return type
 * and flags, pick the matching base method and close its generic arguments.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

using Grpc.Core;

using SelroLia.DOCs.GRPC.Communication;
using SelroLia.DOCs.RPC.Generator;

namespace SelroLia.DOCs.GRPC.Formatters
{
	/// <summary>
	/// Типы в конструторе
	/// </summary>
	internal static class ClientBuilderTypes
	{
		public const string NativeClient_Name = "_nativeClient";
		public const string Channel_Name = "_channel";
		public const string S_ReadNotify_Name = "S_ReadNotify";

		public static readonly Type ClientFormatterType = typeof( ClientFormatter<> );
		/// <summary>
		/// ClientBaseConfiguration is a non-public nested type of Grpc.Core's ClientBase, so it can
		/// only be found by name with BindingFlags.NonPublic; if the lookup finds nothing the field
		/// is null, and so is element 1 of ClientBaseConfigurationTypes.
		/// </summary>
		public static readonly Type ClientBaseConfiguration_Type = typeof( ClientBase ).GetNestedType( "ClientBaseConfiguration", BindingFlags.NonPublic );
		/// <summary>
		/// Type.GetMethod by name alone throws AmbiguousMatchException when GrpcUtils has more than
		/// one public overload with that name, and returns null when there is none; both lookups
		/// happen when this class is first touched.
		/// </summary>
		public static readonly MethodInfo GrpcUtils_CreateChannel_Method = typeof( GrpcUtils ).GetMethod( "CreateChannel" );
		public static readonly MethodInfo GrpcUtils_CreateNamedPipeChannel_Method = typeof( GrpcUtils ).GetMethod( "CreateNamedPipeChannel" );
		public static readonly Type ChannelType = typeof( Channel );
		public static readonly Type CallInvokerType = typeof( CallInvoker );
		public static readonly Type IGrpcClientType = typeof( IGrpcClient );
		public static readonly Type GrpcClientEnvelopeType = typeof( GrpcClientEnvelope );
		public static readonly Type GrpcMarshallerStorageType = typeof( GrpcMarshallerStorage );
		public static readonly Type GrpcClientChannelType = typeof( GrpcClientChannel<> );
		/// <summary>
		/// Each type array pairs by index with the name array below it, e.g. ChannelTypes[3] is
		/// Channel and ChannelNames[3] is "channel". The Channel and CallInvoker signatures share
		/// their first three entries and differ only in the last one.
		/// </summary>
		public static readonly Type[] ChannelTypes = new Type[ ] { ServiceTypes.StringType, ServiceTypes.ClientSettingsType, GrpcServiceTypes.ActionListNotifyArgsType, ChannelType };
		public static readonly string[] ChannelNames = new string[ ] { "serviceName", "settings", "readNotifyAction", "channel" };
		public static readonly Type[] CallInvokerTypes = new Type[ ] { ServiceTypes.StringType, ServiceTypes.ClientSettingsType, GrpcServiceTypes.ActionListNotifyArgsType, CallInvokerType };
		public static readonly string[] CallInvokerNames = new string[ ] { "serviceName", "settings", "readNotifyAction", "callInvoker" };
		/// <summary>
		/// Describes a two-parameter signature: an object named "client" followed by the non-public
		/// ClientBaseConfiguration named "configuration".
		/// </summary>
		public static readonly Type[] ClientBaseConfigurationTypes = new Type[ ] { typeof( object ), ClientBaseConfiguration_Type };
		public static readonly string[] ClientBaseConfigurationNames = new string[ ] { "client", "configuration" };
	}

	/// <summary>
	/// Кеш строителя метода Envelop.
	/// </summary>
	internal sealed class ClientEnvelopBuildCache
	{
		/// <summary>
		/// The open generic definition; every envelope type built by an instance closes it over
		/// itself.
		/// </summary>
		public static readonly Type GrpcClientType;

		#region static Методы GrpcClient

		/// <summary>
		/// Open method definitions on GrpcClient&lt;&gt;, filled once by the static constructor.
		/// They can't be called or closed for an envelope until they are mapped with
		/// TypeBuilder.GetMethod. Any name the scan doesn't meet leaves its field null.
		/// </summary>
		private static readonly MethodInfo _grpcClientUnaryMethod;
		private static readonly MethodInfo _grpcClientUnaryRequestMethod;
		private static readonly MethodInfo _grpcClientUnaryResponseMethod;
		private static readonly MethodInfo _grpcClientUnaryWrapperMethod;
		private static readonly MethodInfo _grpcClientUnaryActionMethod;
		private static readonly MethodInfo _grpcClientUnaryActionRequestMethod;
		private static readonly MethodInfo _grpcClientUnaryOneWayMethod;
		private static readonly MethodInfo _grpcClientUnaryOneWayRequestMethod;

		private static readonly MethodInfo _grpcClientClientStreamingMethod;
		private static readonly MethodInfo _grpcClientClientStreamingWrapperMethod;

		private static readonly MethodInfo _grpcClientServerStreamingMethod;
		private static readonly MethodInfo _grpcClientServerStreamingWrapperMethod;

		private static readonly MethodInfo _grpcClientDuplexStreamingMethod;

		private static readonly MethodInfo _grpcClientNotifyMethod;
		private static readonly MethodInfo _grpcClientNotifyActionMethod;

		private static readonly MethodInfo _grpcClientFeedbackMethod;

		private static readonly MethodInfo _grpcClientRequestMessageMethod;
		private static readonly MethodInfo _grpcClientRequestMessageParMethod;
		private static readonly MethodInfo _grpcClientRequestMessageRetMethod;
		private static readonly MethodInfo _grpcClientRequestMessageParRetMethod;

		private static readonly MethodInfo _grpcClientResponseMessageMethod;
		private static readonly MethodInfo _grpcClientResponseMessageParMethod;
		private static readonly MethodInfo _grpcClientResponseMessageRetMethod;
		private static readonly MethodInfo _grpcClientResponseMessageParRetMethod;

		private static readonly MethodInfo _grpcClientDuplexMessageMethod;
		private static readonly MethodInfo _grpcClientDuplexMessageParMethod;
		private static readonly MethodInfo _grpcClientDuplexMessageRetMethod;
		private static readonly MethodInfo _grpcClientDuplexMessageParRetMethod;

		#endregion

		/// <summary>
		/// The type being emitted; it is also the generic argument of its own base type.
		/// </summary>
		public readonly TypeBuilder Builder;
		public readonly Type BaseGenericType;

		/// <summary>
		/// Resolved on BaseGenericType in the constructor, so they are ready for BuildUnaryMethod.
		/// </summary>
		private readonly MethodInfo _unaryMethod;
		private readonly MethodInfo _unaryRequestMethod;
		private readonly MethodInfo _unaryResponseMethod;
		private readonly MethodInfo _unaryWrapperMethod;
		private readonly MethodInfo _unaryActionMethod;
		private readonly MethodInfo _unaryActionRequestMethod;

		/// <summary>
		/// Resolved lazily by the private properties below and kept per instance, because each is
		/// bound to this instance's BaseGenericType.
		/// </summary>
		private MethodInfo _unaryOneWayMethod;
		private MethodInfo _unaryOneWayRequestMethod;
		private MethodInfo _clientStreamingMethod;
		private MethodInfo _clientStreamingWrapperMethod;
		private MethodInfo _serverStreamingMethod;
		private MethodInfo _serverStreamingWrapperMethod;
		private MethodInfo _duplexStreamingMethod;
		private MethodInfo _notifyMethod;
		private MethodInfo _notifyActionMethod;
		private MethodInfo _feedbackMethod;
		private MethodInfo _requestMessageMethod;
		private MethodInfo _requestMessageParMethod;
		private MethodInfo _requestMessageRetMethod;
		private MethodInfo _requestMessageParRetMethod;
		private MethodInfo _responseMessageMethod;
		private MethodInfo _responseMessageParMethod;
		private MethodInfo _responseMessageRetMethod;
		private MethodInfo _responseMessageParRetMethod;
		private MethodInfo _duplexMessageMethod;
		private MethodInfo _duplexMessageParMethod;
		private MethodInfo _duplexMessageRetMethod;
		private MethodInfo _duplexMessageParRetMethod;

		static ClientEnvelopBuildCache()
		{
			GrpcClientType = typeof( GrpcClient<> );

			// Only non-public instance methods are examined, so public or static members with
			// these names are ignored. If a name occurs more than once and no branch tells the
			// copies apart, the last one returned by GetMethods wins.
			foreach( MethodInfo method in GrpcClientType.GetMethods( BindingFlags.NonPublic | BindingFlags.Instance ) )
			{
				switch( method.Name )
				{
					case "ExecuteUnary":
						_grpcClientUnaryMethod = method;
						break;
					case "ExecuteUnaryRequest":
						_grpcClientUnaryRequestMethod = method;
						break;
					case "ExecuteUnaryResponse":
						_grpcClientUnaryResponseMethod = method;
						break;
					case "ExecuteUnaryWrapper":
						_grpcClientUnaryWrapperMethod = method;
						break;
					case "ExecuteUnaryAction":
						_grpcClientUnaryActionMethod = method;
						break;
					case "ExecuteUnaryActionRequest":
						_grpcClientUnaryActionRequestMethod = method;
						break;
					case "ExecuteUnaryOneWay":
						_grpcClientUnaryOneWayMethod = method;
						break;
					case "ExecuteUnaryOneWayRequest":
						_grpcClientUnaryOneWayRequestMethod = method;
						break;
					case "ExecuteClientStreaming":
						_grpcClientClientStreamingMethod = method;
						break;
					case "ExecuteClientStreamingWrapper":
						_grpcClientClientStreamingWrapperMethod = method;
						break;
					case "ExecuteServerStreaming":
						_grpcClientServerStreamingMethod = method;
						break;
					case "ExecuteServerStreamingWrapper":
						_grpcClientServerStreamingWrapperMethod = method;
						break;
					case "ExecuteDuplexStreaming":
						_grpcClientDuplexStreamingMethod = method;
						break;
					case "ExecuteNotify":
						_grpcClientNotifyMethod = method;
						break;
					case "ExecuteNotifyAction":
						_grpcClientNotifyActionMethod = method;
						break;
					case "ExecuteFeedback":
						_grpcClientFeedbackMethod = method;
						break;
					// The overloads are told apart by shape. A non-generic one is the plain
					// variant and one with two generic arguments takes a parameter and a return
					// value. With one generic argument, four parameters marks the parameter-only
					// variant and any other count the return-only one.
					case "ExecuteRequestMessage":

						if( method.IsGenericMethod )
						{
							switch( method.GetGenericArguments().Length )
							{
								case 2:
									_grpcClientRequestMessageParRetMethod = method;
									break;
								default:
									if( method.GetParameters().Length == 4 )
										_grpcClientRequestMessageParMethod = method;
									else
										_grpcClientRequestMessageRetMethod = method;
									break;
							}
						}
						else
							_grpcClientRequestMessageMethod = method;

						break;
					case "ExecuteResponseMessage":

						if( method.IsGenericMethod )
						{
							switch( method.GetGenericArguments().Length )
							{
								case 2:
									_grpcClientResponseMessageParRetMethod = method;
									break;
								default:
									// The threshold here is three parameters, not four, so the
									// parameter-only ExecuteResponseMessage overload is recognised
									// by a count of 3.
									if( method.GetParameters().Length == 3 )
										_grpcClientResponseMessageParMethod = method;
									else
										_grpcClientResponseMessageRetMethod = method;
									break;
							}
						}
						else
							_grpcClientResponseMessageMethod = method;

						break;
					case "ExecuteDuplexMessage":

						if( method.IsGenericMethod )
						{
							switch( method.GetGenericArguments().Length )
							{
								case 2:
									_grpcClientDuplexMessageParRetMethod = method;
									break;
								default:
									// Same rule as ExecuteRequestMessage: a one-generic-argument
									// overload with four parameters is the parameter-only variant.
									if( method.GetParameters().Length == 4 )
										_grpcClientDuplexMessageParMethod = method;
									else
										_grpcClientDuplexMessageRetMethod = method;
									break;
							}
						}
						else
							_grpcClientDuplexMessageMethod = method;

						break;
				}
			}
		}

		public ClientEnvelopBuildCache( Type clientBaseType )
		{
			// The class name comes from a fixed namespace, the client base type and the suffix
			// "Envelop".
			string name = SelroLia.DOCs.Common.DynamicAssembly.BuilderHelper.CreateClassName( "SelroLia.DOCs.GRPC.Service", clientBaseType, "Envelop" );
			Builder = DynamicAssemblyHolder.Builder.DefineType( name, TypeAttributes.Public | TypeAttributes.BeforeFieldInit | TypeAttributes.AutoClass | TypeAttributes.Sealed );
			// MakeGenericType needs the TypeBuilder itself as the argument, so the type is defined
			// first and SetParent is called afterwards, instead of passing the parent to
			// DefineType.
			BaseGenericType = GrpcClientType.MakeGenericType( Builder );
			Builder.SetParent( BaseGenericType );

			// Members of a generic type instantiated over an unfinished TypeBuilder can't be
			// looked up through normal reflection. TypeBuilder.GetMethod maps each open definition
			// onto BaseGenericType instead.
			_unaryMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryMethod );
			_unaryRequestMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryRequestMethod );
			_unaryResponseMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryResponseMethod );
			_unaryWrapperMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryWrapperMethod );
			_unaryActionMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryActionMethod );
			_unaryActionRequestMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryActionRequestMethod );
		}

		/// <summary>
		/// Asks the shared helper for a non-public instance constructor of GrpcClient&lt;&gt; whose
		/// parameter types match types, bound to this envelope's BaseGenericType.
		/// </summary>
		public ConstructorInfo GenerateCtor( Type[] types )
		{
			return SelroLia.DOCs.Common.DynamicAssembly.BuilderHelper.GetBaseGenericCtor( GrpcClientType, BaseGenericType, BindingFlags.NonPublic | BindingFlags.Instance, types );
		}

		/// <summary>
		/// The ?? pattern returns the stored handle, or resolves it on BaseGenericType, stores it
		/// and returns it, so each lookup runs at most once per instance.
		/// </summary>
		private MethodInfo UnaryOneWayMethod => _unaryOneWayMethod ?? ( _unaryOneWayMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryOneWayMethod ) );
		private MethodInfo UnaryOneWayRequestMethod => _unaryOneWayRequestMethod ?? ( _unaryOneWayRequestMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientUnaryOneWayRequestMethod ) );

		/// <summary>
		/// Selects among eight unary variants by parameter count, void return, IsOneWay and
		/// IsWrapperResultType. Example: a method (int a, string b) returning Foo, with no wrapper
		/// result, packs its parameters into one type W and yields _unaryMethod closed as &lt;W,
		/// Foo&gt;.
		/// </summary>
		public MethodInfo BuildUnaryMethod( ServiceMethod method )
		{
			MethodInfo grpcMethod;

			// Exactly one parameter is passed as its own type. Zero parameters, like two or more,
			// go through BuildParametersWrapper.
			if( method.Parameters.Count == 1 )
			{
				Type type = method.Parameters[ 0 ].Type;

				// IsOneWay is consulted only for void methods, which close over the request type
				// alone.
				if( method.IsVoidReturnType )
					grpcMethod = ( method.IsOneWay ? UnaryOneWayRequestMethod : _unaryActionRequestMethod ).MakeGenericMethod( type );
				else
					grpcMethod = ( BuilderExtensions.IsWrapperResultType( method ) ? _unaryWrapperMethod : _unaryRequestMethod ).MakeGenericMethod( type, method.ReturnType );
			}
			else
			{
				Type type = method.BuildParametersWrapper();

				if( method.IsVoidReturnType )
					grpcMethod = ( method.IsOneWay ? UnaryOneWayMethod : _unaryActionMethod ).MakeGenericMethod( type );
				else
					grpcMethod = ( BuilderExtensions.IsWrapperResultType( method ) ? _unaryResponseMethod : _unaryMethod ).MakeGenericMethod( type, method.ReturnType );
			}

			return grpcMethod;
		}

		private MethodInfo ClientStreamingMethod => _clientStreamingMethod ?? ( _clientStreamingMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientClientStreamingMethod ) );
		private MethodInfo ClientStreamingWrapperMethod => _clientStreamingWrapperMethod ?? ( _clientStreamingWrapperMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientClientStreamingWrapperMethod ) );

		/// <summary>
		/// Parameters[0] is read unconditionally, so a client-streaming method must declare at
		/// least one parameter. The generic arguments are that parameter's type and ReturnType.
		/// </summary>
		public MethodInfo BuildClientStreamingMethod( ServiceMethod method )
		{
			Type type = method.Parameters[ 0 ].Type;
			return ( BuilderExtensions.IsWrapperResultType( method ) ? ClientStreamingWrapperMethod : ClientStreamingMethod ).MakeGenericMethod( type, method.ReturnType );
		}

		private MethodInfo ServerStreamingMethod => _serverStreamingMethod ?? ( _serverStreamingMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientServerStreamingMethod ) );
		private MethodInfo ServerStreamingWrapperMethod => _serverStreamingWrapperMethod ?? ( _serverStreamingWrapperMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientServerStreamingWrapperMethod ) );

		/// <summary>
		/// A single parameter picks the Wrapper variant with its own type. Any other count packs
		/// the parameters with BuildParametersWrapper and picks the plain variant.
		/// IsWrapperResultType isn't consulted here.
		/// </summary>
		public MethodInfo BuildServerStreamingMethod( ServiceMethod method )
		{
			MethodInfo grpcMethod;

			if( method.Parameters.Count == 1 )
			{
				Type type = method.Parameters[ 0 ].Type;
				grpcMethod = ServerStreamingWrapperMethod.MakeGenericMethod( type, method.ReturnType );
			}
			else
			{
				Type type = method.BuildParametersWrapper();
				grpcMethod = ServerStreamingMethod.MakeGenericMethod( type, method.ReturnType );
			}

			return grpcMethod;
		}

		private MethodInfo DuplexStreamingMethod => _duplexStreamingMethod ?? ( _duplexStreamingMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientDuplexStreamingMethod ) );

		public MethodInfo BuildDuplexStreamingMethod( ServiceMethod method )
		{
			// Closes over the first parameter's type and the return type, so at least one
			// parameter is required.
			return DuplexStreamingMethod.MakeGenericMethod( method.Parameters[ 0 ].Type, method.ReturnType );
		}

		private MethodInfo NotifyMethod => _notifyMethod ?? ( _notifyMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientNotifyMethod ) );
		private MethodInfo NotifyActionMethod => _notifyActionMethod ?? ( _notifyActionMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientNotifyActionMethod ) );

		public MethodInfo BuildNotifyMethod( ServiceMethod method )
		{
			// A non-void method closes ExecuteNotify over its return type. A void one gets
			// ExecuteNotifyAction as resolved, with no generic arguments applied.
			return ( !method.IsVoidReturnType ) ? NotifyMethod.MakeGenericMethod( method.ReturnType ) : NotifyActionMethod;
		}

		private MethodInfo FeedbackMethod => _feedbackMethod ?? ( _feedbackMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientFeedbackMethod ) );

		public MethodInfo BuildFeedbackMethod( ServiceMethod method )
		{
			// The generic arguments go return type first, then the first parameter's type, which
			// is the reverse of the other Build methods.
			return FeedbackMethod.MakeGenericMethod( method.ReturnType, method.Parameters[ 0 ].Type );
		}

		private MethodInfo RequestMessageMethod => _requestMessageMethod ?? ( _requestMessageMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientRequestMessageMethod ) );
		private MethodInfo RequestMessageParMethod => _requestMessageParMethod ?? ( _requestMessageParMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientRequestMessageParMethod ) );
		private MethodInfo RequestMessageRetMethod => _requestMessageRetMethod ?? ( _requestMessageRetMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientRequestMessageRetMethod ) );
		private MethodInfo RequestMessageParRetMethod => _requestMessageParRetMethod ?? ( _requestMessageParRetMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientRequestMessageParRetMethod ) );

		/// <summary>
		/// Four-way choice: at least one parameter or none, crossed with void or non-void. Only
		/// Parameters[0] is used, so any further parameters don't affect the result. Example: (Req
		/// r) returning Resp yields the Par+Ret variant closed as &lt;Req, Resp&gt;; no parameters
		/// and void yields the non-generic plain variant.
		/// </summary>
		public MethodInfo BuildRequestMessageMethod( ServiceMethod method )
		{
			if( method.Parameters.Count > 0 )
				return !method.IsVoidReturnType ? RequestMessageParRetMethod.MakeGenericMethod( method.Parameters[ 0 ].Type, method.ReturnType ) : RequestMessageParMethod.MakeGenericMethod( method.Parameters[ 0 ].Type );
			else
				return !method.IsVoidReturnType ? RequestMessageRetMethod.MakeGenericMethod( method.ReturnType ) : RequestMessageMethod;
		}

		private MethodInfo ResponseMessageMethod => _responseMessageMethod ?? ( _responseMessageMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientResponseMessageMethod ) );
		private MethodInfo ResponseMessageParMethod => _responseMessageParMethod ?? ( _responseMessageParMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientResponseMessageParMethod ) );
		private MethodInfo ResponseMessageRetMethod => _responseMessageRetMethod ?? ( _responseMessageRetMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientResponseMessageRetMethod ) );
		private MethodInfo ResponseMessageParRetMethod => _responseMessageParRetMethod ?? ( _responseMessageParRetMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientResponseMessageParRetMethod ) );

		/// <summary>
		/// Same four-way choice as BuildRequestMessageMethod, applied to the ExecuteResponseMessage
		/// family.
		/// </summary>
		public MethodInfo BuildResponseMessageMethod( ServiceMethod method )
		{
			if( method.Parameters.Count > 0 )
				return !method.IsVoidReturnType ? ResponseMessageParRetMethod.MakeGenericMethod( method.Parameters[ 0 ].Type, method.ReturnType ) : ResponseMessageParMethod.MakeGenericMethod( method.Parameters[ 0 ].Type );
			else
				return !method.IsVoidReturnType ? ResponseMessageRetMethod.MakeGenericMethod( method.ReturnType ) : ResponseMessageMethod;
		}

		private MethodInfo DuplexMessageMethod => _duplexMessageMethod ?? ( _duplexMessageMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientDuplexMessageMethod ) );
		private MethodInfo DuplexMessageParMethod => _duplexMessageParMethod ?? ( _duplexMessageParMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientDuplexMessageParMethod ) );
		private MethodInfo DuplexMessageRetMethod => _duplexMessageRetMethod ?? ( _duplexMessageRetMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientDuplexMessageRetMethod ) );
		private MethodInfo DuplexMessageParRetMethod => _duplexMessageParRetMethod ?? ( _duplexMessageParRetMethod = TypeBuilder.GetMethod( BaseGenericType, _grpcClientDuplexMessageParRetMethod ) );

		/// <summary>
		/// Same four-way choice again, for the ExecuteDuplexMessage family; only the first
		/// parameter's type is used.
		/// </summary>
		public MethodInfo BuildDuplexMessageMethod( ServiceMethod method )
		{
			if( method.Parameters.Count > 0 )
				return !method.IsVoidReturnType ? DuplexMessageParRetMethod.MakeGenericMethod( method.Parameters[ 0 ].Type, method.ReturnType ) : DuplexMessageParMethod.MakeGenericMethod( method.Parameters[ 0 ].Type );
			else
				return !method.IsVoidReturnType ? DuplexMessageRetMethod.MakeGenericMethod( method.ReturnType ) : DuplexMessageMethod;
		}
	}
}
