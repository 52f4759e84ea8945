/*
 * Base for formatters of polymorphic reference types. Modify dispatches on the object's runtime
 * type to handlers registered through Add, and only Modify mode is supported.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using System;
    using System.Collections.Generic;
    using ObjectSubstitute.Resolvers;

    public abstract class DynamicFormatter<T> : Formatter<DynamicResolver, T>
        where T : class
    {
        public override FormatterMode Mode => FormatterMode.Modify;

        public override T? Convert(T? value, DateTimeKind toZone)
        {
            throw new NotSupportedException();
        }

        public override void Modify(T? value, DateTimeKind toZone)
        {
            // Lookup uses the exact runtime type, so null values and unregistered types, including
            // subclasses of registered ones, are left untouched.
            if (value is { } && _map.TryGetValue(value.GetType(), out var modifyFunc))
            {
                modifyFunc(value, toZone);
            }
        }

        public void Add<TType>()
            where TType : T
        {
            // Each handler casts back to TType and calls that type's Resolver-keyed default
            // formatter. Dictionary.Add throws if the same type is registered twice.
            _map.Add(typeof(TType), (T value, DateTimeKind toZone) => Formatter<Resolver, TType>.Default.Modify((TType)value, toZone));
        }

        /// <summary>
        /// The map is static, so there is one per closed T, shared by every instance.
        /// </summary>
        private static readonly Dictionary<Type, ModifyDelegate<T>> _map = new Dictionary<Type, ModifyDelegate<T>>();
    }
}
