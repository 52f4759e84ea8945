/*
 * Transforms a value with the Resolver-keyed default formatter according to its mode. In Convert
 * mode it returns the formatter's result. In Modify mode it changes the value in place and returns
 * the same reference. Any other mode throws.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers
{
    using System;
    using ObjectSubstitute.DateTimeFormatters;
    using SelroLia.DOCs.Common.Extensions;

    public sealed class DefaultResolverFormatter<T> : ResolverFormatter<T>
    {
        public sealed override T? Transform(T? value, DateTimeKind toZone)
        {
            var formatter = Formatter<Resolver, T>.Default;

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
