using System;
using System.Drawing;

namespace SelroLia.PdmFramework.Mail
{
    /// <summary>
    /// Уведомление о новых почтовых сообщениях.
    /// </summary>
    public interface IMailNotificationControl
    {
        /// <summary>
        /// Raised when the notification becomes visible or hidden.
        /// </summary>
        event EventHandler<VisibleNotificationControlArgs> VisibleStateChanged;

        /// <summary>
        /// Calculates where the notification goes relative to the main window bounds.
        /// </summary>
        Rectangle GetRectangle(Rectangle mainWindow);

        //Visual part
        System.Windows.Forms.Control Control { get; }
    }
}
