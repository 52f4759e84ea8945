/*
 * Memoizes ObjectSegmentHelper.SerializeSegment closed over each resolver and element type pair,
 * building each closed method once and sharing it through Instance.
 */
using System;
using System.Reflection;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal sealed class SerializeSegmentCache : ResolverCache<MethodInfo>
    {
        public static readonly SerializeSegmentCache Instance = new SerializeSegmentCache();
        private SerializeSegmentCache()
        {
        }
        
        protected override MethodInfo Create(Type resolverType, Type elementType)
        {
            return ReflectionMethods.ObjectSegmentHelper_SerializeSegment.MakeGenericMethod(resolverType, elementType);
        }
    }
}
