using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
    public static class CollectionRemoveRangeExtensions
    {
        /// <summary>
        /// Removes every item of <paramref name="items"/> from the collection; items not in it are skipped.
        /// </summary>
        public static void RemoveRange<T>( this ICollection<T> collection, IEnumerable<T> items )
        {
            if ( collection == null )
                throw new ArgumentNullException( nameof( collection ) );
            if ( items == null )
                return;

            foreach ( var item in items )
                collection.Remove( item );
        }
    }
}
