/*
 * Converts a DateTime to UTC or local time, and is the formatter FormatterResolver returns for
 * DateTime.
 */
using System;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.WCFExtensions.Behaviors.ObjectSubstitute.DateTimeFormatters {
    internal sealed class DateTimeFormatter : Formatter<DateTime> {
        public override DateTime Convert(DateTime value, DateTimeKind toZone) {
            switch (toZone) {
                case DateTimeKind.Utc:
                    return value.ToUniversalTime();
                case DateTimeKind.Local:
                    return value.ToLocalTime();
                default:
                    // Unspecified names no target zone, so it fails with the enum value's name as
                    // the message.
                    throw new ApplicationException(toZone.EnumToString());
            }
        }
    }
}
