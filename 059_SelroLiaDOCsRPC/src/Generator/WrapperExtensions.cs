using System;
using System.Linq.Expressions;
using System.Reflection;

using SelroLia.DOCs.RPC.Data;

namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// Closes the generic delegate and parameter-wrapper types the generated clients and servers
    /// use, from lists of type arguments.
    /// </summary>
    public static class WrapperExtensions
    {
        private static readonly Type[] _wrapperTypes =
        {
            typeof(ParametersWrapper),
            typeof(ParametersWrapper<>),
            typeof(ParametersWrapper<,>),
            typeof(ParametersWrapper<,,>),
            typeof(ParametersWrapper<,,,>),
            typeof(ParametersWrapper<,,,,>),
            typeof(ParametersWrapper<,,,,,>),
            typeof(ParametersWrapper<,,,,,,>),
            typeof(ParametersWrapper<,,,,,,,>),
            typeof(ParametersWrapper<,,,,,,,,>),
            typeof(ParametersWrapper<,,,,,,,,,>),
            typeof(ParametersWrapper<,,,,,,,,,,>),
            typeof(ParametersWrapper<,,,,,,,,,,,>),
        };

        /// <summary>
        /// Func over the types (the last one is the result) when isFunction is set, otherwise
        /// Action over them.
        /// </summary>
        public static ConstructorInfo BuildDelegateCtor(bool isFunction, params Type[] types)
        {
            return isFunction ? BuildFuncCtor(types) : BuildActionCtor(types);
        }

        public static ConstructorInfo BuildActionCtor(params Type[] types)
        {
            return GetDelegateCtor(Expression.GetActionType(types ?? Type.EmptyTypes));
        }

        public static ConstructorInfo BuildFuncCtor(params Type[] types)
        {
            if (types == null || types.Length == 0)
                throw new ArgumentException("A Func needs at least its result type", nameof(types));

            return GetDelegateCtor(Expression.GetFuncType(types));
        }

        /// <summary>
        /// ParametersWrapper closed over the types; no types give the empty ParametersWrapper.
        /// </summary>
        public static Type BuildParametersWrapper(params Type[] types)
        {
            int count = types?.Length ?? 0;

            if (count == 0)
                return _wrapperTypes[0];

            if (count >= _wrapperTypes.Length)
                throw new NotSupportedException($"Too many parameters: {count}");

            return _wrapperTypes[count].MakeGenericType(types);
        }

        private static ConstructorInfo GetDelegateCtor(Type delegateType)
        {
            // Delegates have one constructor: (object target, IntPtr method).
            return delegateType.GetConstructor(new[] { typeof(object), typeof(IntPtr) });
        }
    }
}
