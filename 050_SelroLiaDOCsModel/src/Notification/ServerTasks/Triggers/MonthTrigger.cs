/*
 * A monthly time trigger. Months (index 0 is January) and MonthDays (index 0 is day 1) are flag
 * arrays, and LastDay adds the last day of each selected month. Name renders the selection as
 * text. GetExecuteTime finds the next run by searching forward from today's run time: first the
 * rest of the current month, then the next selected month.
 */
using System;
using System.Text;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Triggers
{
	public class MonthTrigger : TimeTrigger
	{
		private bool[] _months = new bool[12];
		private bool[] _monthDays = new bool[31];

		public MonthTrigger()
		{
		}

		public bool[] Months
		{
			get
			{
				return _months;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// A replacement array must keep the length of the current one (12), because index
				// month - 1 is read without a bounds check.
				if (_months.Length != value.Length)
					throw new ArgumentException();
					
				_months = value;
		}
	}

		public bool[] MonthDays
		{
			get
			{
				return _monthDays;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (_monthDays.Length != value.Length)
					throw new ArgumentException();
					
				_monthDays = value;
		}
	}

		public bool LastDay { get; set; }

		public override string Name
		{
			get
			{
				StringBuilder result = new StringBuilder();

				result.Append(Texts.MonthTriggerNamePart).Append(' ');

				bool needToAppendSeparator = true;

				// The flag is true until the first item is written, so a comma is added only
				// between items.
				for (int i = 0; i < 31; i++)
				{
					if (_monthDays[i])
					{
						if (!needToAppendSeparator)
							result.Append(", ");
						result.Append(i + 1);
						needToAppendSeparator = false;
					}
				}

				if (LastDay)
				{
					if (!needToAppendSeparator)
						result.Append(", ");
					result.Append(Texts.LastDayText);
				}

				result.Append(' ');
				needToAppendSeparator = true;

				for (int i = 0; i < 12; i++)
				{
					if (_months[i])
					{
						if (!needToAppendSeparator)
							result.Append(", ");
						result.Append(new DateTime(DateTime.Now.Year, i + 1, 1).ToString("MMM"));
						needToAppendSeparator = false;
					}
				}

				result.Append(' ').AppendFormat(Texts.StartDateTimeText, StartTime);

				return result.ToString();
			}
		}

			
		public override DateTime GetExecuteTime(DateTime lastExecuteTime)
		{
			DateTime now = DateTime.Now;

			if (lastExecuteTime == DateTime.MinValue || StartTime > now)
				return StartTime;

			// day ends at the first selected day, or at 31 when none is selected; in that case the
			// trigger can fire only through LastDay, and without LastDay it never runs.
			int day = 0;
			while ((day < _monthDays.Length) && !_monthDays[day])
				day++;

			if ((day == _monthDays.Length) && !LastDay)
				return DateTime.MaxValue;

			DateTime newTime = SetTime(now);

			if (newTime < now)
				newTime = newTime.AddDays(1);

			int month = newTime.Month;

			if (_months[month - 1])
			{
				// This scans from newTime's day to the end of the current month and returns the
				// first selected day; if no selected day remains, it goes on to the later months.
				for (int i = newTime.Day; i <= DateTime.DaysInMonth(newTime.Year, newTime.Month); i++)
				{
					if (_monthDays[i - 1])
					{
						newTime = newTime.AddDays(i - newTime.Day);
						return newTime;
					}
				}
			}

			int counter = 0;

			// This steps to the first day of each following month, at most twelve times. Example:
			// starting on 20 March with January and June selected, it passes 1 April and 1 May and
			// stops on 1 June.
			while (counter++ < 12)
			{
				month = newTime.Month;
				if (month == 12)
					month = 1;
				else
					month++;
				newTime = newTime.AddDays(1 - newTime.Day).AddMonths(1);
				if (_months[month - 1] && newTime.Month == month)
					break;
			}

			// With only LastDay set, the result is the selected month's first day plus one month
			// minus one day, for example 30 June.
			if (day == _monthDays.Length)
				return newTime.AddMonths(1).AddDays(-1);

			while (true)
			{
				if (_monthDays[newTime.Day - 1])
					return newTime;

				if (newTime.Day == DateTime.DaysInMonth(newTime.Year, newTime.Month))
					break;

				newTime = newTime.AddDays(1);
			}

			// This is reached only when the selected month has no selected day, for example when
			// only day 31 is set in a 30-day month.
			return DateTime.MaxValue;
		}
	}
}
