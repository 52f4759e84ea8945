/*
 * Derives method names, closed generic types and delegate constructors for service methods, using
 * only the parameters, return type and async, void and one-way flags that a ServiceMethod exposes.
 * Each Build method puts parameter types in a list in a fixed order and passes the list to
 * WrapperExtensions, which returns the constructor of the matching delegate type. Server-side
 * variants put a Guid first, and most streaming ones follow it with an int. Client variants add
 * the client call context, and the list's order is the delegate's signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.RPC.Generator
{
    public static class ClientExtensions
    {
        /// <summary>
        /// A sync method keeps its name and an async one gets the "Async" suffix, so "Get" becomes
        /// "GetAsync".
        /// </summary>
        public static string GetName(this ServiceMethod method)
        {
            if (!method.IsAsync)
                return method.Name;

            return method.Name + "Async";
        }

        /// <summary>
        /// Appends "Core" after the public name, so "Get" gives "GetCore" or, when async,
        /// "GetAsyncCore".
        /// </summary>
        public static string GetCoreName(this ServiceMethod method)
        {
            if (!method.IsAsync)
                return method.Name + "Core";

            return method.Name + "AsyncCore";
        }

        /// <summary>
        /// Parameter types are appended in declaration order, after anything already in the list.
        /// </summary>
        private static void AddParameters(ServiceMethod method,  List<Type> parameterTypes)
        {
            parameterTypes.AddRange(method.Parameters.Select(p => p.Type));
        }

        /// <summary>
        /// Appends the result as the last type argument: the type GetTaskReturnType gives for
        /// async, ReturnType for a sync non-void method, and nothing for a sync void method.
        /// </summary>
        private static void AddReturnType(ServiceMethod method, List<Type> parameterTypes)
        {
            if (method.IsAsync)
            {
                parameterTypes.Add(method.GetTaskReturnType());
            }
            else if (!method.IsVoidReturnType)
            {
                parameterTypes.Add(method.ReturnType);
            }
        }

        /// <summary>
        /// Works like AddReturnType, except async methods contribute GetValueTaskReturnType instead
        /// of GetTaskReturnType.
        /// </summary>
        private static void AddStructReturnType(ServiceMethod method, List<Type> parameterTypes)
        {
            if (method.IsAsync)
            {
                parameterTypes.Add(method.GetValueTaskReturnType());
            }
            else if (!method.IsVoidReturnType)
            {
                parameterTypes.Add(method.ReturnType);
            }
        }

        /// <summary>
        /// Closes the response reader over ReturnType; for async methods that reader type is then
        /// wrapped in the generic TValueTaskType.
        /// </summary>
        public static Type GetResponseReaderType(this ServiceMethod method)
        {
            Type r = ServiceTypes.ResponseReaderType.MakeGenericType(method.ReturnType);

            if (!method.IsAsync)
                return r;

            return ServiceTypes.TValueTaskType.MakeGenericType(r);
        }

        public static ConstructorInfo BuildUnaryFuncCtor(this ServiceMethod method)
        {
            // Despite its name, this flag means a result type is appended: true for any async
            // method or for a sync method with a non-void return. It goes to BuildDelegateCtor
            // along with the list.
            bool async = method.IsAsync || !method.IsVoidReturnType;

            // The count only presizes the list. For example, two parameters on a non-one-way,
            // non-void method give 2 + 1 + 1 = 4: Guid, both parameter types, then the return
            // type.
            int count = method.Parameters.Count;

            if (!method.IsOneWay)
                ++count;

            if (async)
                ++count;

            List<Type> parameterTypes = new List<Type>(count);

            // Only calls that expect a reply get the leading Guid, so one-way delegates start with
            // the method's own parameters.
            if (!method.IsOneWay)
                parameterTypes.Add(ServiceTypes.GuidType);

            AddParameters(method, parameterTypes);
            AddReturnType(method, parameterTypes);

            return WrapperExtensions.BuildDelegateCtor(async, parameterTypes.GetListArray());
        }

        public static ConstructorInfo BuildUnaryFuncClientCtor(this ServiceMethod method)
        {
            bool async = method.IsAsync || !method.IsVoidReturnType;

            // The extra one is for the client call context, which every client unary delegate
            // carries.
            int count = method.Parameters.Count + 1;

            if (async)
                ++count;

            List<Type> parameterTypes = new List<Type>(count);

            AddParameters(method, parameterTypes);
            // The context sits between the method's parameters and the result type.
            parameterTypes.Add(ServiceTypes.ClientCallContextType);
            AddStructReturnType(method, parameterTypes);

            return WrapperExtensions.BuildDelegateCtor(async, parameterTypes.GetListArray());
        }

        public static ConstructorInfo BuildStreamRequestFuncCtor(this ServiceMethod method)
        {
            // Reads Parameters[0], so the method must have at least one parameter. Its type
            // follows the Guid and int arguments.
            return WrapperExtensions.BuildActionCtor(ServiceTypes.GuidType, ServiceTypes.IntType, method.Parameters[0].Type);
        }

        public static ConstructorInfo BuildStreamResponseFuncCtor(this ServiceMethod method, Type returnType = null)
        {
            // A non-null returnType replaces method.ReturnType as the result type.
            return WrapperExtensions.BuildFuncCtor(ServiceTypes.GuidType, ServiceTypes.IntType, returnType ?? method.ReturnType);
        }

        public static ConstructorInfo BuildStreamResponseAsyncFuncCtor(this ServiceMethod method, Type returnType = null)
        {
            // The result type is wrapped in the generic TTaskType, so the delegate's result is a
            // task of that type.
            return WrapperExtensions.BuildFuncCtor(ServiceTypes.GuidType, ServiceTypes.IntType, ServiceTypes.TTaskType.MakeGenericType(returnType ?? method.ReturnType));
        }

        public static ConstructorInfo BuildServerStreamFuncCtor(this ServiceMethod method)
        {
            // The capacity allows for the leading Guid and the trailing result type.
            List<Type> parameterTypes = new List<Type>(method.Parameters.Count + 2)
            {
                ServiceTypes.GuidType
            };

            parameterTypes.AddRange(method.Parameters.Select(p => p.Type));
            // The result is the int type, or TaskIntType when the method is async.
            parameterTypes.Add(method.IsAsync ? ServiceTypes.TaskIntType : ServiceTypes.IntType);

            return WrapperExtensions.BuildFuncCtor(parameterTypes.GetListArray());
        }

        public static ConstructorInfo BuildServerStreamFuncClientCtor(this ServiceMethod method)
        {
            List<Type> parameterTypes = new List<Type>(method.Parameters.Count + 2);

            parameterTypes.AddRange(method.Parameters.Select(p => p.Type));
            parameterTypes.Add(ServiceTypes.ClientCallContextType);
            // The last type is the response reader, which GetResponseReaderType wraps in a value
            // task for async methods.
            parameterTypes.Add(method.GetResponseReaderType());

            return WrapperExtensions.BuildFuncCtor(parameterTypes.GetListArray());
        }

        public static ConstructorInfo BuildClientStreamFuncClientCtor(this ServiceMethod method)
        {
            return WrapperExtensions.BuildFuncCtor(ServiceTypes.ClientCallContextType, method.GetStreamingCallType());
        }

        public static ConstructorInfo BuildDuplexStreamFuncClientCtor(this ServiceMethod method)
        {
            return WrapperExtensions.BuildFuncCtor(ServiceTypes.ClientCallContextType, method.GetDuplexStreamingCallType());
        }

        public static Type GetStreamingCallType(this ServiceMethod method)
        {
            // Closes the generic over the first parameter's type and ReturnType, in that order,
            // and requires at least one parameter.
            return ServiceTypes.StreamingCallType.MakeGenericType(method.Parameters[0].Type, method.ReturnType);
        }

        public static Type GetDuplexStreamingCallType(this ServiceMethod method)
        {
            return ServiceTypes.DuplexStreamingCallType.MakeGenericType(method.Parameters[0].Type, method.ReturnType);
        }

        public static ConstructorInfo BuildRequestMessageFuncClientCtor(this ServiceMethod method)
        {
            bool returns = method.IsAsync || !method.IsVoidReturnType;

            // The two extras are the stream and the call context. Only the first parameter is ever
            // added, so this capacity can exceed what is used.
            int count = method.Parameters.Count + 2;

            if (returns)
                ++count;

            List<Type> parameterTypes = new List<Type>(count);

            // Only the first parameter, if there is one, is passed through; any further parameters
            // are not part of this signature.
            if (method.Parameters.Count > 0)
                parameterTypes.Add(method.Parameters[0].Type);

            parameterTypes.Add(ServiceTypes.StreamType);
            parameterTypes.Add(ServiceTypes.ClientCallContextType);

            AddStructReturnType(method, parameterTypes);

            return WrapperExtensions.BuildDelegateCtor(returns, parameterTypes.GetListArray());
        }

        public static ConstructorInfo BuildResponseMessageFuncClientCtor(this ServiceMethod method)
        {
            List<Type> parameterTypes = new List<Type>(method.Parameters.Count + 2);

            if (method.Parameters.Count > 0)
                parameterTypes.Add(method.Parameters[0].Type);

            parameterTypes.Add(ServiceTypes.ClientCallContextType);
            // The last type is whatever GetOutputResponseMessageReturnType gives for this method.
            parameterTypes.Add(method.GetOutputResponseMessageReturnType());

            return WrapperExtensions.BuildFuncCtor(parameterTypes.GetListArray());
        }

        public static ConstructorInfo BuildDuplexMessageFuncClientCtor(this ServiceMethod method)
        {
            List<Type> parameterTypes = new List<Type>(method.Parameters.Count + 3);

            if (method.Parameters.Count > 0)
                parameterTypes.Add(method.Parameters[0].Type);

            // The stream and context follow the optional first parameter, in the same order as in
            // BuildRequestMessageFuncClientCtor.
            parameterTypes.Add(ServiceTypes.StreamType);
            parameterTypes.Add(ServiceTypes.ClientCallContextType);
            parameterTypes.Add(method.GetOutputResponseMessageReturnType());

            return WrapperExtensions.BuildFuncCtor(parameterTypes.GetListArray());
        }
    }
}
