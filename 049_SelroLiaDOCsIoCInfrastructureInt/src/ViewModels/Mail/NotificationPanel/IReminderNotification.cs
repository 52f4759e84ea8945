/*
 * Reminder entry in a notification panel: the reminder, its subject, an icon shell and a command
 * for editing.
 */
using System.Windows.Input;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons;
using SelroLia.DOCs.Model.Mail.Reminders;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail.NotificationPanel
{
    public interface IReminderNotification
    {
        ICommand EditCommand { get; }
        Reminder Reminder { get; }
        IIconShell IconObject { get; }
        string Subject { get; }
    }
}
