/*
 * Supplies ObjectSegmentHelper.DeserializeSegment closed over each resolver and element type pair.
 * Each closed method is built once through the ResolverCache base and shared through the single
 * Instance.
 */
using System;
using System.Reflection;
using ZeroFormatter.Segments;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal sealed class DeserializeSegmentCache : ResolverCache<MethodInfo>
    {
        public static readonly DeserializeSegmentCache Instance = new DeserializeSegmentCache();
        private DeserializeSegmentCache()
        {
        }

        protected override MethodInfo Create(Type resolverType, Type elementType)
        {
            return ReflectionMethods.ObjectSegmentHelper_DeserializeSegment.MakeGenericMethod(resolverType, elementType);
        }
    }
}
