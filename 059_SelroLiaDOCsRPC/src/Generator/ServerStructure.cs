using System;
using System.Collections.Generic;
using System.Reflection;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// Server-side counterpart of ClientStructure: finds the operations of a generated server
    /// class (an abstract class deriving from ServiceServer, see ServiceGenerator) from the shapes
    /// the generator writes:
    /// unary             ValueTask[&lt;R&gt;] Name(params..., ServerCallContext)
    /// client streaming  ValueTask&lt;R&gt; Name(RequestReader&lt;T&gt;, ServerCallContext)
    /// server streaming  ValueTask Name(params..., ResponseWriter&lt;T&gt;, ServerCallContext)
    /// duplex streaming  ValueTask Name(RequestReader&lt;T&gt;, ResponseWriter&lt;R&gt;, ServerCallContext)
    /// request message   ValueTask[&lt;R&gt;] Name([message,] Stream, ServerCallContext)
    /// response message  ValueTask&lt;Stream | Message&lt;R&gt;&gt; Name([message,] ServerCallContext)
    /// duplex message    ValueTask&lt;Stream | Message&lt;R&gt;&gt; Name([message,] Stream, ServerCallContext)
    /// notify            void SetupName(NotifyWriter[&lt;T&gt;])
    /// feedback          void SetupName(FeedbackWriter&lt;T, R&gt;)
    /// Server operations are always asynchronous.
    /// </summary>
    public static class ServerStructure
    {
        private const string SetupPrefix = "Setup";

        /// <summary>
        /// The generated server class a service implementation derives from: the class in its
        /// base chain whose own base is ServiceServer.
        /// </summary>
        public static Type GetServiceType(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            for (Type type = serviceType; type != null; type = type.BaseType)
            {
                if (type.BaseType == ServiceTypes.ServiceServerType)
                    return type;
            }

            throw new NotSupportedException($"{serviceType.FullName} does not derive from {ServiceTypes.ServiceServerType.Name}");
        }

        public static List<ServiceMethod> GetMethods(Type serverBaseType)
        {
            if (serverBaseType == null)
                throw new ArgumentNullException(nameof(serverBaseType));

            List<ServiceMethod> result = new List<ServiceMethod>();

            MethodInfo[] methods = serverBaseType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (MethodInfo info in methods)
            {
                ParameterInfo[] parameters = info.GetParameters();

                if (info.ReturnType == ServiceTypes.VoidType)
                {
                    // Notify and feedback operations are set up through SetupX(writer).
                    if (!info.IsAbstract && info.Name.StartsWith(SetupPrefix, StringComparison.Ordinal) && parameters.Length == 1)
                    {
                        Type writerType = parameters[0].ParameterType;
                        string name = info.Name.Substring(SetupPrefix.Length);

                        if (writerType == ServiceTypes.NotifyWriterType)
                        {
                            result.Add(new ServiceMethod(name, ServiceTypes.VoidType, OperationType.Notify, (Type)null, info, true) { SetupMethod = info });
                        }
                        else if (writerType.IsGenericType && writerType.GetGenericTypeDefinition() == ServiceTypes.TNotifyWriterType)
                        {
                            result.Add(new ServiceMethod(name, writerType.GetGenericArguments()[0], OperationType.Notify, (Type)null, info, true) { SetupMethod = info });
                        }
                        else if (writerType.IsGenericType && writerType.GetGenericTypeDefinition() == ServiceTypes.FeedbackWriterType)
                        {
                            // As on the client, the value is what the server sends (TRequest) and
                            // the parameter is the client's answer (TResponse).
                            Type[] arguments = writerType.GetGenericArguments();
                            result.Add(new ServiceMethod(name, arguments[0], OperationType.Feedback, arguments[1], info, true) { SetupMethod = info });
                        }
                    }

                    continue;
                }

                // Every other operation is abstract, async and ends with the server call context.
                if (!info.IsAbstract || parameters.Length == 0 ||
                    parameters[parameters.Length - 1].ParameterType != ServiceTypes.ServerCallContextType)
                    continue;

                Type valueType;
                if (info.ReturnType == ServiceTypes.ValueTaskType)
                    valueType = ServiceTypes.VoidType;
                else if (info.ReturnType.IsGenericType && info.ReturnType.GetGenericTypeDefinition() == ServiceTypes.TValueTaskType)
                    valueType = info.ReturnType.GetGenericArguments()[0];
                else
                    continue;

                result.Add(GetMethod(info, parameters, valueType));
            }

            return result;
        }

        private static ServiceMethod GetMethod(MethodInfo info, ParameterInfo[] parameters, Type valueType)
        {
            string name = info.Name;
            // Parameters without the trailing context.
            int count = parameters.Length - 1;

            Type last = count > 0 ? parameters[count - 1].ParameterType : null;
            Type first = count > 0 ? parameters[0].ParameterType : null;

            bool responseMessage = IsMessageType(ref valueType);

            // Streams of items.
            if (IsGeneric(first, ServiceTypes.RequestReaderType))
            {
                Type requestType = first.GetGenericArguments()[0];

                if (count == 2 && IsGeneric(last, ServiceTypes.ResponseWriterType))
                    return new ServiceMethod(name, last.GetGenericArguments()[0], OperationType.DuplexStreaming, requestType, info, true);

                return new ServiceMethod(name, valueType, OperationType.ClientStreaming, requestType, info, true);
            }

            if (IsGeneric(last, ServiceTypes.ResponseWriterType))
            {
                return new ServiceMethod(name, last.GetGenericArguments()[0], OperationType.ServerStreaming,
                    GetParameters(parameters, count - 1), info, true, false);
            }

            // Streams of bytes.
            if (last == ServiceTypes.StreamType)
            {
                Type messageType = count == 2 ? first : null;
                return new ServiceMethod(name, valueType, responseMessage ? OperationType.DuplexMessage : OperationType.RequestMessage,
                    messageType, info, true);
            }

            if (responseMessage)
            {
                return new ServiceMethod(name, valueType, OperationType.ResponseMessage, count == 1 ? first : null, info, true);
            }

            return new ServiceMethod(name, valueType, OperationType.Unary, GetParameters(parameters, count), info, true,
                info.GetCustomAttribute<IsOneWayOperationAttribute>() != null);
        }

        /// <summary>
        /// A Stream result is a message without a typed value (void); Message&lt;T&gt; carries T.
        /// </summary>
        private static bool IsMessageType(ref Type valueType)
        {
            if (valueType == ServiceTypes.StreamType)
            {
                valueType = ServiceTypes.VoidType;
                return true;
            }

            if (IsGeneric(valueType, ServiceTypes.TMessageType))
            {
                valueType = valueType.GetGenericArguments()[0];
                return true;
            }

            return false;
        }

        private static bool IsGeneric(Type type, Type definition)
        {
            return type != null && type.IsGenericType && type.GetGenericTypeDefinition() == definition;
        }

        private static List<ServiceMethod.Parameter> GetParameters(ParameterInfo[] parameters, int count)
        {
            var result = new List<ServiceMethod.Parameter>(count);

            for (int i = 0; i < count; ++i)
                result.Add(new ServiceMethod.Parameter(parameters[i].Name, parameters[i].ParameterType));

            return result;
        }
    }
}
