/*
 * Lets a TimeInterval be enumerated lazily as its start time followed by its end time.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed;

using System;
using System.Collections.Generic;
using References.Projects;

internal static class TimeIntervalExtensions
{
    public static IEnumerable<DateTime> GetDateTimes(this TimeInterval source)
    {
        yield return source.StartTime;
        yield return source.EndTime;
    }
}
