/*
 * Caches, per resolver and element type pair, the closed generic type made from
 * TypeCache.CacheSegment, through one shared instance.
 */
using System;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal sealed class SegmentCache : ResolverCache<Type>
    {
        public static readonly SegmentCache Instance = new SegmentCache();

        private SegmentCache()
        {

        }

        protected override Type Create(Type resolverType, Type elementType)
        {
            return TypeCache.CacheSegment.MakeGenericType(resolverType, elementType);
        }
    }
}
