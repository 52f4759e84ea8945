/*
 * Builds the type arrays used as signatures for generated members from a ServiceMethod's
 * parameters. The overloads copy the parameter types and add one or two given types before or
 * after them. The fixed-shape helpers build the task types, the data part triple and the message
 * signatures, which pair with ParameterNamesExtensions and with the delegate shapes in
 * ClientExtensions.
 */
using System;

namespace SelroLia.DOCs.RPC.Generator
{
    public static class ParameterTypesExtensions
    {
        public static Type[] GetParameterTypes(this ServiceMethod method)
        {
            // A method with no parameters returns the shared empty array.
            if (method.Parameters.Count == 0)
                return Array.Empty<Type>();

            Type[] types = new Type[method.Parameters.Count];

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                types[i] = method.Parameters[i].Type;
            }

            return types;
        }

        public static Type[] GetParameterTypes(this ServiceMethod method, Type lastType)
        {
            Type[] types = new Type[method.Parameters.Count + 1];

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                types[i] = method.Parameters[i].Type;
            }

            // With parameters (int, string) and context as lastType, the result is int, string,
            // context.
            types[method.Parameters.Count] = lastType;

            return types;
        }

        /// <summary>
        /// The two trailing types go after all parameters in the given order, previousLastType
        /// first and then lastType.
        /// </summary>
        public static Type[] GetParameterTypes(this ServiceMethod method, Type previousLastType, Type lastType)
        {
            Type[] types = new Type[method.Parameters.Count + 2];

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                types[i] = method.Parameters[i].Type;
            }

            types[method.Parameters.Count] = previousLastType;
            types[method.Parameters.Count + 1] = lastType;

            return types;
        }

        /// <summary>
        /// The first type takes index 0, which moves each parameter one place to the right.
        /// </summary>
        public static Type[] GetParameterTypesWithFirst(this ServiceMethod method, Type firstType)
        {
            Type[] types = new Type[method.Parameters.Count + 1];

            types[0] = firstType;

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                types[i + 1] = method.Parameters[i].Type;
            }

            return types;
        }

        /// <summary>
        /// Puts one type before the parameters and one after them; for example, Guid with (int,
        /// string) and a result type gives Guid, int, string, result.
        /// </summary>
        public static Type[] GetParameterTypesWithFirstAndLast(this ServiceMethod method, Type firstType, Type lastType)
        {
            Type[] types = new Type[method.Parameters.Count + 2];

            types[0] = firstType;

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                types[i + 1] = method.Parameters[i].Type;
            }

            types[method.Parameters.Count + 1] = lastType;

            return types;
        }

        /// <summary>
        /// Wraps the first parameter type in the task generic, so the method needs at least one
        /// parameter, as do the value-task and data part helpers below.
        /// </summary>
        public static Type GetTaskParameterType(this ServiceMethod method)
        {
            return ServiceTypes.TTaskType.MakeGenericType(method.Parameters[0].Type);
        }

        public static Type GetValueTaskParameterType(this ServiceMethod method)
        {
            return ServiceTypes.TValueTaskType.MakeGenericType(method.Parameters[0].Type);
        }

        /// <summary>
        /// Gives the triple of Guid, int and the first parameter type, which
        /// BuildStreamRequestFuncCtor also uses.
        /// </summary>
        public static Type[] GetDataPartParameters(this ServiceMethod method)
        {
            return new Type[] { ServiceTypes.GuidType, ServiceTypes.IntType, method.Parameters[0].Type };
        }

        /// <summary>
        /// Only the first parameter counts as the message. A method without parameters gets
        /// ServiceTypes.StreamClientCallContextTypes instead.
        /// </summary>
        public static Type[] GetRequestMessageParameters(this ServiceMethod method)
        {
            if (method.Parameters.Count == 0)
                return ServiceTypes.StreamClientCallContextTypes;

            return new Type[] { method.Parameters[0].Type, ServiceTypes.StreamType, ServiceTypes.ClientCallContextType };
        }

        /// <summary>
        /// A method without parameters gets ServiceTypes.ClientCallContextArrayType; otherwise the
        /// first parameter comes before the context.
        /// </summary>
        public static Type[] GetResponseMessageParameters(this ServiceMethod method)
        {
            if (method.Parameters.Count == 0)
                return ServiceTypes.ClientCallContextArrayType;

            return new Type[] { method.Parameters[0].Type, ServiceTypes.ClientCallContextType };
        }
    }
}
