/*
 * Maps ServiceMethod descriptions to the request and response types used on the gRPC side and
 * recognises server unary handler methods. Message-style operations use GrpcMessage of the payload
 * type or, when there is no payload type, the segment-byte wrapper. Every other operation uses
 * parameter wrappers or the raw return type.
 */
using System;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Formatters
{
	internal static class GrpcServiceMethodExtensions
	{
		public static Type BuildMessageType(this Type type)
		{
			// A null type means there is no payload.
			if (type != null)
				return GrpcServiceTypes.GrpcMessageType.MakeGenericType(type);

			return ServiceTypes.SegmentByteParametersWrapperType;
		}
		public static Type BuildParameterMethodType(this ServiceMethod method)
		{
			Type result;
			switch (method.Type)
			{
				case OperationType.RequestMessage:
				case OperationType.DuplexMessage:
					// Only the first parameter becomes the message payload; with no parameters,
					// null selects the segment-byte wrapper.
					result = method.Parameters.Count == 0 ? null : method.Parameters[0].Type;
					result = BuildMessageType(result);
					break;
				default:
					result = method.BuildParametersWrapper();
					break;
			}
			return result;
		}
		public static Type BuildReturnMethodType(this ServiceMethod method)
		{
			switch (method.Type)
			{
				case OperationType.ResponseMessage:
				case OperationType.DuplexMessage:
				{
					// Void and Stream returns both fall back to the segment-byte wrapper.
					return BuildMessageType(method.IsVoidReturnType || method.ReturnType == ServiceTypes.StreamType ? null : method.ReturnType);
				}

				default:
					// A void result becomes the empty parameters wrapper.
					if (method.IsVoidReturnType)
						return WrapperExtensions.BuildParametersWrapper();

					// Server streaming, duplex streaming, Notify and Feedback always wrap the
					// single return type. Every other kind wraps it only when IsWrapperResultType
					// says so and otherwise uses the raw type.
					return method.Type switch
					{
						OperationType.ServerStreaming or OperationType.DuplexStreaming or OperationType.Notify or OperationType.Feedback =>
						WrapperExtensions.BuildParametersWrapper(new[] { method.ReturnType }),
						_ => method.IsWrapperResultType() ? WrapperExtensions.BuildParametersWrapper(new[] { method.ReturnType }) : method.ReturnType,
					};
			}
		}

		public static ServiceMethod GetGrpcServerUnaryMethod(MethodInfo method)
		{
			// public Task<WrapperXXXX> XXX(WrapperXXXX request, GrpcServerCallContext context)
			// public Task<WrapperXXXX> XXX(TWrapperXXXX<T> request, GrpcServerCallContext context)
			var parameters = method.GetParameters();
			var returnType = method.ReturnType;
			// A method is accepted only if it returns a generic Task, takes two parameters, has a
			// first parameter implementing the parameters wrapper interface and has a
			// GrpcServerCallContext second parameter.
			if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == ServiceTypes.TTaskType)
			{
				if (parameters.Length == 2 && parameters[0].ParameterType.GetInterfaces().Contains(ServiceTypes.IParametersWrapperType) &&
					parameters[1].ParameterType == GrpcServiceTypes.GrpcServerCallContextType)
				{
					var taskArg = returnType.GetGenericArguments()[0];

					// ParametersWrapper maps to void, the generic parameters wrapper maps to its
					// type argument, and any other task result is taken as is.
					var returnArg = taskArg == ServiceTypes.ParametersWrapperType ? ServiceTypes.VoidType
						: (taskArg.IsGenericType && taskArg.GetGenericTypeDefinition() == ServiceTypes.TParametersWrapperType ? taskArg.GetGenericArguments()[0] : taskArg);

					var parameter = parameters[0].ParameterType.IsGenericType ? parameters[0].ParameterType.GetGenericArguments() : Type.EmptyTypes;
					// Parameter types come from the request wrapper's generic arguments, named
					// par1, par2 and so on. A wrapper with arguments (int, string) yields par1:int
					// and par2:string; a non-generic wrapper yields none.
					var parameterList = parameter.Select((t, i) => new ServiceMethod.Parameter(String.Format("par{0}", i + 1), t)).ToList();
					return new ServiceMethod(
						method.Name, returnArg, OperationType.Unary, parameterList, method, true, false)
					{ BuildMethod = method, };
				}
			}
			// Any other signature is rejected with the method's name.
			throw new NotSupportedException(method.Name);
		}
	}
}
