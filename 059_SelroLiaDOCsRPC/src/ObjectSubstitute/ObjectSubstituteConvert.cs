/*
 * Entry point for shifting the DateTime values inside an object to UTC or local time. Generic
 * callers go through ResolverFormatter<T>.Default, which chooses the formatter family for T.
 * NonGeneric serves callers that hold only a runtime Type. For each such type it compiles
 * delegates once, boxing and unboxing around Transform<T> and HasTransform<T>, and caches them in
 * a concurrent dictionary.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using ObjectSubstitute.DateTimeFormatters;
    using ObjectSubstitute.Resolvers;

    public static class ObjectSubstituteConvert
    {
        public static class NonGeneric
        {
            public static object? Transform(object? value, DateTimeKind toZone)
            {
                // A null value has no runtime type to dispatch on, so null is returned directly.
                return value is { } ? Transform(value.GetType(), value, toZone) : null;
            }

            public static object? Transform(Type type, object? value, DateTimeKind toZone)
            {
                var compiled = GetMethods(type);
                return compiled.Transform(value, toZone);
            }

            public static bool HasTransform(Type type)
            {
                var compiled = GetMethods(type);
                return compiled.HasTransform();
            }

            private static CompiledMethods GetMethods(Type type)
            {
                if (type is null)
                    throw new ArgumentNullException(nameof(type));

                // GetOrAdd may run the factory more than once under contention, but only one
                // CompiledMethods is kept for each type.
                return _converters.GetOrAdd(type, static t => new CompiledMethods(t));
            }

            private static readonly ConcurrentDictionary<Type, CompiledMethods> _converters = new ConcurrentDictionary<Type, CompiledMethods>();

            private sealed class CompiledMethods
            {
                public readonly Func<object?, DateTimeKind, object?> Transform;
                public readonly Func<bool> HasTransform;

                public CompiledMethods(Type type)
                {
                    var methodInfos = typeof(ObjectSubstituteConvert).GetMethods();

                    // Picks the generic two-parameter Transform<T>. GetMethods returns only this
                    // class's own public members plus those of object, so the NonGeneric overloads
                    // cannot match.
                    var transformMethodInfo = methodInfos.First(m => m.Name == nameof(ObjectSubstituteConvert.Transform) && m.GetParameters().Length == 2)
                                                         .MakeGenericMethod(type);

                    var value = Expression.Parameter(typeof(object), "value");
                    var toZone = Expression.Parameter(typeof(DateTimeKind), "toZone");

                    // The body is Transform<T>((T)value, toZone), and ToObject boxes the result
                    // back to object.
                    var funcT = Expression.Call(transformMethodInfo, Cast(type, value), toZone);

                    Transform = Expression.Lambda<Func<object?, DateTimeKind, object?>>(ToObject(funcT), value, toZone)
                                          .Compile();

                    var hasTransformMethodInfo = methodInfos.First(m => m.Name == nameof(ObjectSubstituteConvert.HasTransform))
                                                            .MakeGenericMethod(type);

                    HasTransform = Expression.Lambda<Func<bool>>(Expression.Call(hasTransformMethodInfo))
                                             .Compile();
                }

                private static Expression Cast(Type type, Expression value)
                {
                    // Value types need Unbox to read the boxed value, while reference types take a
                    // plain cast.
                    return type.IsValueType
                        ? Expression.Unbox(value, type)
                        : (Expression)Expression.Convert(value, type);
                }

                private static Expression ToObject(Expression value)
                {
                    return Expression.Convert(value, typeof(object));
                }
            }
        }

        public static T? Transform<T>(T? value, DateTimeKind toZone)
        {
            return ResolverFormatter<T>.Default.Transform(value, toZone);
        }

        public static bool HasTransform<T>()
        {
            // True for any formatter except the identity fallback, which includes an
            // ErrorFormatter left by a failed lookup.
            return Formatter<Resolver, T>.Default is not EmptyFormatter<Resolver, T>;
        }
    }
}
