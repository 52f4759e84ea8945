/*
 * Exposes the shared NLogHelper logger to setup code as SetupLogger.NLog.
 */
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.ServerSetup
{
    public static class SetupLogger
    {
        internal static readonly global::NLog.Logger NLog = NLogHelper.Log;
    }
}
