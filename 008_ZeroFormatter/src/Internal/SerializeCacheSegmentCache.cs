/*
 * Memoizes ObjectSegmentHelper.SerializeCacheSegment closed over each resolver and element type
 * pair. Each closed generic method is built once and shared through the single Instance.
 */
using System;
using System.Reflection;
using ZeroFormatter.Segments;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal sealed class SerializeCacheSegmentCache : ResolverCache<MethodInfo>
    {
        public static readonly SerializeCacheSegmentCache Instance = new SerializeCacheSegmentCache();

        private SerializeCacheSegmentCache()
        {
        }

        protected override MethodInfo Create(Type resolverType, Type elementType)
        {
            return ReflectionMethods.ObjectSegmentHelper_SerializeCacheSegment.MakeGenericMethod(resolverType, elementType);
        }
    }
}
