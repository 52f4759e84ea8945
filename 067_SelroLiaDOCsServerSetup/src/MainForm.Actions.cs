using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.ServerSetup
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Rows the server list of the database server page drops down.
        /// </summary>
        private const int _customButtonHeight = 24;

        /// <summary>
        /// A setup step starts: the setup stops here when it is paused or cancelled; a visible step
        /// is written to the output with its messages, a hidden one only to the trace log.
        /// </summary>
        private void OnActionRunning(ActionEventArgs args)
        {
            CheckCanceled();

            if (args.Action.Visible)
            {
                Output(args.Action.ToString());
                SetupLogger.NLog.Info(args.Action.ToString());
            }
            else
            {
                SetupLogger.NLog.Trace(args.Action.ToString());
            }

            if (args.Messages != null && args.Messages.Length > 0)
            {
                foreach (var message in args.Messages)
                {
                    Output("    " + message);
                    SetupLogger.NLog.Info("    " + message);
                }
            }
        }
    }
}
