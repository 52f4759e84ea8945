/*
 * Parameter that reads one mail field from the MailItem behind an appointment and converts it to T
 * with Convert.ChangeType. It gives default(T) when the appointment has no MailItem, no field is
 * set, or the value is not IConvertible.
 */
using System;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Scheduler.Entities;

namespace SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters
{
	public class CalendarCategorySettingMailParameter<T> : ICalendarCategorySettingParameter<T>
		where T : IConvertible
	{
		public CalendarCategorySettingMailParameter(MailField mailField)
		{
			MailField = mailField;
		}

		public MailField MailField { get; }

		public T GetValue(ICalendarAppointment calendarAppointment)
		{
			if (!(calendarAppointment.GetCoreObject() is MailItem mailItem) || MailField == null)
			{
				return default;
			}

			mailItem.TryGetValue(MailField, out var value);

			return value is IConvertible convertible ? (T)Convert.ChangeType(convertible, typeof(T)) : default;
		}

		public void SetValue(ICalendarAppointment calendarAppointment, Object value)
		{
			throw new NotImplementedException();
		}
	}
}
