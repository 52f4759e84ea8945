/*
 * Uses the same mode dispatch as DefaultResolverFormatter, but reads formatters keyed on
 * DynamicResolver. That is the family DynamicFormatter derives from, so dynamic types reach their
 * own handlers.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers
{
    using System;
    using ObjectSubstitute.DateTimeFormatters;
    using SelroLia.DOCs.Common.Extensions;

    public sealed class UnionResolverFormatter<T> : ResolverFormatter<T>
    {
        public sealed override T? Transform(T? value, DateTimeKind toZone)
        {
            var formatter = Formatter<DynamicResolver, T>.Default;

            switch (formatter.Mode)
            {
                case FormatterMode.Convert:
                    return formatter.Convert(value, toZone);
                case FormatterMode.Modify:
                    formatter.Modify(value!, toZone);
                    return value;
                default:
                    throw new NotSupportedException(formatter.Mode.EnumToString());
            }
        }
    }
}
