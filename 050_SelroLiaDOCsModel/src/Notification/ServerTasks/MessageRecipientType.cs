/*
 * Lists how a message recipient is given: as a user, an email address or a formula.
 */
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
    public enum MessageRecipientType
    {
        User, Email, Formula
    }
}
