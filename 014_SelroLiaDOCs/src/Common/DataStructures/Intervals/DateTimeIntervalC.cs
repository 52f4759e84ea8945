/*
 * Wraps DateTimeInterval in reference types, each of which implements Create. There is a plain
 * holder whose null stands for no interval, one that carries a weight, and one that carries an
 * arbitrary value. Two sets specialize IntervalSet, one for the plain struct and one for the
 * holder. Because of Create, generic operations such as Except, Shift and SplitInterval return
 * pieces of the same wrapper type and copy the attached weight or value onto every piece. Implicit
 * conversions move between the struct, its nullable form and the holder.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	/// <summary>
	/// A DateTime interval held by reference, so "no interval" is null (calendars' searches return
	/// null when they find no working time).
	/// </summary>
	public sealed class DateTimeIntervalC : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, DateTimeIntervalC>, IDateTimeIntervalContainer
	{
		/// <summary>
		/// The defaults make the interval half-open, [start;end), as in DateTimeInterval.
		/// </summary>
		public DateTimeIntervalC(DateTime start, DateTime end, bool includeStart = true, bool includeEnd = false)
			: this(new DateTimeInterval(start, end, includeStart, includeEnd))
		{
		}

		public DateTimeIntervalC(DateTimeInterval interval)
		{
			Interval = interval;
		}

		public DateTimeInterval Interval { get; }
		public DateTime Start => Interval.Start;
		public DateTime End => Interval.End;
		public bool IncludeStart => Interval.IncludeStart;
		public bool IncludeEnd => Interval.IncludeEnd;
		public bool IsStartInfinite => Interval.IsStartInfinite;
		public bool IsEndInfinite => Interval.IsEndInfinite;
		public TimeSpan Length => Interval.Length;

		/// <summary>
		/// Generic algorithms that cut or move intervals call this; each call allocates a new
		/// holder.
		/// </summary>
		public DateTimeIntervalC Create(DateTime start, DateTime end, bool includeStart, bool includeEnd) => new DateTimeIntervalC(start, end, includeStart, includeEnd);

		/// <summary>
		/// Each conversion allocates a new holder, so two conversions of the same interval give
		/// distinct objects.
		/// </summary>
		public static implicit operator DateTimeIntervalC(DateTimeInterval interval) => new DateTimeIntervalC(interval);

		/// <summary>
		/// A nullable with no value becomes null, so a null Intersection result stays null after
		/// conversion.
		/// </summary>
		public static implicit operator DateTimeIntervalC(DateTimeInterval? interval) => interval.HasValue ? new DateTimeIntervalC(interval.Value) : null;

		/// <summary>
		/// This reads Interval from the holder, so converting a null holder throws
		/// NullReferenceException.
		/// </summary>
		public static implicit operator DateTimeInterval(DateTimeIntervalC interval) => interval.Interval;

		public override string ToString() => Interval.ToString();
	}

	/// <summary> Non-overlapping DateTime intervals; overlapping or touching ones added are joined. </summary>
	public class DateTimeIntervalSet : IntervalSet<DateTimeInterval, DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, DateTimeIntervalSet>
	{
		/// <summary>
		/// Items are the intervals themselves, so the interval getter is the identity and combining
		/// two items just returns the merged interval. The hash lambda gives every item the same
		/// value, 0.
		/// </summary>
		public DateTimeIntervalSet()
			: base(x => x, DateTime.MaxValue, DateTime.MinValue, TimeSpan.Zero, (x, y, z) => x, _ => 0, true)
		{
		}

		/// <summary>
		/// Lets the base class make a new, empty set of this derived type.
		/// </summary>
		protected override DateTimeIntervalSet Create() => new DateTimeIntervalSet();
	}

	/// <summary> The same as <see cref="DateTimeIntervalSet"/> over <see cref="DateTimeIntervalC"/> items. </summary>
	public class DateTimeIntervalCSet : IntervalSet<DateTimeIntervalC, DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, DateTimeIntervalCSet>
	{
		/// <summary>
		/// Combining wraps the merged interval in a new holder; neither of the two merged holders
		/// is kept.
		/// </summary>
		public DateTimeIntervalCSet()
			: base(x => x.Interval, DateTime.MaxValue, DateTime.MinValue, TimeSpan.Zero, (x, y, z) => new DateTimeIntervalC(x), _ => 0, true)
		{
		}

		protected override DateTimeIntervalCSet Create() => new DateTimeIntervalCSet();
	}

	/// <summary> A DateTime interval with the weight of its time (how much work an hour of it takes). </summary>
	public sealed class WeightedDateTimeInterval : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, WeightedDateTimeInterval>, IDateTimeIntervalContainer
	{
		/// <summary>
		/// The weight defaults to 1.
		/// </summary>
		public WeightedDateTimeInterval(DateTimeInterval interval, double weight = 1)
		{
			Interval = interval;
			Weight = weight;
		}

		public DateTimeInterval Interval { get; }
		public double Weight { get; }
		public DateTime Start => Interval.Start;
		public DateTime End => Interval.End;
		public TimeSpan Length => Interval.Length;

		/// <summary>
		/// Pieces made here keep this item's Weight, so a split or shifted interval carries the
		/// same weight.
		/// </summary>
		public WeightedDateTimeInterval Create(DateTime start, DateTime end, bool includeStart, bool includeEnd) => new WeightedDateTimeInterval(new DateTimeInterval(start, end, includeStart, includeEnd), Weight);

		/// <summary>
		/// Prints the interval followed by its weight, for example with an x2 suffix for a weight
		/// of 2.
		/// </summary>
		public override string ToString() => $"{Interval} x{Weight}";
	}

	/// <summary> A DateTime interval with a value attached ("interval with"). </summary>
	public sealed class DateTimeIntervalMit<T> : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, DateTimeIntervalMit<T>>, IDateTimeIntervalContainer
	{
		public DateTimeIntervalMit(DateTimeInterval interval, T value)
		{
			Interval = interval;
			Value = value;
		}

		public DateTimeInterval Interval { get; }
		public T Value { get; }

		/// <summary>
		/// Every piece gets the same Value; when T is a reference type, all pieces share one
		/// object.
		/// </summary>
		public DateTimeIntervalMit<T> Create(DateTime start, DateTime end, bool includeStart, bool includeEnd) => new DateTimeIntervalMit<T>(new DateTimeInterval(start, end, includeStart, includeEnd), Value);

		/// <summary>
		/// Prints the interval followed by the attached value's own text.
		/// </summary>
		public override string ToString() => $"{Interval} {Value}";
	}
}
