using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using SelroLia.DOCs.Common.DynamicAssembly;
using SelroLia.DOCs.GRPC.Communication;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

using Client = SelroLia.DOCs.RPC.Services.ServiceServer;

namespace SelroLia.DOCs.GRPC.Formatters
{
    /// <summary>
    /// Кэш для быстрого получения необходимой информации для сборки сервера.
    /// </summary>
    internal sealed class ServerBuildCache
    {
        /// <summary>
        /// Тип канала <see cref="GrpcChannelService{TService}"/>.
        /// </summary>
        public static readonly Type _grpcChannelServiceType =
            typeof(GrpcChannelService<>);

        /// <summary>
        /// Информация о сервисе.
        /// </summary>
        public readonly ServiceInfo Info;

        /// <summary>
        /// Тип базового класса сервера.
        /// </summary>
        public readonly Type BaseType;

        /// <summary>
        /// Билдер сборки для сервера.
        /// </summary>
        public readonly TypeBuilder Builder;

        /// <summary>
        /// Получение канала.
        /// </summary>
        public readonly MethodInfo GetChannelMethod;

        /// <summary>
        /// Метод для проверки доступности сервера для входящего запроса
        /// </summary>
        public readonly MethodInfo S_IsAliveMethod;

        /// <summary>
        /// Метод открытия сервиса перед клиентскими запросами
        /// </summary>
        public readonly MethodInfo S_OpenMethod;

        /// <summary>
        /// Метод выполнения интегрированной аутентификации в сервисах Windows
        /// </summary>
        public readonly MethodInfo S_WindowsAuthenticationMethod;

        /// <summary>
        /// Метод закрытия сервиса
        /// </summary>
        public readonly MethodInfo S_CloseMethod;

        /// <summary>
        /// Метод для формирования SPN, используемого для аунтификации
        /// </summary>
        public readonly MethodInfo S_GetSpnMethod;

        /// <summary>
        /// Метод для обработки ClientStreaming метода.
        /// </summary>
        private readonly MethodInfo _clientStreamingMethod;

        /// <summary>
        /// Метод для обработки ClientStreaming метода с обёрткой результата.
        /// </summary>
        private readonly MethodInfo _clientStreamingWrapperMethod;

        /// <summary>
        /// Метод для обработки DuplexStreaming метода.
        /// </summary>
        private readonly MethodInfo _duplexStreamingMethod;

        /// <summary>
        /// Метод для обработки нотификации.
        /// </summary>
        private readonly MethodInfo _notifyMethod;

        /// <summary>
        /// Метод для обработки нотификации.
        /// </summary>
        private readonly MethodInfo _notifyActionMethod;

        /// <summary>
        /// Метод для обработки обратной связи.
        /// </summary>
        private readonly MethodInfo _feedbackMethod;

        /// <summary>
        /// Методы для обработки сообщения.
        /// </summary>
        private readonly MethodInfo _requestMessageMethod;

        /// <summary>
        /// <inheritdoc cref="_requestMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _requestMessageParMethod;

        /// <summary>
        /// <inheritdoc cref="_requestMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _requestMessageRetMethod;

        /// <summary>
        /// <inheritdoc cref="_requestMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _requestMessageParRetMethod;

        /// <summary>
        /// Методы для обработки сообщения.
        /// </summary>
        private readonly MethodInfo _responseMessageMethod;

        /// <summary>
        /// <inheritdoc cref="_responseMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _responseMessageParMethod;

        /// <summary>
        /// <inheritdoc cref="_responseMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _responseMessageRetMethod;

        /// <summary>
        /// <inheritdoc cref="_responseMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _responseMessageParRetMethod;

        /// <summary>
        /// Методы для обработки сообщения.
        /// </summary>
        private readonly MethodInfo _duplexMessageMethod;

        /// <summary>
        /// <inheritdoc cref="_duplexMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _duplexMessageParMethod;

        /// <summary>
        /// <inheritdoc cref="_duplexMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _duplexMessageRetMethod;

        /// <summary>
        /// <inheritdoc cref="_duplexMessageMethod"/>
        /// </summary>
        private readonly MethodInfo _duplexMessageParRetMethod;

        /// <summary>
        /// Методы для обработки Unary метода по числу параметров.
        /// </summary>
        private readonly Dictionary<int, MethodInfo> _unaryMethods = new Dictionary<int, MethodInfo>();

        /// <summary>
        /// Методы для обработки Unary метода с обёрткой результата по числу параметров.
        /// </summary>
        private readonly Dictionary<int, MethodInfo> _unaryWrapperMethods = new Dictionary<int, MethodInfo>();

        /// <summary>
        /// Методы для обработки Unary метода без возвращаемого значения по числу параметров.
        /// </summary>
        private readonly Dictionary<int, MethodInfo> _unaryActionMethods = new Dictionary<int, MethodInfo>();

        /// <summary>
        /// Методы для обработки ServerStreaming метода по числу параметров.
        /// </summary>
        private readonly Dictionary<int, MethodInfo> _serverStreamingMethods = new Dictionary<int, MethodInfo>();

        /// <summary>
        /// Возвращает кэш для быстрого получения необходимой информации
        /// для сборки сервера.
        /// </summary>
        /// <param name="serverBaseType">
        /// Тип сервиса.
        /// </param>
        public ServerBuildCache(Type serverBaseType)
        {
            // The server type is defined in the shared dynamic assembly and derives from
            // GrpcChannelService closed over the service type, so every dispatch method below is
            // looked up on that closed base.
            Info = ServiceTypes.GetServiceInfo(serverBaseType);
            BaseType = _grpcChannelServiceType.MakeGenericType(serverBaseType);
            var name = BuilderHelper.CreateClassName(
                "SelroLia.DOCs.GRPC.Service", serverBaseType, "Server");
            Builder = DynamicAssemblyHolder.Builder.DefineType(name,
                TypeAttributes.Public | TypeAttributes.Sealed |
                TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, BaseType);

            //Получение методов доступа
            S_IsAliveMethod = BaseType.GetMethod(nameof(GrpcChannelService<Client>.S_IsAlive));
            S_OpenMethod = BaseType.GetMethod(nameof(GrpcChannelService<Client>.S_Open));
            S_WindowsAuthenticationMethod =
                BaseType.GetMethod(nameof(GrpcChannelService<Client>.S_WindowsAuthentication));
            S_CloseMethod = BaseType.GetMethod(nameof(GrpcChannelService<Client>.S_Close));
            S_GetSpnMethod = BaseType.GetMethod(nameof(GrpcChannelService<Client>.S_GetSpn));

            // The dispatch methods are non-public instance members of the base, so they are found
            // by name here and not through nameof lookups with public flags. Overloads of
            // ExecuteUnary, ExecuteUnaryWrapper, ExecuteUnaryAction and ExecuteServerStream are
            // keyed by total parameter count. Two overloads with the same count would make
            // Dictionary.Add throw.
            var methods = BaseType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var method in methods)
            {
                var name2 = method.Name;
                var parameterCount = method.GetParameters().Length;
                // The else-if chains below pair each else with its nearest if. Overloads of the
                // message methods are told apart by how many generic arguments they have and by
                // the shape of their parameters, not by name.
                if (name2 == "GetChannel")
                    GetChannelMethod = method;
                else if (name2 == "ExecuteUnary")
                    _unaryMethods.Add(parameterCount, method);
                else if (name2 == "ExecuteUnaryWrapper")
                    _unaryWrapperMethods.Add(parameterCount, method);
                else if (name2 == "ExecuteUnaryAction")
                    _unaryActionMethods.Add(parameterCount, method);
                else if (name2 == "ExecuteClientStream")
                    _clientStreamingMethod = method;
                else if (name2 == "ExecuteClientStreamWrapper")
                    _clientStreamingWrapperMethod = method;
                else if (name2 == "ExecuteServerStream")
                    _serverStreamingMethods.Add(parameterCount, method);
                else if (name2 == "ExecuteDuplexStream")
                    _duplexStreamingMethod = method;
                else if (name2 == "ExecuteNotify")
                    _notifyMethod = method;
                else if (name2 == "ExecuteNotifyAction")
                    _notifyActionMethod = method;
                else if (name2 == "ExecuteFeedback")
                    _feedbackMethod = method;
                else if (name2 == "ExecuteRequestMessage")
                    if (method.IsGenericMethod)
                        if (method.GetGenericArguments().Length == 2)
                            _requestMessageParRetMethod = method;
                        else if (getGenericTypeDefinition(method, 1) == ServiceTypes.TParametersWrapperType)
                            _requestMessageRetMethod = method;
                        else
                            _requestMessageParMethod = method;
                    else
                        _requestMessageMethod = method;
                else if (name2 == "ExecuteResponseMessage")
                    if (method.IsGenericMethod)
                        if (method.GetGenericArguments().Length == 2)
                            _responseMessageParRetMethod = method;
                        else if (method.GetParameters().Length == 4)
                            _responseMessageParMethod = method;
                        else
                            _responseMessageRetMethod = method;
                    else
                        _responseMessageMethod = method;
                else if (name2 == "ExecuteDuplexMessage")
                    if (method.IsGenericMethod)
                        if (method.GetGenericArguments().Length == 2)
                            _duplexMessageParRetMethod = method;
                        else if (getGenericTypeDefinition(method, 1) == ServiceTypes.TParametersWrapperType)
                            _duplexMessageRetMethod = method;
                        else
                            _duplexMessageParMethod = method;
                    else
                        _duplexMessageMethod = method;
            }

            // Returns the generic definition of the first type argument of the parameter at the
            // given index. The parameter type must be generic and its first argument must also be
            // generic, otherwise this throws.
            Type getGenericTypeDefinition(MethodInfo method, int index)
            {
                var parameter = method.GetParameters()[index].ParameterType;
                var result = parameter.GetGenericArguments()[0].GetGenericTypeDefinition();
                return result;
            }
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова Unary метода для
        /// <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildUnaryMethod(ServiceMethod method)
        {
            // The dictionary key is the method's own parameter count plus 2, matching the two
            // extra dispatcher parameters, request and context, in UnaryNames. For example, a void
            // method with 3 parameters uses the 5-parameter ExecuteUnaryAction. A count with no
            // overload throws KeyNotFoundException.
            if (method.IsVoidReturnType)
            {
                var actionMethod = _unaryActionMethods[method.Parameters.Count + 2];
                // A void method with no parameters uses the action overload as it is, with no
                // generic arguments to close.
                if (method.Parameters.Count > 0)
                    actionMethod = actionMethod.MakeGenericMethod(
                        BuilderExtensions.GetActionParameterTypes(method));
                return actionMethod;
            }
            // Results that count as wrapper types go to the ExecuteUnaryWrapper overloads, which
            // are keyed the same way.
            var unaryMethods = BuilderExtensions.IsWrapperResultType(method) ?
                _unaryWrapperMethods :
                _unaryMethods;
            var result = unaryMethods[method.Parameters.Count + 2].MakeGenericMethod(
                BuilderExtensions.GetFuncParameterTypes(method));
            return result;
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.ClientStreaming"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildClientStreamingMethod(ServiceMethod method)
        {
            // Only the first parameter's type is used as the streamed element type, so the method
            // must have at least one parameter.
            var parameterType = method.Parameters[0].Type;
            var result = (BuilderExtensions.IsWrapperResultType(method) ?
                _clientStreamingWrapperMethod :
                _clientStreamingMethod).MakeGenericMethod(parameterType, method.ReturnType);
            return result;
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.ServerStreaming"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildServerStreamingMethod(ServiceMethod method)
        {
            // The offset here is 3 rather than 2 because the dispatcher also takes a response
            // stream, as listed in ServerStreamingNames. For example, 2 parameters select the
            // 5-parameter overload.
            return _serverStreamingMethods[method.Parameters.Count + 3].MakeGenericMethod(
                BuilderExtensions.GetFuncParameterTypes(method));
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.DuplexStreaming"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildDuplexStreamingMethod(ServiceMethod method)
        {
            var parameterType = method.Parameters[0].Type;
            var result = _duplexStreamingMethod.MakeGenericMethod(
                parameterType, method.ReturnType);
            return result;
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.Notify"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildNotifyMethod(ServiceMethod method)
        {
            // A void notification uses ExecuteNotifyAction as it stands; otherwise ExecuteNotify
            // is closed over the return type.
            return method.IsVoidReturnType ?
                _notifyActionMethod :
                _notifyMethod.MakeGenericMethod(method.ReturnType);
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.Feedback"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildFeedbackMethod(ServiceMethod method)
        {
            // The generic argument order is return type first, then the first parameter's type,
            // matching GrpcFeedbackWriter of TReturn and TData.
            var result = _feedbackMethod.MakeGenericMethod(method.ReturnType, method.Parameters[0].Type);
            return result;
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.RequestMessage"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildRequestMessageMethod(ServiceMethod method)
        {
            // Only the first parameter takes part. Together with void or non-void return, this
            // picks one of four overloads: Par, ParRet, plain, or Ret.
            if (method.Parameters.Count > 0)
                return method.IsVoidReturnType ?
                    _requestMessageParMethod.MakeGenericMethod(method.Parameters[0].Type) :
                    _requestMessageParRetMethod.MakeGenericMethod(
                        method.Parameters[0].Type, method.ReturnType);
            return method.IsVoidReturnType ?
                _requestMessageMethod :
                _requestMessageRetMethod.MakeGenericMethod(method.ReturnType);
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.ResponseMessage"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildResponseMessageMethod(ServiceMethod method)
        {
            // The same four-way choice as for request messages. Here the Par overload was
            // identified at scan time by having 4 parameters.
            if (method.Parameters.Count > 0)
                return method.IsVoidReturnType ?
                    _responseMessageParMethod.MakeGenericMethod(method.Parameters[0].Type) :
                    _responseMessageParRetMethod.MakeGenericMethod(
                        method.Parameters[0].Type, method.ReturnType);
            return method.IsVoidReturnType ?
                _responseMessageMethod :
                _responseMessageRetMethod.MakeGenericMethod(method.ReturnType);
        }

        /// <summary>
        /// Формирует метод-диспетчер для обработки вызова
        /// <see cref="ServiceType.DuplexMessage"/> метода для <paramref name="method"/>.
        /// </summary>
        /// <param name="method">Метод для которого необходимо создать метод-диспетчер.</param>
        /// <returns>Метод-диспетчер.</returns>
        public MethodInfo BuildDuplexMessageMethod(ServiceMethod method)
        {
            // The same four-way choice, using the duplex overloads identified during the
            // constructor's scan.
            if (method.Parameters.Count > 0)
                return method.IsVoidReturnType ?
                    _duplexMessageParMethod.MakeGenericMethod(method.Parameters[0].Type) :
                    _duplexMessageParRetMethod.MakeGenericMethod(
                        method.Parameters[0].Type, method.ReturnType);
            return method.IsVoidReturnType ?
                _duplexMessageMethod :
                _duplexMessageRetMethod.MakeGenericMethod(method.ReturnType);
        }
    }
}
