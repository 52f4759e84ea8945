/*
 * Converts DateTime values inside an object to UTC or local time through Formatter<T>.Default. For
 * the NonGeneric entry points it compiles, once per runtime type, a delegate that casts the object
 * argument, calls Transform<T> and boxes the result. These delegates are cached in a concurrent
 * dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SelroLia.DOCs.WCFExtensions.Behaviors.ObjectSubstitute.DateTimeFormatters;

namespace SelroLia.DOCs.WCFExtensions.Behaviors {
    /// <summary>
    /// Щадящий вариант <see cref="ObjectSubstitute"/>. Конвертирует в заданный часовой пояс.
    /// </summary>
    public static class ObjectSubstituteConvert {
        /// <summary>
        /// Заменяет часовой пояс объекта.
        /// </summary>
        public static T Transform<T>(T value, DateTimeKind toZone) {
            return Formatter<T>.Default.Convert(value, toZone);
        }

        public static class NonGeneric {
            /// <summary>
            /// Заменяет часовой пояс объекта.
            /// </summary>
            public static object Transform(object value, DateTimeKind toZone) {
                // A null value has no runtime type, so null is returned without conversion.
                return value != null ? Transform(value.GetType(), value, toZone) : null;
            }

            /// <summary>
            /// Заменяет часовой пояс объекта.
            /// </summary>
            public static object Transform(Type type, object value, DateTimeKind toZone) {
                return GetMethods(type).Transform(value, toZone);
            }

            private static readonly ConcurrentDictionary<Type, CompiledMethods> _converters =
                new ConcurrentDictionary<Type, CompiledMethods>();

            private static CompiledMethods GetMethods(Type type) {
                if (type == null) throw new ArgumentNullException(nameof(type));
                // Under concurrent first calls the factory may run more than once, but one
                // CompiledMethods is kept per type.
                return _converters.GetOrAdd(type, t => new CompiledMethods(t));
            }

            private sealed class CompiledMethods {
                internal CompiledMethods(Type type) {
                    // Picks the method named Transform with two parameters on this class, the
                    // generic Transform<T>, and closes it over the runtime type.
                    var method = typeof(ObjectSubstituteConvert)
                        .GetMethods()
                        .First(x => x.Name == "Transform" && x.GetParameters().Length == 2)
                        .MakeGenericMethod(type);
                    var param1 = Expression.Parameter(typeof(object), "value");
                    var param2 = Expression.Parameter(typeof(DateTimeKind), "toZone");
                    var lambda = Expression.Lambda<Func<object, DateTimeKind, object>>(
                        ToObject(Expression.Call(method, Cast(type, param1), param2)),
                        param1, param2
                    );
                    Transform = lambda.Compile();
                }

                internal readonly Func<object, DateTimeKind, object> Transform;

                private static Expression Cast(Type type, Expression value) {
                    // Value types are unboxed and reference types cast; for int the lambda is
                    // (value, toZone) => (object)Transform<int>((int)value, toZone).
                    return type.IsValueType ? Expression.Unbox(value, type) : Expression.Convert(value, type);
                }

                private static Expression ToObject(Expression value) {
                    return Expression.Convert(value, typeof(object));
                }
            }
        }
    }
}
