using NLog;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Server.Mail
{
    /// <summary>
    /// Diagnostic logger of the mail server's gateways, taken once from NLogHelper.
    /// </summary>
    internal static class MailServerLogger
    {
        internal static readonly Logger NLog = NLogHelper.Log;
    }
}
