/*
 * Source of a calendar setting: reference (0), mail (1) or reminder (2).
 */
namespace SelroLia.DOCs.Model.Scheduler
{
    public enum SettingType : int
    { 
        Reference = 0,
        Mail = 1,
        Reminder = 2
    }
}
