/*
 * Resolves the proxy type for each resolver and element type pair. It calls the static
 * GetProxyType method of DynamicObjectSegmentBuilder closed over that pair and caches each result
 * through ResolverCache.
 */
using System;
using System.Reflection;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal sealed class ProxyTypeCache : ResolverCache<Type>
    {
        public static readonly ProxyTypeCache Instance = new ProxyTypeCache();

        private ProxyTypeCache()
        {
        }

        protected override Type Create(Type resolverType, Type elementType)
        {
            var closedBuilderType = TypeCache.DynamicObjectSegmentBuilder.MakeGenericType(resolverType, elementType);
            return closedBuilderType.GetTypeInfo().GetMethod("GetProxyType").Invoke(null, null) as Type;
        }
    }
}
