/*
 * Memoizes ObjectSegmentHelper.SerializeFixedLength closed over each resolver and element type
 * pair. Each closed generic method is built once and shared through the single Instance.
 */
using System;
using System.Reflection;
using ZeroFormatter.Segments;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal sealed class SerializeFixedLengthCache : ResolverCache<MethodInfo>
    {
        public static readonly SerializeFixedLengthCache Instance = new SerializeFixedLengthCache();

        private SerializeFixedLengthCache()
        {
        }

        protected override MethodInfo Create(Type resolverType, Type elementType)
        {
            return ReflectionMethods.ObjectSegmentHelper_SerializeFixedLength.MakeGenericMethod(resolverType, elementType);
        }
    }
}
