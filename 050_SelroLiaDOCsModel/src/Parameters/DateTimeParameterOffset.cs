/*
 * Represents a calendar offset as six separate integer counts, years down to seconds, stored as
 * given so that 90 minutes stays 90 minutes rather than becoming 1:30. ModifyDateTime applies the
 * counts to a DateTime. NowWithOffset, the comparison operators and the DateTime conversions all
 * go through ModifyDateTime with the current local time as base. Offsets travel as text in the
 * form years.months.days hours:minutes:seconds: ToString writes it, Parse splits it on those
 * separators, and TryParse accepts any non-digit separators. GetValueFromSubtraction builds an
 * offset from the gap between two dates.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

#pragma warning disable 1591

namespace SelroLia.DOCs.Model.Parameters
{
	[Serializable]
	public struct DateTimeParameterOffset : IEquatable<DateTimeParameterOffset>, IConvertible, ICloneable
	{
		/// <summary>
		/// All six fields are zero, since this is the default struct value. Parse and TryParse copy
		/// it as their starting result; because it is a struct, the copy can change without
		/// touching Zero.
		/// </summary>
		public static readonly DateTimeParameterOffset Zero = new DateTimeParameterOffset();

		/// <summary>
		/// Counts may be negative or zero, and nothing here bounds or normalizes them, so 25 hours
		/// stays 25 hours.
		/// </summary>
		private int _years;
		private int _months;
		private int _days;
		private int _hours;
		private int _minutes;
		private int _seconds;

		public DateTimeParameterOffset(int years, int months, int days, int hours, int minutes, int seconds)
		{
			_years = years;
			_months = months;
			_days = days;
			_hours = hours;
			_minutes = minutes;
			_seconds = seconds;
		}

		public DateTimeParameterOffset(DateTimeParameterOffset offset)
			: this(offset.Years, offset.Months, offset.Days, offset.Hours, offset.Minutes, offset.Seconds)
		{
		}

		public int Years { get { return _years; } set { _years = value; } }

		public int Months { get { return _months; } set { _months = value; } }

		public int Days { get { return _days; } set { _days = value; } }

		public int Hours { get { return _hours; } set { _hours = value; } }

		public int Minutes { get { return _minutes; } set { _minutes = value; } }

		public int Seconds { get { return _seconds; } set { _seconds = value; } }

		/// <summary>
		/// Uses local time from DateTime.Now, so reads at different moments give different results.
		/// </summary>
		public DateTime NowWithOffset { get { return ModifyDateTime(DateTime.Now); } }

		public DateTime ModifyDateTime(DateTime dateTime, bool decrement = false)
		{
			// Forward adds from years down to seconds; decrement subtracts in the reverse order.
			// Order matters because AddMonths and AddYears clamp the day to the month's length.
			// Jan 31 2024 plus 0.1.1 gives Feb 29, then Mar 1. Decrementing the same offset from
			// Mar 1 gives Feb 29, then Jan 29, so a round trip need not return the start.
			if (!decrement)
			{
				// A zero count skips its call. A count that moves past DateTime's range makes the
				// Add method throw ArgumentOutOfRangeException.
				if (_years != 0)
					dateTime = dateTime.AddYears(_years);

				if (_months != 0)
					dateTime = dateTime.AddMonths(_months);

				if (_days != 0)
					dateTime = dateTime.AddDays(_days);

				if (_hours != 0)
					dateTime = dateTime.AddHours(_hours);

				if (_minutes != 0)
					dateTime = dateTime.AddMinutes(_minutes);

				if (_seconds != 0)
					dateTime = dateTime.AddSeconds(_seconds);
			}
			else
			{
				if (_seconds != 0)
					dateTime = dateTime.AddSeconds(-_seconds);

				if (_minutes != 0)
					dateTime = dateTime.AddMinutes(-_minutes);

				if (_hours != 0)
					dateTime = dateTime.AddHours(-_hours);

				if (_days != 0)
					dateTime = dateTime.AddDays(-_days);

				if (_months != 0)
					dateTime = dateTime.AddMonths(-_months);

				if (_years != 0)
					dateTime = dateTime.AddYears(-_years);
			}

			return dateTime;
		}

		/// <summary>
		/// Returns first minus second in months, days, hours and minutes, borrowing from larger
		/// units. Years and seconds are always zero, and whole years go into months. Mar 10 2024
		/// 08:15 minus Jan 20 2024 10:30 gives 0.1.18 21:45:0.
		/// </summary>
		public static DateTimeParameterOffset GetValueFromSubtraction(DateTime first, DateTime second)
		{
			// Each unit is compared on its own, and a negative difference borrows from the next
			// larger unit of first, so later steps read the moved first. In the doc example, 15 -
			// 30 = -15 becomes 45, and first drops from 08:15 to 07:15.
			int minutes = first.Minute - second.Minute;

			if (minutes < 0)
			{
				// At hour 0 the borrowed hour comes from the previous day: adding 23 hours and
				// then taking one day turns 00:10 on Mar 10 into 23:10 on Mar 9, the same one-hour
				// step.
				if (first.Hour > 0)
				{
					minutes += 60;
					first = first.AddHours(-1);
				}
				else if (first.Day > 0)
				{
					minutes += 60;
					first = first.AddHours(23);
					first = first.AddDays(-1);
				}
			}

			int hours = first.Hour - second.Hour;

			// A negative hour difference borrows a day: hours gains 24 and first moves back one
			// day, so the day difference below shrinks by one. In the example, 7 - 10 = -3 becomes
			// 21, and Mar 10 becomes Mar 9.
			if (hours < 0)
			{
				if (first.Day > 0)
				{
					hours += 24;
					first = first.AddDays(-1);
				}
				else if (first.Month > 0)
				{
					hours += 24;
					first = first.AddDays(DateTime.DaysInMonth(first.Year, first.Month) - 1);
					first = first.AddMonths(-1);
				}
			}

			int days = first.Day - second.Day;

			if (days < 0)
			{
				if (first.Month > 0)
				{
					// The borrow uses the length of the month before first: 29 - 20 + 9 = 18 in the
					// example above. A day of second past that month's end counts as its last day,
					// as AddMonths clamps it: Mar 1 minus Jan 31 gives 0 + 1 = 1.
					var previousMonth = first.AddMonths(-1);
					days = Math.Max(DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month) - second.Day, 0) + first.Day;
					first = previousMonth;
				}
			}

			int months = first.Month - second.Month;

			// A negative month difference borrows a year. Feb 2025 minus Nov 2024 gives 2 - 11 =
			// -9, then 3, with first moved to 2024, so the year gap adds nothing.
			if (months < 0)
			{
				months += 12;
				first = first.AddYears(-1);
			}

			// Whole years become months here. When first is before second, the total turns
			// negative while the smaller units stay positive: Jan 1 2024 minus Feb 1 2024 gives
			// 11, then 11 - 12 = -1 months.
			months += (first.Year - second.Year) * 12;

			return new DateTimeParameterOffset(0, months, days, hours, minutes, 0);
		}

		public bool IsEmpty
		{
			get
			{
				return Years == 0 &&
					   Months == 0 &&
					   Days == 0 &&
					   Hours == 0 &&
					   Minutes == 0 &&
					   Seconds == 0;
			}
		}

		public override string ToString()
		{
			// Invariant culture keeps the digits and separators that Parse and TryParse read back.
			// Negative counts print with a leading minus, as in -1.0.0 0:0:0.
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2} {3}:{4}:{5}", _years, _months, _days, _hours, _minutes, _seconds);
		}

		public override bool Equals(object obj)
		{
			DateTimeParameterOffset value;

			// Any other type, or null, goes to ValueType.Equals, which returns false for it.
			if (obj is DateTimeParameterOffset)
				value = (DateTimeParameterOffset)obj;
			else
				return base.Equals(obj);

			return Equals(value);
		}

		public override int GetHashCode()
		{
			// Equal offsets hash equally. The same counts in different fields collide, such as
			// 1.2.0 0:0:0 and 2.1.0 0:0:0.
			return (_years ^
					_months ^
					_days ^
					_hours ^
					_minutes ^
					_seconds);
		}

		public static bool operator ==(DateTimeParameterOffset first, DateTimeParameterOffset second)
		{
			return first.Equals(second);
		}

		public static bool operator !=(DateTimeParameterOffset first, DateTimeParameterOffset second)
		{
			return !(first == second);
		}

		public static bool operator >(DateTimeParameterOffset first, DateTimeParameterOffset second)
		{
			// Both sides use one snapshot of now, yet the order can still depend on the date. From
			// Jan 31 2024, one month lands on Feb 29 and 30 days on Mar 1, so 0.1.0 < 0.0.30. From
			// Mar 1, one month reaches Apr 1 and 30 days Mar 31, so the order flips.
			DateTime dateTime = DateTime.Now;

			return first.ModifyDateTime(dateTime) > second.ModifyDateTime(dateTime);
		}

		public static bool operator <(DateTimeParameterOffset first, DateTimeParameterOffset second)
		{
			DateTime dateTime = DateTime.Now;

			return first.ModifyDateTime(dateTime) < second.ModifyDateTime(dateTime);
		}

		public static DateTimeParameterOffset Parse(string s)
		{
			// Null or empty input yields Zero rather than an error.
			if (string.IsNullOrEmpty(s))
				return Zero;

			// Any of the three separators splits, so 1 2 3 4 5 6 also parses. Pieces after the
			// sixth are ignored. Adjacent separators leave an empty piece, on which int.Parse
			// throws FormatException.
			var substrings = s.Split('.', ' ', ':');

			if (substrings.Length < 6)
				throw new FormatException();

			var value = Zero;

			value.Years = int.Parse(substrings[0], CultureInfo.InvariantCulture);
			value.Months = int.Parse(substrings[1], CultureInfo.InvariantCulture);
			value.Days = int.Parse(substrings[2], CultureInfo.InvariantCulture);
			value.Hours = int.Parse(substrings[3], CultureInfo.InvariantCulture);
			value.Minutes = int.Parse(substrings[4], CultureInfo.InvariantCulture);
			value.Seconds = int.Parse(substrings[5], CultureInfo.InvariantCulture);

			return value;
		}

		public static bool TryParse(string s, out DateTimeParameterOffset result)
		{
			result = Zero;

			// Input shorter than the 11 characters of Zero's text, 0.0.0 0:0:0, fails before any
			// matching.
			if ((s == null) || s.Length < Zero.ToString().Length)
				return false;

			const string yearsGroupName = "years";
			const string monthsGroupName = "months";
			const string daysGroupName = "days";
			const string hoursGroupName = "hours";
			const string minutesGroupName = "minutes";
			const string secondsGroupName = "seconds";

			// The pattern is anchored at both ends: six integers, each with an optional leading
			// minus, joined by any runs of characters other than digits and minus. Non-digits may
			// follow the last number. So 1y 2m 3d 4h 5min 6s matches, but a seventh number fails
			// the final non-digit run.
			String pattern = @"\A" +
							 @"[^0-9\-]*(?<" + yearsGroupName + @">\-?\d+)" +
							 @"[^0-9\-]*(?<" + monthsGroupName + @">\-?\d+)" +
							 @"[^0-9\-]*(?<" + daysGroupName + @">\-?\d+)" +
							 @"[^0-9\-]*(?<" + hoursGroupName + @">\-?\d+)" +
							 @"[^0-9\-]*(?<" + minutesGroupName + @">\-?\d+)" +
							 @"[^0-9\-]*(?<" + secondsGroupName + @">\-?\d+)" +
							 @"\D*\Z";

			Match match = Regex.Match(s, pattern);

			if (!match.Success)
				return false;

			// Fields are written directly on result, which is a copy of Zero, so Zero stays
			// unchanged.
			result._years = int.Parse(match.Groups[yearsGroupName].Value, CultureInfo.InvariantCulture);
			result._months = int.Parse(match.Groups[monthsGroupName].Value, CultureInfo.InvariantCulture);
			result._days = int.Parse(match.Groups[daysGroupName].Value, CultureInfo.InvariantCulture);
			result._hours = int.Parse(match.Groups[hoursGroupName].Value, CultureInfo.InvariantCulture);
			result._minutes = int.Parse(match.Groups[minutesGroupName].Value, CultureInfo.InvariantCulture);
			result._seconds = int.Parse(match.Groups[secondsGroupName].Value, CultureInfo.InvariantCulture);

			return true;
		}

		public bool Equals(DateTimeParameterOffset other)
		{
			return _years == other._years &&
				   _months == other._months &&
				   _days == other._days &&
				   _hours == other._hours &&
				   _minutes == other._minutes &&
				   _seconds == other._seconds;
		}

		/// <summary>
		/// Reporting DateTime makes converting callers treat the offset as the moment it reaches
		/// from now.
		/// </summary>
		TypeCode IConvertible.GetTypeCode()
		{
			return TypeCode.DateTime;
		}

		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			// The provider is ignored; the result is local now plus the offset, so calls at
			// different moments differ.
			return NowWithOffset;
		}

		String IConvertible.ToString(IFormatProvider provider)
		{
			return ToString();
		}

		Object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			// Only this struct and DateTime are supported. Any other target, string included,
			// throws here, and the boolean and numeric conversions below throw as well.
			if (conversionType == typeof(DateTimeParameterOffset))
				return this;

			if (conversionType == typeof(DateTime))
				return NowWithOffset;

			throw new InvalidCastException();
		}

		Boolean IConvertible.ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Byte IConvertible.ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Char IConvertible.ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Double IConvertible.ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Int16 IConvertible.ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Int32 IConvertible.ToInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Int64 IConvertible.ToInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		SByte IConvertible.ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Single IConvertible.ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		UInt16 IConvertible.ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		UInt32 IConvertible.ToUInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		UInt64 IConvertible.ToUInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		Object ICloneable.Clone()
		{
			return Clone();
		}

		public DateTimeParameterOffset Clone()
		{
			// Copies the six counts through the copy constructor; plain assignment of the struct
			// would give the same copy.
			return new DateTimeParameterOffset(this);
		}
	}
}
