/*
 * One dialog footer notice: a notification type and its text.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;

public interface IDialogFooterNotificationViewModel
{
    DialogFooterNotificationType Type { get; set; }
    string Text { get; set; }
}
