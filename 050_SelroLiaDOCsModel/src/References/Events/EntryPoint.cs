/*
 * Describes a callable entry point in one of two ways: by hand, from a name, optional title,
 * return type and parameter list, or by reflection from a MethodInfo whose parameters are each
 * wrapped in the nested Parameter type. Only the reflection path keeps the method itself, so
 * attribute lookups can find something only for entry points built that way. Both the entry point
 * and its parameters show their Title from ToString.
 */
using System;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Model.References.ExternalModules;

namespace SelroLia.DOCs.Model.References.Events
{

    public class EntryPoint : IEntryPoint
    {
        /// <summary>
        /// Stays null for hand-built entry points, and then GetAttribute returns null for any
        /// attribute type.
        /// </summary>
        private readonly MethodInfo? _method;
        private readonly string? _title;
        private readonly Parameter[] _parameters;

        /// <summary>
        /// Passes a null title, so Title falls back to Name.
        /// </summary>
        public EntryPoint(string name, Type? returnType = null, params Parameter[] parameters)
            : this(name, null, returnType, parameters)
        { }

        public EntryPoint(string name, string? title, Type? returnType, params Parameter[] parameters)
        {
            Name = name;
            _title = title;
            ReturnType = returnType;
            // A caller may pass null explicitly for the params array; storing an empty array
            // instead keeps GetParameters from returning null.
            _parameters = parameters ?? Array.Empty<Parameter>();
        }

        public EntryPoint(MethodInfo method)
        {
            _method = method ?? throw new ArgumentNullException(nameof(method));
            Name = method.Name;
            ReturnType = method.ReturnType;
            _parameters = method.GetParameters().Select(p => new Parameter(p)).ToArray();
        }

        public string Name { get; }

        /// <summary>
        /// The MethodInfo constructor never sets a title, so reflected entry points always show
        /// their method name.
        /// </summary>
        public string Title => _title ?? Name;

        public Type? ReturnType { get; }

        public IEntryPointParameter[] GetParameters()
        {
            // Returns the stored array itself, not a copy; because Parameter[] is handed out
            // through array covariance, storing any other IEntryPointParameter implementation into
            // it throws ArrayTypeMismatchException.
            return _parameters;
        }

        public TAttribute? GetAttribute<TAttribute>() where TAttribute : Attribute
        {
            return _method?.GetCustomAttribute<TAttribute>();
        }

        public override string ToString() => Title;

        public class Parameter : IEntryPointParameter
        {
            private readonly ParameterInfo _parameter;

            public Parameter(ParameterInfo parameter)
            {
                _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
                Name = parameter.Name;
                Type = parameter.ParameterType;
                IsOptional = parameter.IsOptional;
                // A null here does not tell a parameter with no default apart from one whose
                // default value is null.
                DefaultValue = parameter.HasDefaultValue ? parameter.DefaultValue : null;
            }

            public string Name { get; }

            public string Title => Name;

            public Type Type { get; }

            public bool IsOptional { get; }

            public object? DefaultValue { get; }

            public TAttribute? GetAttribute<TAttribute>() where TAttribute : Attribute
            {
                return _parameter.GetCustomAttribute<TAttribute>();
            }

            public override string ToString() => Title;
        }
    }
}
