using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.Mail
{
    /// <summary>API PDMMail.dll.</summary>
    public interface IMail
    {
        /// <summary>Визуальная часть рабочего окна, в котором отображаются входящие почтовые сообщения.</summary>
        IMailControl CreateControl();

        /// <summary>
        /// Создает уведомление.
        /// </summary>
        /// <returns></returns>
        IMailNotificationControl CreateMailNotificationControl();
    }

    /// <summary>
    /// Базовый интерфейс визуальной части входящих почтовых сообщений.
    /// </summary>
    public interface IMailControl
    {
        /// <summary>Окно.</summary>
        System.Windows.Forms.Control Control { get; }

        /// <summary>Иконка.</summary>
        System.Drawing.Icon Icon { get; }

        /// <summary>
        /// Закрыть окно.
        /// </summary>
        void Close();
        
        /// <summary>
        /// Обновить содержимое окна.
        /// </summary>
        void Refresh();
    }
}
