using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
    public static class CollectionRemoveRangeExtensions
    {
        /// <summary>
        /// Removes every item from the collection (one occurrence per item). The items are read
        /// before removal starts, so they may be a query over the same collection only if
        /// materialized (ToList).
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
