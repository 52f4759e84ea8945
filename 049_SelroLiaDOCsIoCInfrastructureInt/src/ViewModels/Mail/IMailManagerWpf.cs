/*
 * WPF mail notifications: a notification service set up with an alert delay, handlers for new
 * messages and tasks, and a way to change the delay.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface IMailManagerWpf
{
    void InitNotificationService(double alertDelay);

    void OnNewMessageReceived(Model.Mail.NewMessageEventArgs e, double? windowHeight);

    void OnNewTaskReceived(Model.Mail.NewTaskEventArgs e, double? windowHeight);

    void ChangeNotificationPeriod(double alertDelay);
}
