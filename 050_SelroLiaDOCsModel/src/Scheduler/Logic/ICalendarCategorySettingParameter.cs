/*
 * Reads a typed IConvertible value from an appointment and writes a value of any type back to it;
 * T is covariant.
 */
using System;
using SelroLia.DOCs.Model.Scheduler.Entities;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
    public interface ICalendarCategorySettingParameter<out T>
        where T : IConvertible
    {
        T GetValue(ICalendarAppointment calendarAppointment);
        void SetValue(ICalendarAppointment calendarAppointment, object value);
    }
}
