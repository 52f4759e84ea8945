using System;
using System.Collections.Concurrent;

namespace SelroLia.DOCs.Common.Helpers
{
    public static partial class ObjectHelper
    {
        private static readonly ConcurrentDictionary<Type, object> _defaults = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// default(T) for the given type: a boxed zero value for value types, null otherwise
        /// (also for Nullable&lt;T&gt;). Boxed values are cached, so equal types give the same
        /// object.
        /// </summary>
        public static object GetDefaultValue( Type type )
        {
            if ( type == null || !type.IsValueType || Nullable.GetUnderlyingType(type) != null )
                return null;

            return _defaults.GetOrAdd(type, Activator.CreateInstance);
        }
    }
}
