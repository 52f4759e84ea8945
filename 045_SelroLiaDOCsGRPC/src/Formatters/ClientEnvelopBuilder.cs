/*
 * Emits, at run time, an envelope type derived from a given client base type, with one protected
 * internal stub per service method that forwards its arguments to a helper method supplied by
 * ClientEnvelopBuildCache. Build first adds the constructors and a NewInstance factory. Then, for
 * each ServiceMethod, it picks an emitter by OperationType; the emitter asks the cache for the
 * matching execute or factory method and wraps it in a short IL body. Each stub is stored back
 * into ServiceMethod.BuildMethod. CreateType runs only after every member is defined, because a
 * TypeBuilder accepts no new members once its type is created.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using Grpc.Core;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Formatters
{
	internal static class ClientEnvelopBuilder
	{
		public static Type Build(Type clientBaseType, List<ServiceMethod> methods)
		{
			// The cache wraps the TypeBuilder for the new type and supplies base constructors and
			// execute methods; every step below defines members on its Builder.
			var builder = new ClientEnvelopBuildCache(clientBaseType);

			BuildCtors(builder);

			foreach (var serviceMethod in methods)
			{
				// Assigning BuildMethod changes the caller's ServiceMethod objects, so the list
				// carries the emitted stubs out of this call. An OperationType with no case throws
				// NotSupportedException and stops the build before CreateType.
				serviceMethod.BuildMethod = serviceMethod.Type switch
				{
					OperationType.Unary => BuildUnaryMethod(serviceMethod, builder),
					OperationType.ClientStreaming => BuildClientStreamingMethod(serviceMethod, builder),
					OperationType.ServerStreaming => BuildServerStreamingMethod(serviceMethod, builder),
					OperationType.DuplexStreaming => BuildDuplexStreamingMethod(serviceMethod, builder),
					OperationType.Notify => BuildNotifyMethod(serviceMethod, builder),
					OperationType.Feedback => BuildFeedbackMethod(serviceMethod, builder),
					OperationType.RequestMessage => BuildRequestMessageMethod(serviceMethod, builder),
					OperationType.ResponseMessage => BuildResponseMessageMethod(serviceMethod, builder),
					OperationType.DuplexMessage => BuildDuplexMessageMethod(serviceMethod, builder),
					_ => throw new NotSupportedException(serviceMethod.Type.EnumToString()),
				};
			}

			return builder.Builder.CreateType();
		}

		private static void BuildCtors(ClientEnvelopBuildCache cache)
		{
			// Both forwarding constructors are protected internal, since FamANDAssem | Family
			// gives FamORAssem. Each passes this plus four arguments to the base constructor of
			// the same signature, so ChannelTypes and CallInvokerTypes must each hold exactly four
			// types.
			var ctor1 = cache.Builder.DefineConstructor(
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.HasThis,
				ClientBuilderTypes.ChannelTypes);
			BuilderHelper.DefineParameterNames(ctor1, ClientBuilderTypes.ChannelNames);
			var iL1 = ctor1.GetILGenerator();
			iL1.Emit(OpCodes.Ldarg_0);
			iL1.Emit(OpCodes.Ldarg_1);
			iL1.Emit(OpCodes.Ldarg_2);
			iL1.Emit(OpCodes.Ldarg_3);
			// Ldarg_S is needed for the fourth argument because the short Ldarg forms stop at
			// Ldarg_3.
			iL1.Emit(OpCodes.Ldarg_S, Convert.ToByte(4));
			iL1.Emit(OpCodes.Call, cache.GenerateCtor(ClientBuilderTypes.ChannelTypes));
			iL1.Emit(OpCodes.Ret);

			var ctor2 = cache.Builder.DefineConstructor(
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.HasThis,
				ClientBuilderTypes.CallInvokerTypes);
			BuilderHelper.DefineParameterNames(ctor2, ClientBuilderTypes.CallInvokerNames);
			var iL2 = ctor2.GetILGenerator();
			iL2.Emit(OpCodes.Ldarg_0);
			iL2.Emit(OpCodes.Ldarg_1);
			iL2.Emit(OpCodes.Ldarg_2);
			iL2.Emit(OpCodes.Ldarg_3);
			iL2.Emit(OpCodes.Ldarg_S, Convert.ToByte(4));
			iL2.Emit(OpCodes.Call, cache.GenerateCtor(ClientBuilderTypes.CallInvokerTypes));
			iL2.Emit(OpCodes.Ret);

			// The private constructor forwards its two arguments to the base constructor with the
			// configuration signature and is reached only through NewInstance.
			var ctor = cache.Builder.DefineConstructor(
				MethodAttributes.Private | MethodAttributes.HideBySig, CallingConventions.Standard,
				ClientBuilderTypes.ClientBaseConfigurationTypes);
			BuilderHelper.DefineParameterNames(ctor, ClientBuilderTypes.ClientBaseConfigurationNames);
			var iL = ctor.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldarg_1);
			iL.Emit(OpCodes.Ldarg_2);
			iL.Emit(OpCodes.Call, cache.GenerateCtor(ClientBuilderTypes.ClientBaseConfigurationTypes));
			iL.Emit(OpCodes.Ret);

#pragma warning disable CA2000 // Используйте объекты повторно или очищайте их перед потерей области
			var ctor0 = ctor;
#pragma warning restore CA2000 // Используйте объекты повторно или очищайте их перед потерей области
			// NewInstance is virtual and sealed and returns the envelope type itself. Its body
			// pushes this and the configuration as the two constructor arguments, so each new
			// envelope is built from the current instance plus a configuration.
			var method = cache.Builder.DefineMethod(
				"NewInstance",
				MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig,
				cache.Builder, new[] { ClientBuilderTypes.ClientBaseConfiguration_Type });
			BuilderHelper.DefineParameterName(method, "configuration");
			var iL0 = method.GetILGenerator();
			iL0.Emit(OpCodes.Ldarg_0);
			iL0.Emit(OpCodes.Ldarg_1);
			iL0.Emit(OpCodes.Newobj, ctor0);
			iL0.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Shared emitter for unary and server-streaming stubs: the execute method receives this,
		/// the service method name, one parameters wrapper and the call context, in that order.
		/// </summary>
		private static MethodInfo BuildMethodCore(
			TypeBuilder builder,
			ServiceMethod serviceMethod, Type returnType,
			MethodInfo executeMethod)
		{
			var method = builder.DefineMethod(
				serviceMethod.Name,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
				returnType,
				serviceMethod.GetParameterTypes(ServiceTypes.ClientCallContextType));
			// The context parameter is appended after the service parameters, which is why it is
			// loaded at index Parameters.Count + 1.
			BuilderHelper.DefineParameterNames(method, serviceMethod.GetParameterNames("context"));

			var iL = method.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldstr, serviceMethod.Name);
			// With no parameters, the static ParametersWrapper instance is pushed instead of
			// creating a wrapper.
			if (serviceMethod.Parameters.Count == 0)
			{
				iL.Emit(OpCodes.Ldsfld, ServiceTypes.ParametersWrapper_Instance_Field);
			}
			else
			{
				// Argument 0 is this, so service parameters occupy indexes 1..N. For (int a,
				// string b) the stub loads args 1 and 2, calls the wrapper's create method, then
				// loads the context at index 3.
				for (int i = 1; i <= serviceMethod.Parameters.Count; i++)
					BuilderHelper.EmitLdarg(iL, i);
#pragma warning disable CA1305 // Укажите IFormatProvider
				iL.Emit(OpCodes.Call, serviceMethod.GetWrapperCreateMethod());
#pragma warning restore CA1305 // Укажите IFormatProvider
			}
			BuilderHelper.EmitLdarg(iL, serviceMethod.Parameters.Count + 1);
			iL.Emit(OpCodes.Call, executeMethod);
			iL.Emit(OpCodes.Ret);

			return method;
		}
		/// <summary>
		/// Streaming stubs take only the call context; the execute method receives this, the method
		/// name and that context.
		/// </summary>
		private static MethodInfo BuildClientStreamingMethodCore(
			TypeBuilder builder,
			ServiceMethod serviceMethod, Type returnType,
			MethodInfo executeMethod)
		{
			var method = builder.DefineMethod(
				serviceMethod.Name,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
				returnType,
				ServiceTypes.ClientCallContextArrayType);
			BuilderHelper.DefineParameterName(method, "context");

			var iL = method.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldstr, serviceMethod.Name);
			iL.Emit(OpCodes.Ldarg_1);
			iL.Emit(OpCodes.Call, executeMethod);
			iL.Emit(OpCodes.Ret);

			return method;
		}
		/// <summary>
		/// The argument list comes from the caller. The stub always forwards the first two
		/// arguments and a third only when the service method has parameters, so parameterTypes
		/// must have that many entries and executeMethod must accept them after this and the name.
		/// </summary>
		private static MethodInfo BuildRequestMessageMethodCore(
			TypeBuilder builder,
			ServiceMethod serviceMethod, Type returnType,
			Type[] parameterTypes, string[] parameterNames,
			MethodInfo executeMethod)
		{
			var method = builder.DefineMethod(
				serviceMethod.Name,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
				returnType,
				parameterTypes);
			BuilderHelper.DefineParameterNames(method, parameterNames);

			var iL = method.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldstr, serviceMethod.Name);
			iL.Emit(OpCodes.Ldarg_1);
			iL.Emit(OpCodes.Ldarg_2);
			if (serviceMethod.Parameters.Count > 0)
				iL.Emit(OpCodes.Ldarg_3);
			iL.Emit(OpCodes.Call, executeMethod);
			iL.Emit(OpCodes.Ret);

			return method;
		}
		/// <summary>
		/// Same as the request-message form, but with one argument always forwarded and a second
		/// only when the service method has parameters.
		/// </summary>
		private static MethodInfo BuildResponseMessageMethodCore(
			TypeBuilder builder,
			ServiceMethod serviceMethod, Type returnType,
			Type[] parameterTypes, string[] parameterNames,
			MethodInfo executeMethod)
		{
			var method = builder.DefineMethod(
				serviceMethod.Name,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
				returnType,
				parameterTypes);
			BuilderHelper.DefineParameterNames(method, parameterNames);

			var iL = method.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldstr, serviceMethod.Name);
			iL.Emit(OpCodes.Ldarg_1);
			if (serviceMethod.Parameters.Count > 0)
				iL.Emit(OpCodes.Ldarg_2);
			iL.Emit(OpCodes.Call, executeMethod);
			iL.Emit(OpCodes.Ret);

			return method;
		}

		private static MethodInfo BuildUnaryMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// One-way unary calls get a void stub; all others get the ValueTask-based return type
			// from the ServiceMethod.
			var returnType = serviceMethod.IsOneWay ? ServiceTypes.VoidType : serviceMethod.GetValueTaskReturnType();
			var executeMethod = cache.BuildUnaryMethod(serviceMethod);
			return BuildMethodCore(cache.Builder, serviceMethod, returnType, executeMethod);
		}
		private static MethodInfo BuildClientStreamingMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// Parameters[0] must exist: its type becomes the request type argument of the
			// streaming call, paired with the method's ReturnType.
			var returnType = ServiceTypes.StreamingCallType.MakeGenericType(serviceMethod.Parameters[0].Type, serviceMethod.ReturnType);
			var executeMethod = cache.BuildClientStreamingMethod(serviceMethod);
			return BuildClientStreamingMethodCore(cache.Builder, serviceMethod, returnType, executeMethod);
		}
		private static MethodInfo BuildServerStreamingMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// The stub returns a ValueTask of a response reader over ReturnType, yet still wraps
			// ordinary parameters through BuildMethodCore.
			var returnType = ServiceTypes.TValueTaskType.MakeGenericType(
				ServiceTypes.ResponseReaderType.MakeGenericType(serviceMethod.ReturnType));
			var executeMethod = cache.BuildServerStreamingMethod(serviceMethod);
			return BuildMethodCore(cache.Builder, serviceMethod, returnType, executeMethod);
		}
		private static MethodInfo BuildDuplexStreamingMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// Like client streaming, this needs a first parameter and reuses the context-only
			// stub.
			var returnType = ServiceTypes.DuplexStreamingCallType.MakeGenericType(
				serviceMethod.Parameters[0].Type, serviceMethod.ReturnType);
			var executeMethod = cache.BuildDuplexStreamingMethod(serviceMethod);
			return BuildClientStreamingMethodCore(cache.Builder, serviceMethod, returnType, executeMethod);
		}
		private static MethodInfo BuildNotifyMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// Notify stubs take no call context. They accept a ServiceClient and a raise delegate
			// of the method's action type, then return INotifyArgs from the cache's factory,
			// called with this, the name, the client and the raise delegate.
			var raiseType = serviceMethod.GetActionReturnType();
			var factoryMethod = cache.BuildNotifyMethod(serviceMethod);

			var method = cache.Builder.DefineMethod(
				serviceMethod.Name,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
				GrpcServiceTypes.INotifyArgsType,
				new[] { ServiceTypes.ServiceClientType, raiseType });
			BuilderHelper.DefineParameterNames(method, "client", "raise");

			var iL = method.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldstr, serviceMethod.Name);
			iL.Emit(OpCodes.Ldarg_1);
			iL.Emit(OpCodes.Ldarg_2);
			iL.Emit(OpCodes.Call, factoryMethod);
			iL.Emit(OpCodes.Ret);

			return method;
		}
		private static MethodInfo BuildFeedbackMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// Same shape as Notify, except the raise delegate has the feedback Func type.
			var raiseType = serviceMethod.GetFuncFeedbackType();
			var factoryMethod = cache.BuildFeedbackMethod(serviceMethod);

			var method = cache.Builder.DefineMethod(
				serviceMethod.Name,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
				GrpcServiceTypes.INotifyArgsType,
				new[] { ServiceTypes.ServiceClientType, raiseType });
			BuilderHelper.DefineParameterNames(method, "client", "raise");
			var iL = method.GetILGenerator();
			iL.Emit(OpCodes.Ldarg_0);
			iL.Emit(OpCodes.Ldstr, serviceMethod.Name);
			iL.Emit(OpCodes.Ldarg_1);
			iL.Emit(OpCodes.Ldarg_2);
			iL.Emit(OpCodes.Call, factoryMethod);
			iL.Emit(OpCodes.Ret);

			return method;
		}
		private static MethodInfo BuildRequestMessageMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			var parameterTypes = serviceMethod.GetRequestMessageParameters();
			var parameterNames = serviceMethod.GetRequestMessageNames();
			var returnType = serviceMethod.GetValueTaskReturnType();

			var executeMethod = cache.BuildRequestMessageMethod(serviceMethod);
			return BuildRequestMessageMethodCore(cache.Builder,
				serviceMethod, returnType,
				parameterTypes, parameterNames,
				executeMethod);
		}
		private static MethodInfo BuildResponseMessageMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			var parameterTypes = serviceMethod.GetResponseMessageParameters();
			var parameterNames = serviceMethod.GetResponseMessageNames();
			var returnType = serviceMethod.GetValueTaskResponseMessageReturnType();

			var executeMethod = cache.BuildResponseMessageMethod(serviceMethod);
			return BuildResponseMessageMethodCore(cache.Builder,
				serviceMethod, returnType,
				parameterTypes, parameterNames,
				executeMethod);
		}
		private static MethodInfo BuildDuplexMessageMethod(ServiceMethod serviceMethod, ClientEnvelopBuildCache cache)
		{
			// Duplex message stubs take the request-message parameter shape with the
			// response-message result type, so they reuse the request-message emitter.
			var parameterTypes = serviceMethod.GetRequestMessageParameters();
			var parameterNames = serviceMethod.GetRequestMessageNames();
			var returnType = serviceMethod.GetValueTaskResponseMessageReturnType();

			var executeMethod = cache.BuildDuplexMessageMethod(serviceMethod);
			return BuildRequestMessageMethodCore(cache.Builder,
				serviceMethod, returnType,
				parameterTypes, parameterNames,
				executeMethod);
		}
	}
}
