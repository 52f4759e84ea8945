/*
 * Exposes the connection's mail reminders as calendar appointments and maps appointment parameters
 * (comment, header, start time) back onto the underlying Reminder. GetAppointmentsCore yields each
 * reminder only once per cache lifetime, tracking ids in a set that ResetCache replaces. Changing
 * an appointment's start time writes the new date into the reminder and saves it at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Model.Mail.Reminders;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Logic;
using SelroLia.DOCs.Model.Scheduler.Xml;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Scheduler
{
	public class CalendarReminderSetting : CalendarCategorySettingsWithParameters
	{
		/// <summary>
		/// Ids of reminders already yielded. A reminder whose id is in this set is skipped on later
		/// enumerations until ResetCache swaps in an empty set.
		/// </summary>
		private HashSet<int> _loadedObjects = new HashSet<int>();

		public CalendarReminderSetting()
		{
		}

		public CalendarReminderSetting(ICalculateParameterValue parameterValueCalculator) : base(
			parameterValueCalculator)
		{
		}

		public CalendarReminderSetting(ICalculateParameterValue parameterValueCalculator,
			CalendarCategory category) : base(
			parameterValueCalculator, category)
		{
		}

		public override string GetName()
		{
			return Texts.Reminders;
		}

		/// <summary>
		/// The start and end bounds are ignored, so every not-yet-yielded reminder is returned
		/// whatever its date. Cancellation only stops the loop; ids added before it stay recorded.
		/// </summary>
		protected override IEnumerable<ICalendarAppointment> GetAppointmentsCore(DateTime? start, DateTime? end,
			CancellationToken cancellationToken)
		{
			foreach (var reminder in ReminderManager.Reminders)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					break;
				}

				// HashSet.Add returns false for an id already present. For example, after
				// reminders 5 and 7 were yielded, a second call returns neither of them.
				if (_loadedObjects.Add(reminder.Id))
				{
					yield return new ReminderAppointment(reminder, this);
				}
			}
		}

		/// <summary>
		/// Builds a copy that shares the same parameter calculator and category.
		/// </summary>
		protected override CalendarCategorySettingBase CreateInstance()
		{
			return new CalendarReminderSetting(ParameterValueCalculator, Category);
		}

		public override string GetCommentParameterValue(ICalendarAppointment calendarAppointment)
		{
			var reminder = calendarAppointment.GetCoreObject() as Reminder;
			return reminder?.Text ?? string.Empty;
		}

		public override string GetHeaderParameterValue(ICalendarAppointment calendarAppointment)
		{
			var reminder = calendarAppointment.GetCoreObject() as Reminder;
			if (reminder == null)
			{
				return string.Empty;
			}

			return reminder.ToString();
		}

		public override DateTime GetStartTimeParameterValue(ICalendarAppointment calendarAppointment)
		{
			var reminder = calendarAppointment.GetCoreObject() as Reminder;
			if (reminder == null)
			{
				// DateTime.MinValue is returned when the appointment does not wrap a Reminder.
				return DateTime.MinValue;
			}

			return reminder.Date;
		}

		public override void SetStartTimeParameterValue(ICalendarAppointment calendarAppointment, DateTime value)
		{
			var reminder = calendarAppointment.GetCoreObject() as Reminder;
			if (reminder == null)
			{
				return;
			}

			reminder.Date = value;
			// Every start-time change is persisted immediately.
			reminder.Save();
		}

		internal ReminderManager ReminderManager => Connection.Mail.ReminderManager;

		public override void ResetCache()
		{
			base.ResetCache();
			// A fresh set makes the next GetAppointmentsCore yield every reminder again.
			_loadedObjects = new HashSet<int>();
		}

		public override CalendarSettingDescription CreateDescription()
		{
			var calendarSettingDescription = base.CreateDescription();
			// Stores the runtime class name, here "CalendarReminderSetting", as the description's
			// Type.
			calendarSettingDescription.Type = GetType().Name;
			return calendarSettingDescription;
		}

		public override void Refresh()
		{
		}
	}
}
