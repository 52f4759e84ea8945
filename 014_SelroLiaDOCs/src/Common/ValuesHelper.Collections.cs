using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Common
{
    public static partial class ValuesHelper
    {
        /// <summary>
        /// The value converted to T (see TypesHelper.Convert): null and DBNull give default(T);
        /// a value that can't be converted throws.
        /// </summary>
        public static T Convert<T>( this object value ) => TypesHelper.Convert<T>(value, true);

        /// <summary>
        /// True when T is a generic collection type (ICollection&lt;X&gt; or a type that
        /// implements it), strings excluded.
        /// </summary>
        public static bool IsGenericCollection<T>() => GetCollectionInterface(typeof(T)) != null;

        /// <summary>
        /// Item type X of a collection type T that implements ICollection&lt;X&gt;; null for any other T.
        /// </summary>
        public static Type GetGenericCollectionItemType<T>() => GetCollectionInterface(typeof(T))?.GetGenericArguments()[0];

        /// <summary>
        /// A new empty collection of the given type: for an interface type (IList&lt;X&gt;,
        /// ICollection&lt;X&gt;, IEnumerable&lt;X&gt;) a List&lt;X&gt; with the given capacity, for a
        /// class the instance its parameterless constructor makes.
        /// </summary>
        public static object CreateGenericCollection( Type collectionType, int capacity )
        {
            if ( collectionType == null )
                throw new ArgumentNullException(nameof(collectionType));

            if ( collectionType.IsInterface )
            {
                var itemType = GetCollectionInterface(collectionType)?.GetGenericArguments()[0]
                               ?? collectionType.GetGenericArguments().FirstOrDefault()
                               ?? throw new NotSupportedException(collectionType.FullName);
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType), capacity);
            }

            return Activator.CreateInstance(collectionType);
        }

        /// <summary>
        /// Adds the value, converted to the item type, to a collection that implements
        /// ICollection&lt;X&gt;.
        /// </summary>
        public static void AddToGenericCollection( object collection, object value )
        {
            if ( collection == null )
                throw new ArgumentNullException(nameof(collection));

            var collectionInterface = GetCollectionInterface(collection.GetType())
                                      ?? throw new NotSupportedException(collection.GetType().FullName);
            var itemType = collectionInterface.GetGenericArguments()[0];
            var item = value == null || value is DBNull
                ? null
                : itemType.IsInstanceOfType(value)
                    ? value
                    : System.Convert.ChangeType(value, Nullable.GetUnderlyingType(itemType) ?? itemType, System.Globalization.CultureInfo.InvariantCulture);
            collectionInterface.GetMethod("Add").Invoke(collection, new[] { item });
        }

        private static Type GetCollectionInterface( Type type )
        {
            if ( type == null || type == typeof(string) )
                return null;

            if ( type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ICollection<>) )
                return type;

            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
        }
    }
}
