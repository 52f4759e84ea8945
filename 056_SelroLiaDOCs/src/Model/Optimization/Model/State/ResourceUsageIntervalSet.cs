/*
 * Models resource load over time as intervals that carry a summed usage and a flag for whether
 * they hold working time. ResourceUsageInterval turns one resource usage into intervals, and
 * ResourceUsageIntervalSet feeds them to the generic IntervalSet. The set supplies Combine to
 * merge overlapping pieces, an extra-data hash, and Create so that derived sets stay tied to the
 * same resource.
 */
namespace SelroLia.DOCs.Model.Optimization.Model.State;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Model.Optimization.Model.Total;

[DebuggerDisplay("{Interval} {UsageText} {HaveWorkTime}")]
internal class ResourceUsageInterval : IDateTimeIntervalContainer
{
	public readonly decimal Usage;
	public readonly bool HaveWorkTime;

	public DateTimeInterval Interval { get; }

	private string UsageText
	{
		get { return this.Usage.ToString("P"); }
	}

	/// <summary>
	/// Covers the work from its start to its end with both bounds open.
	/// </summary>
	private ResourceUsageInterval(ResourceUsage usage, bool inWorkTime) : this(new DateTimeInterval(usage.Work.StartTime, usage.Work.EndTime, false, false), usage.Usage, inWorkTime)
	{
	}

	public ResourceUsageInterval(DateTime startTime, DateTime endTime, bool haveWorkTime, decimal usage) : this(new DateTimeInterval(startTime, endTime, false, false), usage, haveWorkTime)
	{
	}

	public ResourceUsageInterval(DateTime startTime, DateTime endTime, bool haveWorkTime) : this(new DateTimeInterval(startTime, endTime, false, false), 0, haveWorkTime)
	{
	}

	public ResourceUsageInterval(DateTimeInterval interval, decimal usage, bool haveWorkTime)
	{
		this.Interval = interval;
		this.Usage = usage;
		this.HaveWorkTime = haveWorkTime;
	}

	/// <summary>
	/// An exclusive usage yields one interval over the whole work, flagged as having no work time.
	/// Otherwise each working time of the work becomes its own interval flagged true.
	/// </summary>
	public static IEnumerable<ResourceUsageInterval> CreateFromResourceUsage(ResourceUsage usage)
	{
		if (usage.IsExclusive)
		{
			yield return new ResourceUsageInterval(usage, false);
		}
		else
		{
			foreach (var interval in usage.Work.WorkingTimes)
			{
				yield return new ResourceUsageInterval(interval.Start, interval.End, true, usage.Usage);
			}
		}
	}
}

internal class ResourceUsageIntervalSet : IntervalSet<ResourceUsageInterval, DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, ResourceUsageIntervalSet>
{
	private readonly Resource _resource;

	/// <summary>
	/// Combine captures this resource so that work-time checks on merged pieces use its calendar.
	/// </summary>
	public ResourceUsageIntervalSet(Resource resource) : base(
		x => x.Interval,
		DateTime.MaxValue,
		DateTime.MinValue,
		TimeSpan.Zero,
		(x, y, z) => Combine(resource, x, y, z),
		GetExDataHash,
		true)
	{
		_resource = resource;
	}

	/// <summary>
	/// Example: usage 0.25 with work time hashes to 250000, and without work time to -250000. The
	/// sign separates the flag, and fractions below one millionth are cut off.
	/// </summary>
	private static int GetExDataHash(ResourceUsageInterval x)
	{
		return (int)((x.HaveWorkTime ? 1 : -1) * (x.Usage * 1000000M));
	}

	private static ResourceUsageInterval Combine(Resource resource, DateTimeInterval x, ResourceUsageInterval y, ResourceUsageInterval z)
	{
		const bool IncludeStart = false;
		const bool IncludeEnd = false;
		// Merged pieces are always normalized to open bounds, matching how intervals are built in
		// this file.
		if (x.IncludeStart || x.IncludeEnd)
		{
			x = new DateTimeInterval(x.Start, x.End, IncludeStart, IncludeEnd);
		}

		// A zero-length piece returns null, so empty fragments are not kept.
		if (x.Length == TimeSpan.Zero)
		{
			return null;
		}

		// When both sides agree on the flag, it is kept; a missing z counts as false. Otherwise an
		// infinite piece counts as having work time, and a finite one asks the resource calendar.
		var haveWorkTime = y.HaveWorkTime == (z?.HaveWorkTime ?? false)
			? y.HaveWorkTime
			: x.IsStartInfinite || x.IsEndInfinite || resource.Calendar.HaveWorkingTimes(x);

		// Usages add, and a missing z contributes 0: 0.5 and 0.25 give 0.75.
		var usage = y.Usage + (z?.Usage ?? 0);

		return new ResourceUsageInterval(x, usage, haveWorkTime);
	}

	/// <summary>
	/// New sets built by the base class share this resource, so their Combine uses the same
	/// calendar.
	/// </summary>
	protected override ResourceUsageIntervalSet Create()
	{
		return new ResourceUsageIntervalSet(_resource);
	}
}
