using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
    public static class CollectionAddRangeExtensions
    {
        /// <summary>
        /// Adds every item to the collection (a set keeps one copy of each).
        /// </summary>
        public static void AddRange<T>( this ICollection<T> collection, IEnumerable<T> items )
        {
            if ( collection == null )
                throw new ArgumentNullException( nameof( collection ) );
            if ( items == null )
                return;

            foreach ( var item in items )
                collection.Add( item );
        }
    }
}
