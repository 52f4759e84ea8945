/*
 * Appointment shown in a calendar, wrapping a core object: header, comment, start, end, key, label
 * and status, plus its category setting and a macro context stored by SetMacroContext and returned
 * by GetMacroContext.
 */
using System;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Scheduler.Entities
{
    public interface ICalendarAppointment
    {
        string Header { get; set; }

        string Comment { get; set; }

        DateTime Start { get; set; }

        DateTime End { get; set; }

        /// <summary>
        /// Nullable, so all-day can be true, false or not set.
        /// </summary>
        bool? AllDay { get; set; }

        int Key { get; set; }

        int LabelId { get; set; }

        int Status { get; }

        CalendarCategorySettingBase Setting { get; }

        void SetMacroContext(MacroContext context);

        MacroContext GetMacroContext();

        object GetCoreObject();

        bool CanChangeTimeInterval { get; }

        void Release();
    }
}
