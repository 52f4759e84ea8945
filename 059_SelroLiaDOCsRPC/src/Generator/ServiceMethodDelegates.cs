using System;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// Delegate types (and their constructors) the transport builders wrap service methods in,
    /// and the parameter-wrapper factory of a method.
    /// </summary>
    public static class ServiceMethodDelegates
    {
        /// <summary>
        /// The raise method of a notification: Action, or Action of the notified value.
        /// </summary>
        public static Type GetActionReturnType(this ServiceMethod method)
        {
            return method.IsVoidReturnType ? typeof(Action) : typeof(Action<>).MakeGenericType(method.ReturnType);
        }

        public static ConstructorInfo GetActionReturnCtor(this ServiceMethod method)
        {
            return GetDelegateCtor(method.GetActionReturnType());
        }

        /// <summary>
        /// The raise method of a feedback: it takes the value the server sends (ReturnType) and
        /// answers asynchronously with the parameter type.
        /// </summary>
        public static Type GetFuncFeedbackType(this ServiceMethod method)
        {
            Type answer = method.Parameters.Count == 0
                ? ServiceTypes.ValueTaskType
                : ServiceTypes.TValueTaskType.MakeGenericType(method.Parameters[0].Type);

            return method.IsVoidReturnType
                ? typeof(Func<>).MakeGenericType(answer)
                : typeof(Func<,>).MakeGenericType(method.ReturnType, answer);
        }

        public static ConstructorInfo GetFuncFeedbackCtor(this ServiceMethod method)
        {
            return GetDelegateCtor(method.GetFuncFeedbackType());
        }

        /// <summary>
        /// ValueTask of what a response-message call gives the client: the bare Stream, or
        /// Message of the value.
        /// </summary>
        public static Type GetValueTaskResponseMessageReturnType(this ServiceMethod method)
        {
            Type type = method.IsVoidReturnType ? ServiceTypes.StreamType : ServiceTypes.TMessageType.MakeGenericType(method.ReturnType);
            return ServiceTypes.TValueTaskType.MakeGenericType(type);
        }

        /// <summary>
        /// ParametersWrapper.Create closed over the method's parameter types.
        /// </summary>
        public static MethodInfo GetWrapperCreateMethod(this ServiceMethod method)
        {
            Type[] types = method.Parameters.Select(p => p.Type).ToArray();

            MethodInfo create = ServiceTypes.ParametersWrapperType
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Create" && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == types.Length);

            if (create == null)
                throw new NotSupportedException($"{method.Name}: {types.Length} parameters");

            return create.MakeGenericMethod(types);
        }

        /// <summary>
        /// The ParametersWrapper type that carries the method's parameters (the type
        /// GetWrapperCreateMethod creates).
        /// </summary>
        public static Type BuildParametersWrapper(this ServiceMethod method)
        {
            return WrapperExtensions.BuildParametersWrapper(method.Parameters.Select(p => p.Type).ToArray());
        }

        // The server-side handlers are the generated server's abstract methods; each is wrapped
        // in a Func of exactly its own signature (parameters, then the ValueTask it returns),
        // which is the shape the transports' Execute* methods take.

        public static ConstructorInfo BuildUnaryFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        public static ConstructorInfo BuildClientStreamFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        public static ConstructorInfo BuildServerStreamFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        public static ConstructorInfo BuildDuplexStreamFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        public static ConstructorInfo BuildRequestMessageFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        public static ConstructorInfo BuildResponseMessageFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        public static ConstructorInfo BuildDuplexMessageFuncServerCtor(this ServiceMethod method) => BuildServerFuncCtor(method);

        /// <summary>
        /// The callback that sends one streamed item back: Action(requestId, part, item).
        /// </summary>
        public static ConstructorInfo BuildResponseStreamActionServerCtor(this ServiceMethod method)
        {
            return WrapperExtensions.BuildActionCtor(ServiceTypes.GuidType, ServiceTypes.IntType, method.ReturnType);
        }

        private static ConstructorInfo BuildServerFuncCtor(ServiceMethod method)
        {
            if (method.Method == null)
                throw new InvalidOperationException(method.Name);

            Type[] types = method.Method.GetParameters()
                .Select(p => p.ParameterType)
                .Concat(new[] { method.Method.ReturnType })
                .ToArray();

            return WrapperExtensions.BuildFuncCtor(types);
        }

        private static ConstructorInfo GetDelegateCtor(Type delegateType)
        {
            return delegateType.GetConstructor(new[] { typeof(object), typeof(IntPtr) });
        }
    }
}
