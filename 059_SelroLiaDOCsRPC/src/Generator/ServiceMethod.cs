using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// One operation of a client or service type, as ClientStructure finds it: its name (without
    /// the "Async" suffix), kind, parameters without the trailing call context, and the value type
    /// it returns (void when there is none).
    /// </summary>
    public sealed class ServiceMethod
    {
        /// <summary>
        /// A parameter of the operation as it goes over the wire.
        /// </summary>
        public sealed class Parameter
        {
            public Parameter(string name, Type type)
            {
                Name = name;
                Type = type ?? throw new ArgumentNullException(nameof(type));
            }

            public string Name { get; }
            public Type Type { get; }

            public override string ToString()
            {
                return $"{Type.Name} {Name}";
            }
        }

        private static readonly List<Parameter> _noParameters = new List<Parameter>();

        public ServiceMethod(string name, Type returnType, OperationType type, List<Parameter> parameters,
            MethodInfo method, bool isAsync, bool isOneWay)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ReturnType = returnType;
            Type = type;
            Parameters = parameters ?? _noParameters;
            Method = method;
            IsAsync = isAsync;
            IsOneWay = isOneWay;
        }

        /// <summary>
        /// Message, streaming and feedback operations carry at most one value: the message, the
        /// streamed item or the feedback payload. A void or missing type gives no parameter.
        /// </summary>
        public ServiceMethod(string name, Type returnType, OperationType type, Type parameterType,
            MethodInfo method, bool isAsync)
            : this(name, returnType, type,
                parameterType == null || parameterType == typeof(void)
                    ? _noParameters
                    : new List<Parameter> { new Parameter("message", parameterType) },
                method, isAsync, false)
        {
        }

        public string Name { get; }
        public Type ReturnType { get; }
        public OperationType Type { get; }
        public List<Parameter> Parameters { get; }
        public MethodInfo Method { get; }
        public bool IsAsync { get; }
        public bool IsOneWay { get; }

        /// <summary>
        /// For notify and feedback operations: the method a transport builder emitted to set them
        /// up (kept here so later build steps can call it).
        /// </summary>
        public MethodInfo SetupMethod { get; set; }

        /// <summary>
        /// The transport method a builder emitted for the operation (its async twin where the
        /// transport has one), kept for the later build steps that call it.
        /// </summary>
        public MethodInfo BuildMethod { get; set; }

        public MethodInfo BuildAsyncMethod { get; set; }

        /// <summary>
        /// Async feedback records no result type; it counts as void too.
        /// </summary>
        public bool IsVoidReturnType => ReturnType == null || ReturnType == typeof(void);

        /// <summary>
        /// Task for a void operation, otherwise Task of the return type.
        /// </summary>
        public Type GetTaskReturnType()
        {
            return IsVoidReturnType ? ServiceTypes.TaskType : ServiceTypes.TTaskType.MakeGenericType(ReturnType);
        }

        /// <summary>
        /// ValueTask for a void operation, otherwise ValueTask of the return type.
        /// </summary>
        public Type GetValueTaskReturnType()
        {
            return IsVoidReturnType ? ServiceTypes.ValueTaskType : ServiceTypes.TValueTaskType.MakeGenericType(ReturnType);
        }

        /// <summary>
        /// What the client core method of a response-message call returns: the bare Stream for a
        /// void operation, otherwise Message of the return type; wrapped in ValueTask when async.
        /// </summary>
        public Type GetOutputResponseMessageReturnType()
        {
            Type type = IsVoidReturnType ? ServiceTypes.StreamType : ServiceTypes.TMessageType.MakeGenericType(ReturnType);

            return IsAsync ? ServiceTypes.TValueTaskType.MakeGenericType(type) : type;
        }

        public override string ToString()
        {
            return $"{Type} {Name}({string.Join(", ", Parameters)})";
        }
    }
}
