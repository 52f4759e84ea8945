/*
 * One-shot trigger at StartTime, and the base of the day, week and month triggers, which reuse
 * StartTime's time of day through SetTime.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Triggers
{
	public class TimeTrigger : Trigger
	{
		private DateTime _startTime;

		public TimeTrigger()
		{
		}

		[XmlAttribute]
		public DateTime StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				// Drops fractions of a second: 10,000,000 ticks make one second, so 09:30:15.7 is
				// stored as 09:30:15.
				_startTime = value.AddTicks(-(value.Ticks % (10 * 1000 * 1000)));
			}
		}

		public override string Name
		{
			get { return String.Format(Texts.TimeTriggerName, StartTime); }
		}

			
		public override DateTime GetExecuteTime(DateTime lastExecuteTime)
		{
			// Fires once: at StartTime before any run, and never after.
			if (lastExecuteTime == DateTime.MinValue)
			{
				return StartTime;
			}

			return DateTime.MaxValue;
		}

		protected DateTime SetTime(DateTime date)
		{
			// Puts StartTime's hour, minute and second on the given date; derived triggers use
			// this to keep a fixed time of day.
			return new DateTime(date.Year, date.Month, date.Day, StartTime.Hour, StartTime.Minute, StartTime.Second);
		}
	}
}
