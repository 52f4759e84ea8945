namespace SelroLia.DOCs.RPC.Generator
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.RPC.Client;
    using SelroLia.DOCs.RPC.Data;
    using SelroLia.DOCs.RPC.Server;
    using SelroLia.DOCs.RPC.Services;

    #endregion

    /// <summary>
    /// Типы используемые при построении сервиса.
    /// </summary>
    public static class ServiceTypes
    {
        #region Static Fields

        /// <summary>Пространство имен сервиса.</summary>
        public const string ServiceNamespace = "SelroLiaDOCs";

        /// <summary>Префикс свойства для получения значения.</summary>
        public const string GetPrefix = "get_";

        /// <summary>Префикс свойства для установки значения.</summary>
        public const string SetPrefix = "set_";

        /// <summary>Префикс свойства для добавления функции обратного вызова.</summary>
        public const string AddPrefix = "add_";

        /// <summary>Суффикс асинхронной операции.</summary>
        public const string AsyncSuffix = "Async";

        /// <summary>Суффикс запроса (используемого при запросе сообщения определенного типа).</summary>
        public const string RequestSuffix = "_Request";

        /// <summary>Флаги для получения описанных методов.</summary>
        public const BindingFlags DeclaredFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        /// <summary>Информация о сервисе.</summary>
        /// <param name="serviceType">Тип класса сервиса.</param>
        public static ServiceInfo GetServiceInfo(Type serviceType)
        {
            // Reads a public static property named "Info". This is the property that generated
            // main parts declare. The "as" cast gives null when the value is not a ServiceInfo. A
            // type without an "Info" property fails at GetValue instead.
            return serviceType.GetProperty("Info").GetValue(null) as ServiceInfo;
        }

        /// <summary>
        /// Метод конструктора класса <see cref="Action"/>.
        /// </summary>
        public static readonly ConstructorInfo Action_Constructor_Method = typeof(Action).GetConstructors()[0];

        /// <summary>
        /// Метод конструктора класса <see cref="NotSupportedException"/>.
        /// </summary>
        public static readonly ConstructorInfo NotSupportedException_Constructor_Method = typeof(NotSupportedException).GetConstructors().First(c => c.GetParameters().Length == 0);

        /// <summary>
        /// Поле статического экземпляра класса <see cref="ParametersWrapper"/>.
        /// </summary>
        public static readonly FieldInfo ParametersWrapper_Instance_Field = typeof(ParametersWrapper).GetField("Instance");

        /// <summary>
        /// Метод свойства <see cref="ServiceInfo.Name"/> класса <see cref="ServiceInfo"/>.
        /// </summary>
        public static readonly MethodInfo ServiceInfo_Name_Property = typeof(ServiceInfo).GetMethod(GetPrefix + nameof(ServiceInfo.Name));

        /// <summary>
        /// Метод свойства <see cref="ServiceInfo.InstanceMode"/> класса <see cref="ServiceInfo"/>.
        /// </summary>
        public static readonly MethodInfo ServerInfo_InstanceMode_Method = typeof(ServiceInfo).GetMethod(GetPrefix + nameof(ServiceInfo.InstanceMode));

        /// <summary>
        /// Метод свойства <see cref="ServiceClient.Settings"/> класса <see cref="ServiceClient"/>.
        /// </summary>
        public static readonly MethodInfo ServiceClientSettings_Settings_Property = typeof(ServiceClient).GetMethod(GetPrefix + nameof(ServiceClient.Settings));

        /// <summary>
        /// Метод свойства <see cref="ClientSettings.CallHandler"/> класса <see cref="ClientSettings"/>.
        /// </summary>
        public static readonly MethodInfo ClientSettings_CallHandler_Property = typeof(ClientSettings).GetMethod(GetPrefix + nameof(ClientSettings.CallHandler));

        /// <summary>
        /// Метод свойства <see cref="ClientSettings.NamedPipeMode"/> класса <see cref="ClientSettings"/>.
        /// </summary>
        public static readonly MethodInfo ClientSettings_NamedPipeMode_Property = typeof(ClientSettings).GetMethod(GetPrefix + nameof(ClientSettings.NamedPipeMode));

        /// <summary>
        /// Метод <see cref="ClientCallBuilder.Prepare"/> класса <see cref="ClientCallBuilder"/>.
        /// </summary>
        public static readonly MethodInfo ClientCallBuilder_Prepare_Method = typeof(ClientCallBuilder).GetMethod(nameof(ClientCallBuilder.Prepare));

        /// <summary>
        /// Метод <see cref="ClientCallBuilder.PrepareInitiate"/> класса <see cref="ClientCallBuilder"/>.
        /// </summary>
        public static readonly MethodInfo ClientCallBuilder_PrepareInitiate_Method = typeof(ClientCallBuilder).GetMethod(nameof(ClientCallBuilder.PrepareInitiate));

        /// <summary>
        /// Метод свойства <see cref="ServerBuildSettings.ServiceType"/> класса <see cref="ServerBuildSettings"/>.
        /// </summary>
        public static readonly MethodInfo ServerBuildSettings_ServiceType_Method = typeof(ServerBuildSettings).GetMethod(GetPrefix + nameof(ServerBuildSettings.ServiceType));

        /// <summary>
        /// Метод свойства <see cref="ServerBuildSettings.Info"/> класса <see cref="ServerBuildSettings"/>.
        /// </summary>
        public static readonly MethodInfo ServerBuildSettings_Info_Method = typeof(ServerBuildSettings).GetMethod(GetPrefix + nameof(ServerBuildSettings.Info));

        /// <summary>
        /// Метод <see cref="Task.FromResult{TResult}"/> класса <see cref="Task"/>.
        /// </summary>
        public static readonly MethodInfo Task_FromResult_Method = typeof(Task).GetMethod(nameof(Task.FromResult));

        /// <summary>
        /// Тип <see langword="void"/>.
        /// </summary>
        public static readonly Type VoidType = typeof(void);

        /// <summary>
        /// Тип <see langword="bool"/>.
        /// </summary>
        public static readonly Type BoolType = typeof(bool);

        /// <summary>
        /// Тип <see langword="byte[]"/>.
        /// </summary>
        public static readonly Type ByteArrayType = typeof(byte[]);

        /// <summary>
        /// Тип <see langword="int"/>.
        /// </summary>
        public static readonly Type IntType = typeof(int);

        /// <summary>
        /// Тип <see langword="string"/>.
        /// </summary>
        public static readonly Type StringType = typeof(string);

        /// <summary>
        /// Тип <see cref="Guid"/>.
        /// </summary>
        public static readonly Type GuidType = typeof(Guid);

        /// <summary>
        /// Типы <see cref="Guid"/>.
        /// </summary>
        public static readonly Type[] GuidTypes = new[] { typeof(Guid) };

        /// <summary>
        /// Тип <see cref="TimeSpan"/>.
        /// </summary>
        public static readonly Type TimeSpanType = typeof(TimeSpan);

        /// <summary>
        /// Типы <see cref="TimeSpan"/>.
        /// </summary>
        public static readonly Type[] TimeSpanTypes = new[] { typeof(TimeSpan) };

        /// <summary>
        /// Тип <see cref="Stream"/>.
        /// </summary>
        public static readonly Type StreamType = typeof(Stream);

        /// <summary>
        /// Типы <see cref="Stream"/>.
        /// </summary>
        public static readonly Type[] StreamArrayType = new[] { typeof(Stream) };

        /// <summary>
        /// Тип <see cref="Message{TResult}"/>.
        /// </summary>
        public static readonly Type TMessageType = typeof(Message<>);

        /// <summary>
        /// Тип <see cref="ClientSettings"/>.
        /// </summary>
        public static readonly Type ClientSettingsType = typeof(ClientSettings);

        /// <summary>
        /// Массив из типа <see cref="ClientSettings"/>.
        /// </summary>
        public static readonly Type[] ClientSettingsArrayType = new[] { ClientSettingsType };

        /// <summary>
        /// Тип <see cref="ClientCallContext"/>.
        /// </summary>
        public static readonly Type ClientCallContextType = typeof(ClientCallContext);

        /// <summary>
        /// Массив из типа <see cref="ClientCallContext"/>.
        /// </summary>
        public static readonly Type[] ClientCallContextArrayType = new[] { ClientCallContextType };

        /// <summary>
        /// Типы <see cref="Stream"/> и <see cref="ClientCallContext"/>.
        /// </summary>
        public static readonly Type[] StreamClientCallContextTypes = new[] { StreamType, ClientCallContextType };

        /// <summary>
        /// Тип <see cref="ServerCallContext"/>.
        /// </summary>
        public static readonly Type ServerCallContextType = typeof(ServerCallContext);

        /// <summary>
        /// Тип <see cref="Task"/>.
        /// </summary>
        public static readonly Type TaskType = typeof(Task);

        /// <summary>
        /// Тип <see cref="Task{TResult}"/>.
        /// </summary>
        public static readonly Type TTaskType = typeof(Task<>);

        /// <summary>
        /// Тип <see cref="Task{TResult}"/> с параметром <see langword="bool"/>.
        /// </summary>
        public static readonly Type TaskBoolType = typeof(Task<bool>);

        /// <summary>
        /// Тип <see cref="Task{TResult}"/> с параметром <see langword="int"/>.
        /// </summary>
        public static readonly Type TaskIntType = typeof(Task<int>);

        /// <summary>
        /// Тип <see cref="ValueTask"/>.
        /// </summary>
        public static readonly Type ValueTaskType = typeof(ValueTask);

        /// <summary>
        /// Тип <see cref="ValueTask{TResult}"/>.
        /// </summary>
        public static readonly Type TValueTaskType = typeof(ValueTask<>);

        /// <summary>
        /// Тип <see cref="ResponseReader{TResult}"/>.
        /// </summary>
        public static readonly Type ResponseReaderType = typeof(ResponseReader<>);

        /// <summary>
        /// Тип <see cref="ResponseWriter{TResult}"/>.
        /// </summary>
        public static readonly Type ResponseWriterType = typeof(ResponseWriter<>);

        /// <summary>
        /// Тип <see cref="RequestReader{TRequest}"/>.
        /// </summary>
        public static readonly Type RequestReaderType = typeof(RequestReader<>);

        /// <summary>
        /// Тип <see cref="RequestWriter{TRequest}"/>.
        /// </summary>
        public static readonly Type RequestWriterType = typeof(RequestWriter<>);

        /// <summary>
        /// Тип <see cref="StreamingCall{TRequest,TResult}"/>.
        /// </summary>
        public static readonly Type StreamingCallType = typeof(StreamingCall<,>);

        /// <summary>
        /// Тип <see cref="DuplexStreamingCall{TRequest,TResult}"/>.
        /// </summary>
        public static readonly Type DuplexStreamingCallType = typeof(DuplexStreamingCall<,>);

        /// <summary>
        /// Тип <see cref="Action"/>.
        /// </summary>
        public static readonly Type ActionType = typeof(Action);

        /// <summary>
        /// Тип <see cref="Action{T}"/>.
        /// </summary>
        public static readonly Type TActionType = typeof(Action<>);

        /// <summary>
        /// Тип <see cref="ServiceClient"/>.
        /// </summary>
        public static readonly Type ServiceClientType = typeof(ServiceClient);

        /// <summary>
        /// Тип <see cref="ServiceState"/>.
        /// </summary>
        public static readonly Type ServiceStateType = typeof(ServiceState);

        /// <summary>
        /// Тип <see cref="NotifyWriter"/>.
        /// </summary>
        public static readonly Type NotifyWriterType = typeof(NotifyWriter);

        /// <summary>
        /// Тип <see cref="NotifyWriter{T}"/>.
        /// </summary>
        public static readonly Type TNotifyWriterType = typeof(NotifyWriter<>);

        /// <summary>
        /// Тип <see cref="FeedbackWriter{TRequest,TResult}"/>.
        /// </summary>
        public static readonly Type FeedbackWriterType = typeof(FeedbackWriter<,>);

        /// <summary>
        /// Тип <see cref="TaskEventHandler{TEventArgs,TResult}"/>.
        /// </summary>
        public static readonly Type TaskEventHandlerType = typeof(TaskEventHandler<,>);

        /// <summary>
        /// Тип <see cref="ServiceServer"/>.
        /// </summary>
        public static readonly Type ServiceServerType = typeof(ServiceServer);

        /// <summary>
        /// Тип <see cref="ClientChannel"/>.
        /// </summary>
        public static readonly Type ClientChannelType = typeof(ClientChannel);

        /// <summary>
        /// Тип <see cref="IParametersWrapper"/>.
        /// </summary>
        public static readonly Type IParametersWrapperType = typeof(IParametersWrapper);

        /// <summary>
        /// Тип <see cref="ParametersWrapper"/>.
        /// </summary>
        public static readonly Type ParametersWrapperType = typeof(ParametersWrapper);

        /// <summary>
        /// Тип <see cref="ParametersWrapper{TParameter}"/>.
        /// </summary>
        public static readonly Type TParametersWrapperType = typeof(ParametersWrapper<>);

        /// <summary>
        /// Тип <see cref="ParametersWrapper{TParameter}"/> с параметром <see langword="byte[]"/>.
        /// </summary>
        public static readonly Type ByteArrayParametersWrapperType = typeof(ParametersWrapper<byte[]>);

        /// <summary>
        /// Тип <see cref="ParametersWrapper{ArraySegment{byte}}"/>.
        /// </summary>
        public static readonly Type SegmentByteParametersWrapperType = typeof(ParametersWrapper<ArraySegment<byte>>);

        #endregion
    }
}
