/*
 * Creates closed generic instances by reflection and picks the resolver type for an element type.
 * Every dynamic element type goes to the dynamic resolver, whatever resolver was asked for.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Collections.Concurrent;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal static class ObjectHelper
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object Create(Type type, params Type[] genericTypes)
        {
            return Activator.CreateInstance(type.MakeGenericType(genericTypes));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object Create<TStart>(Type type, Type gerericTypeInfo)
        {
            return Activator.CreateInstance(type.MakeGenericType(gerericTypeInfo.GetGenericArguments().StartsWith(typeof(TStart))));
        }

        internal static Type GetResolverType<TResolverType>(Type elementType)
        {
            return GetResolverType(elementType, typeof(TResolverType));
        }

        internal static Type GetResolverType(Type elementType)
        {
            return GetResolverType(elementType, TypeCache.DefaultResolverType);
        }

        internal static Type GetResolverType(Type elementType, Type resolverType)
        {
            // This check takes priority over resolverType, so GetResolverType<TResolverType> has
            // no effect for dynamic types.
            if (elementType.IsDynamicType())
            {
                return TypeCache.DynamicResolverType;
            }
            else
            {
                return resolverType;
            }
        }
    }
}
