using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.GRPC.Communication;
using SelroLia.DOCs.GRPC.InstanceHolder;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.GRPC.Formatters
{
    /// <summary>
    /// Статические поля, необходимые для сборки серверных форматеров.
    /// </summary>
    internal static class GrpcServiceTypes
    {
        /// <summary>
        /// Имя метода для создания серверного определения сервиса.
        /// </summary>
        public const string CreateServerDefinitionName = "S_CreateServerDefinition";

        /// <summary>
        /// Имя метода для привязки серверного сервиса.
        /// </summary>
        public const string BindName = "S_Bind";

        /// <summary>
        /// Конструктор класса <see cref="GrpcServerCallContext"/>
        /// для основных методов сканирования.
        /// </summary>
        public static readonly ConstructorInfo GrpcServerCallContextCtor =
            typeof(GrpcServerCallContext).GetConstructors().
                First(c => c.GetParameters().Length == 3);

        /// <summary>
        /// Конструктор класса <see cref="GrpcServerCallContext"/>
        /// для потоковых запросов.
        /// </summary>
        public static readonly ConstructorInfo GrpcServerCallContextStreamingRequestCtor =
            typeof(GrpcServerCallContext).GetConstructors().
                First(c => c.GetParameters().Length == 2);

        /// <summary>
        /// Метод создания обертки сервера <see cref="GrpcMarshaller{T}"/>.
        /// </summary>
        public static readonly MethodInfo GrpcUtils_CreateServerMarshaller_Method =
            typeof(GrpcUtils).GetMethod(nameof(GrpcUtils.CreateServerMarshaller));

        /// <summary>
        /// Статический метод для получения обертки сервера.
        /// </summary>
        public static readonly MethodInfo GrpcMarshallerStorage_GetMethod_Method =
            typeof(GrpcMarshallerStorage).GetMethod(nameof(GrpcMarshallerStorage.GetMethod));

        /// <summary>
        /// Статический метод для получения обертки сервера.
        /// </summary>
        public static readonly MethodInfo GrpcMarshallerStorage_GetRequestWrapperMethod_Method =
            typeof(GrpcMarshallerStorage).GetMethod(nameof(GrpcMarshallerStorage.GetRequestWrapperMethod));

        /// <summary>
        /// Статический метод для получения обертки сервера.
        /// </summary>
        public static readonly MethodInfo GrpcMarshallerStorage_GetResponseWrapperMethod_Method =
            typeof(GrpcMarshallerStorage).GetMethod(nameof(GrpcMarshallerStorage.GetResponseWrapperMethod));

        /// <summary>
        /// Статический метод для получения обертки сервера.
        /// </summary>
        public static readonly MethodInfo GrpcMarshallerStorage_GetWrapperMethod_Method =
            typeof(GrpcMarshallerStorage).GetMethod(nameof(GrpcMarshallerStorage.GetWrapperMethod));

        /// <summary>
        /// Статический метод для создания <see cref="ServerServiceDefinition.Builder"/>.
        /// </summary>
        public static readonly MethodInfo ServerServiceDefinition_CreateBuilder_Method =
            typeof(ServerServiceDefinition).GetMethod(nameof(ServerServiceDefinition.CreateBuilder));

        /// <summary>
        /// Метод для создания <see cref="ServerServiceDefinition"/>
        /// из <see cref="ServerServiceDefinition.Builder"/>.
        /// </summary>
        public static readonly MethodInfo ServerServiceDefinition_Build_Method =
            typeof(ServerServiceDefinition.Builder).GetMethod(nameof(ServerServiceDefinition.Builder.Build));

        /// <summary>
        /// Метод для добавления обработчика события в <see cref="List{INotifyArgs}"/>.
        /// </summary>
        public static readonly MethodInfo ListINotifyArgs_Add_Method =
            typeof(List<INotifyArgs>).GetMethod(nameof(List<INotifyArgs>.Add));

        /// <summary>
        /// Метод для регистрации подключенного канала.
        /// </summary>
        public static readonly MethodInfo IChannelsHolder_RegisterChannelInstance =
            typeof(IChannelsHolder).GetMethod(nameof(IChannelsHolder.RegisterChannelInstance));

        /// <summary>
        /// Типы аргументов конструктора построителя.
        /// </summary>
        public static readonly Type[] BuilderCtorTypes =
        {
            typeof(SessionCache),
            typeof(ServerBuildSettings),
        };

        /// <summary>
        /// <inheritdoc cref="BuilderCtorTypes"/>
        /// </summary>
        public static readonly string[] BuilderCtorNames =
        {
            "sessions",
            "settings",
        };

        /// <summary>
        /// Тип <see cref="ServerCallContext"/>.
        /// </summary>
        public static readonly Type GrpcServerCallContextType =
            typeof(Grpc.Core.ServerCallContext);

        /// <summary>
        /// Тип <see cref="GrpcServerCallContext"/>.
        /// </summary>
        public static readonly Type ServerCallContextType =
            typeof(GrpcServerCallContext);

        /// <summary>
        /// Тип возвращаемого значения метода для создания серверного определения сервиса.
        /// </summary>
        public static readonly Type ServerServiceDefinitionType =
            typeof(ServerServiceDefinition);

        /// <summary>
        /// Типы аргументов метода для создания серверного определения сервиса.
        /// </summary>
        public static readonly Type[] ServerBuildSettingsTypes =
        {
            typeof(SessionCache),
            typeof(ServerBuildSettings),
            typeof(IChannelsHolder),
        };

        /// <summary>
        /// <inheritdoc cref="ServerBuildSettingsTypes"/>
        /// </summary>
        public static readonly string[] ServerBuildSettingsNames =
        {
            "sessions",
            "service",
            "channelsHolder",
        };

        /// <summary>
        /// Типы аргументов метода для биндинга серверного сервиса.
        /// </summary>
        public static readonly Type[] ServerBuildSettingsBindTypes =
        {
            typeof(SessionCache),
            typeof(ServerBuildSettings),
            typeof(ServiceBinderBase),
            typeof(IChannelsHolder),
        };

        /// <summary>
        /// <inheritdoc cref="ServerBuildSettingsBindTypes"/>
        /// </summary>
        public static readonly string[] ServerBuildSettingsBindNames =
        {
            "sessions",
            "settings",
            "binder",
            "channelsHolder",
        };

        /// <summary>
        /// Имена аргументов события настройки нотификации.
        /// </summary>
        public static readonly string[] SetupNotifyNames =
        {
            "channel",
        };

        /// <summary>
        /// Тип <see cref="GrpcMarshallerStorage"/>.
        /// </summary>
        public static readonly Type GrpcMarshallerStorageType =
            typeof(GrpcMarshallerStorage);

        /// <summary>
        /// Тип формаера сервера.
        /// </summary>
        public static readonly Type ServerFormatterType =
            typeof(ServerFormatter<>);

        /// <summary>
        /// Тип сообщения <see cref="GrpcMessage{T}"/>.
        /// </summary>
        public static readonly Type GrpcMessageType =
            typeof(GrpcMessage<>);

        /// <summary>
        /// Тип <see cref="GrpcNotifyWriter"/>.
        /// </summary>
        public static readonly Type GrpcNotifyWriterType =
            typeof(GrpcNotifyWriter);

        /// <summary>
        /// Тип <see cref="GrpcNotifyWriter{T}"/>.
        /// </summary>
        public static readonly Type TGrpcNotifyWriterType =
            typeof(GrpcNotifyWriter<>);

        /// <summary>
        /// Тип <see cref="GrpcFeedbackWriter{TReturn, TData}"/>.
        /// </summary>
        public static readonly Type GrpcFeedbackWriterType =
            typeof(GrpcFeedbackWriter<,>);

        /// <summary>
        /// Тип <see cref="INotifyArgs"/>.
        /// </summary>
        public static readonly Type INotifyArgsType =
            typeof(INotifyArgs);

        /// <summary>
        /// Тип <see cref="List{INotifyArgs}"/>.
        /// </summary>
        public static readonly Type[] ListNotifyArgsTypes =
            new[] { typeof(List<INotifyArgs>) };

        /// <summary>
        /// Тип <see cref="Action{T}"/>.
        /// </summary>
        public static readonly Type ActionListNotifyArgsType =
            typeof(Action<List<INotifyArgs>>);

        /// <summary>
        /// Конструктор <see cref="Action{T}"/>.
        /// </summary>
        public static readonly ConstructorInfo ActionListNotifyArgsCtor =
            ActionListNotifyArgsType.GetConstructors()[0];

        /// <summary>
        /// Имена параметров для метода сканирования сервиса Unary.
        /// </summary>
        public static readonly string[] UnaryNames =
        {
            "parameters",
            "context",
        };

        /// <summary>
        /// Имена параметров для метода сканирования сервиса ClientStreaming.
        /// </summary>
        public static readonly string[] ClientStreamingNames =
        {
            "requestStream",
            "context",
        };

        /// <summary>
        /// Имена параметров для метода сканирования сервиса ServerStreaming.
        /// </summary>
        public static readonly string[] ServerStreamingNames =
        {
            "parameters",
            "responseStream",
            "context",
        };

        /// <summary>
        /// Имена параметров для метода сканирования сервиса DuplexStreaming.
        /// </summary>
        public static readonly string[] DuplexStreamingNames =
        {
            "requestStream",
            "responseStream",
            "context",
        };
    }
}
