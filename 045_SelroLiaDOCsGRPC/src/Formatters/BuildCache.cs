/*
 * BuildCache works out, once per service method, the request and response types, the matching
 * marshaller-storage getter closed over them, and the constructor of the method's delegate type
 * closed over the same two types. The constructor builds the type pair and hands it to
 * GenerateGetMethod, which picks one of four getters depending on whether each side is a
 * TParametersWrapperType instance.
 */
using System;
using System.Reflection;
using SelroLia.DOCs.RPC.Generator;

namespace SelroLia.DOCs.GRPC.Formatters
{
    /// <summary>
    /// Кэш для быстрого получения необходимой информации для сцанирования сервиса.
    /// </summary>
    internal sealed class BuildCache
    {
        /// <summary>
        /// Метод получения сообщения.
        /// </summary>
        public readonly MethodInfo GetMethod;

        /// <summary>
        /// Конструктор делегата метода обработки.
        /// </summary>
        public readonly ConstructorInfo DelegateCtor;

        /// <summary>
        /// Типы параметров метода получения ссобщения.
        /// </summary>
        public readonly Type[] MethodParameters;

        /// <summary>
        /// Возвращает кэш для быстрого получения необходимой информации
        /// для сцанирования сервиса.
        /// </summary>
        /// <param name="serviceMethod">
        /// Описание серверного метода.
        /// </param>
        public BuildCache(ServiceMethod serviceMethod)
        {
            var requestType = serviceMethod.BuildParameterMethodType();
            var responseType = serviceMethod.BuildReturnMethodType();
            // Request comes first and response second: this array closes both the delegate type
            // and, when neither side is wrapped, the getter.
            MethodParameters = new[] { requestType, responseType };

            GetMethod = GenerateGetMethod(requestType, responseType, MethodParameters);
            // Only the first public constructor of the closed delegate type is kept.
            DelegateCtor = serviceMethod.Type.GetTypeDelegate().
                MakeGenericType(MethodParameters).GetConstructors()[0];
        }

        private static MethodInfo GenerateGetMethod(
            Type requestType, Type responseType, Type[] methodParameters)
        {
            // The IsGenericType test runs first because GetGenericTypeDefinition throws on a
            // non-generic type.
            var isGenericRequestType =
                requestType.IsGenericType &&
                requestType.GetGenericTypeDefinition()
                    == ServiceTypes.TParametersWrapperType;
            var isGenericResponseType =
                responseType.IsGenericType &&
                responseType.GetGenericTypeDefinition()
                    == ServiceTypes.TParametersWrapperType;

            if (isGenericRequestType && isGenericResponseType)
            {
                // Both sides wrapped: for request Wrapper<A> and response Wrapper<B> this yields
                // GetWrapperMethod<A, B>, closed over the inner types.
                return GrpcServiceTypes.
                    GrpcMarshallerStorage_GetWrapperMethod_Method.
                    MakeGenericMethod(
                        requestType.GetGenericArguments()[0],
                        responseType.GetGenericArguments()[0]);
            }
            if (isGenericRequestType)
            {
                // Only the request is unwrapped to its inner type; the response type is passed as
                // is.
                return GrpcServiceTypes.GrpcMarshallerStorage_GetRequestWrapperMethod_Method.
                    MakeGenericMethod(requestType.GetGenericArguments()[0], responseType);
            }
            if (isGenericResponseType)
            {
                // Only the response is unwrapped; the request type is passed as is.
                return GrpcServiceTypes.GrpcMarshallerStorage_GetResponseWrapperMethod_Method.
                    MakeGenericMethod(requestType, responseType.GetGenericArguments()[0]);
            }
            // Neither side is wrapped, so the getter is closed over the raw pair.
            return GrpcServiceTypes.GrpcMarshallerStorage_GetMethod_Method.
                MakeGenericMethod(methodParameters);
        }
    }
}
