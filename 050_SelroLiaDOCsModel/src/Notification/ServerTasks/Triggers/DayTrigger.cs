using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Triggers
{
	/// <summary>
	/// Fires at StartTime's time of day, every DayInterval days after the previous run.
	/// </summary>
	public class DayTrigger : TimeTrigger
	{
		private int _dayInterval = 1;

		public DayTrigger()
		{
		}

		[XmlAttribute]
		[DefaultValue(1)]
		public int DayInterval
		{
			get { return _dayInterval; }
			set
			{
				// Zero or negative intervals are rejected, so the modulo arithmetic below never
				// divides by zero.
				if (value < 1)
					throw new ArgumentOutOfRangeException();
				_dayInterval = value;
			}
		}

		public override string Name
		{
			get { return string.Format(Texts.DayTriggerName, _dayInterval, StartTime); }
		}

			
		public override DateTime GetExecuteTime(DateTime lastExecuteTime)
		{
			DateTime now = DateTime.Now;

			// The first run, or a start still in the future, always goes to StartTime itself.
			if (lastExecuteTime == DateTime.MinValue || StartTime > now)
				return StartTime;

			DateTime newTime = SetTime(now);

			if (newTime < now)
				newTime = newTime.AddDays(1);

			if (_dayInterval > 1)
				while ((newTime - StartTime).Days % _dayInterval > 0)
					newTime = newTime.AddDays(1);

			// The result is the last run plus DayInterval days at the start's clock time, e.g.
			// last run on the 3rd with interval 2 gives the 5th. If that time has already passed,
			// the next time aligned to StartTime from now is used instead.
			DateTime nextTime = SetTime(lastExecuteTime.AddDays(_dayInterval));
			return nextTime >= now ? nextTime : newTime;
		}
	}
}
