/*
 * Schedules a task on chosen weekdays every WeekInterval weeks at StartTime's time of day. Days
 * holds seven flags indexed by DayOfWeek, so index 0 is Sunday, and it defaults to Monday through
 * Friday; the indexer reads and writes the same array. GetExecuteTime finds the next slot from
 * now, skipping weeks that are not a whole number of intervals after the week of StartTime.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Triggers
{
	public class WeekTrigger : TimeTrigger
	{
		private bool[] _days = new bool[] { false, true, true, true, true, true, false };
		private int _weekInterval = 1;

		public WeekTrigger()
		{
		}

		[XmlIgnore]
		public bool this[DayOfWeek day]
		{
			get
			{
				return _days[(int)day];
			}
			set
			{
				_days[(int)day] = value;
			}
		}

		public bool[] Days
		{
			get
			{
				return _days;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// The array must keep 7 entries, one per DayOfWeek value.
				if (_days.Length != value.Length)
					throw new ArgumentException();
					
				_days = value;
		}
	}

		[XmlAttribute]
		[DefaultValue(1)]
		public int WeekInterval
		{
			get { return _weekInterval; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException();
				_weekInterval = value;
			}
		}

		public override string Name
		{
			get { return string.Format(Texts.WeekTriggerName, WeekInterval, StartTime); }
		}
			
		public override DateTime GetExecuteTime(DateTime lastExecuteTime)
		{
			DateTime now = DateTime.Now;

			// Before the first run, StartTime is passed in as the last run: a future start is
			// returned as is, and a past one gets the next slot from now.
			if (lastExecuteTime == DateTime.MinValue)
				return GetExecuteTime(StartTime);

			if (StartTime > now)
				return StartTime;

			// With no weekday selected there is no run at all.
			if (!_days.Any(d => d))
				return DateTime.MaxValue;

			DateTime newExecuteTime = SetTime(now);

			if (newExecuteTime < now)
				newExecuteTime = newExecuteTime.AddDays(1);

			// Moves forward one week at a time, counting from the Monday of the start week, until
			// the distance is a whole number of intervals. For example, with an interval of 2, a
			// slot 7 days after the start Monday jumps to the Monday 14 days after it.
			if (_weekInterval > 1)
			{
				DateTime startWeek = GetMonday(StartTime);

				DateTime nowWeek = GetMonday(newExecuteTime);

				while ((nowWeek - startWeek).Days % (7 * _weekInterval) > 0)
					newExecuteTime = nowWeek = nowWeek.AddDays(7);
			}

			int count = 0;

			// Steps to the next selected weekday; at least one is selected, so seven steps are
			// enough.
			while (!this[newExecuteTime.DayOfWeek])
			{
				if (count++ == 7)
					throw new InvalidOperationException();

				newExecuteTime = newExecuteTime.AddDays(1);
			}

			return newExecuteTime;
		}

		/// <summary>
		/// Returns the Monday of the date's week, treating Sunday as the last day of the week:
		/// Wednesday goes back 2 days, Sunday goes back 6.
		/// </summary>
		private static DateTime GetMonday(DateTime date)
		{
			if (date.DayOfWeek != DayOfWeek.Sunday)
				return date.AddDays(1 - (int)date.DayOfWeek);

			return date.AddDays(-6);
		}

	}
}
