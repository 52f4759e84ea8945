/*
 * Chooses once per T whether values go through DynamicResolver-keyed formatters or ordinary ones,
 * depending on DataSerializersExtensions.IsDynamicType<T>().
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers
{
    using System;
    using System.Runtime.CompilerServices;
    using SelroLia.DOCs.Common.DataSerializers;

    public abstract class ResolverFormatter<T>
    {
        public static ResolverFormatter<T> Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
        }

        static ResolverFormatter()
        {
            Default = DataSerializersExtensions.IsDynamicType<T>()
                ? new UnionResolverFormatter<T>()
                : new DefaultResolverFormatter<T>();
        }

        public abstract T? Transform(T? value, DateTimeKind toZone);
    }
}
