/*
 * Adds parameter access to an appointment. Each getter and setter passes this appointment to the
 * category setting, which reads or writes the value on the object behind the appointment. The
 * setting is the one given to the constructor, seen here as
 * CalendarCategorySettingsWithParameters.
 */
using System;

namespace SelroLia.DOCs.Model.Scheduler.Entities
{
	public abstract class CalendarAppointmentWithParameters : CalendarAppointmentBase
	{
		protected CalendarAppointmentWithParameters(CalendarCategorySettingBase categorySetting)
			: base(categorySetting)
		{
		}

		/// <summary>
		/// Hides the base Setting. The as cast gives null for a setting of another kind, and every
		/// method below would then throw NullReferenceException, so this type needs a
		/// CalendarCategorySettingsWithParameters setting.
		/// </summary>
		public new CalendarCategorySettingsWithParameters Setting => base.Setting as CalendarCategorySettingsWithParameters;

		public Boolean GetAllDayParameterValueWithSetting()
		{
			return Setting.GetAllDayParameterValueWithSetting(this);
		}

		public virtual Boolean GetAllDayParameterValue()
		{
			return Setting.GetAllDayParameterValue(this);
		}

		public virtual DateTime GetStartTimeParameterValue()
		{
			return Setting.GetStartTimeParameterValue(this);
		}

		public virtual DateTime GetEndTimeParameterValue()
		{
			return Setting.GetEndTimeParameterValue(this);
		}

		public virtual String GetCommentParameterValue()
		{
			return Setting.GetCommentParameterValue(this);
		}

		public virtual String GetHeaderParameterValue()
		{
			return Setting.GetHeaderParameterValue(this);
		}

		public virtual void SetAllDayParameterValue(Boolean value)
		{
			Setting.SetAllDayParameterValue(this, value);
		}

		public void SetStartTimeParameterValue(DateTime newIntervalStartTime)
		{
			Setting.SetStartTimeParameterValue(this, newIntervalStartTime);
		}

		public void SetEndTimeParameterValue(DateTime newIntervalEndTime)
		{
			Setting.SetEndTimeParameterValue(this, newIntervalEndTime);
		}
	}
}
