/*
 * Moves a DateTime into UTC or local time. It works only through Convert, since the value is a
 * copy and Modify has nothing to change.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using System;
    using ObjectSubstitute.Resolvers;
    using SelroLia.DOCs.Common.Extensions;

    internal sealed class DateTimeFormatter<TResolver> : Formatter<TResolver, DateTime>
        where TResolver : Resolver
    {
        public override FormatterMode Mode => FormatterMode.Convert;

        public override DateTime Convert(DateTime value, DateTimeKind toZone)
        {
            return toZone switch
            {
                DateTimeKind.Utc => value.ToUniversalTime(),
                DateTimeKind.Local => value.Kind is DateTimeKind.Unspecified ? new DateTime(value.Ticks, DateTimeKind.Local) : value.ToLocalTime(),
                _ => throw new NotSupportedException(toZone.EnumToString())
            };
        }

        public override void Modify(DateTime value, DateTimeKind toZone)
        {
            throw new NotSupportedException();
        }
    }
}
