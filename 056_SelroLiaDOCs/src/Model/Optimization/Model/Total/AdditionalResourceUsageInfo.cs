/*
 * Pairs a link interval, cast to DateTimeIntervalC, with a time span of resource use.
 */
using System;
using SelroLia.DOCs.Common.DataStructures.Intervals;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
    public sealed class AdditionalResourceUsageInfo
    {
        public readonly DateTimeIntervalC LinkInterval;
        public readonly TimeSpan TimeUsage;

        public AdditionalResourceUsageInfo(DateTimeInterval linkInterval, TimeSpan timeUsage)
        {
            // The explicit cast needs the given interval to be convertible to DateTimeIntervalC.
            LinkInterval = (DateTimeIntervalC)linkInterval;
            TimeUsage = timeUsage;
        }
    }
}
