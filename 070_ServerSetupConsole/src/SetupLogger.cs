using SelroLia.DOCs.NLog.Extensions;

namespace ServerSetup.Console
{
    /// <summary>
    /// The setup console's logger; NLogConfigure.Configure sets its targets.
    /// </summary>
    public static class SetupLogger
    {
        public static readonly global::NLog.Logger NLog = NLogHelper.Log;
    }
}
