/*
 * Base for calendar appointments: holds the header, comment, times and keys that a view edits, and
 * reads status and whether the time can be changed from the category setting given to the
 * constructor, which must not be null. Subclasses override GetCoreObject and Release to expose,
 * and later drop, the object behind the appointment.
 */
using System;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Scheduler.Entities
{
	public abstract class CalendarAppointmentBase : ICalendarAppointment
	{
		/// <summary>
		/// Null until SetMacroContext is called; the subclasses then fall back to a context they
		/// build themselves.
		/// </summary>
		private MacroContext _macroContext;

		protected CalendarAppointmentBase(CalendarCategorySettingBase calendarCategorySetting)
		{
			if (calendarCategorySetting == null)
			{
				throw new ArgumentNullException(nameof(calendarCategorySetting));
			}

			Setting = calendarCategorySetting;
		}

		public String Header { get; set; }

		public String Comment { get; set; }

		public DateTime Start { get; set; }

		public DateTime End { get; set; }

		public Boolean? AllDay { get; set; }

		public Int32 Key { get; set; }

		public Int32 LabelId { get; set; }

		public Int32 Status => Setting.AppointmentStatus;

		public CalendarCategorySettingBase Setting { get; }

		public Boolean CanChangeTimeInterval => Setting.Editable;

		public virtual MacroContext GetMacroContext()
		{
			return _macroContext;
		}

		public void SetMacroContext(MacroContext context)
		{
			_macroContext = context;
		}

		public virtual object GetCoreObject()
		{
			return null;
		}

		public virtual void Release()
		{
		}
	}
}
