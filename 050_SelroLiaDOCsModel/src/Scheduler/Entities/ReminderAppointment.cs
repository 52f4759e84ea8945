/*
 * Presents a reminder as a calendar appointment, taking the start, header and comment from it.
 * Release drops the reminder reference but keeps its id, after which GetCoreObject finds the
 * reminder again by id through the setting's reminder manager, and IsEqual compares by that id.
 */
using System;
using SelroLia.DOCs.Model.Mail.Reminders;
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Entities;

public class ReminderAppointment : CalendarAppointmentWithParameters
{
    private Reminder _reminder;
    private int _reminderId;

    public ReminderAppointment(Reminder reminder, CalendarCategorySettingBase categorySetting)
		: base(categorySetting)
    {
        _reminder = reminder;
        Start = reminder.Date;
        Header = reminder.ToString();
        Comment = reminder.Text;
    }

    public override Object GetCoreObject() => _reminder ??
                                              ((CalendarReminderSetting)Setting).ReminderManager?.Reminders.Find(r => r.Id == _reminderId);

    public override void Release()
    {
        base.Release();

        // The id is saved before the reference is cleared, so Release needs a reminder to still be
        // held.
        _reminderId = _reminder.Id;
        _reminder = null;
    }

    public Boolean IsEqual(Reminder reminder) => (_reminder?.Id ?? _reminderId) == reminder.Id;
}
