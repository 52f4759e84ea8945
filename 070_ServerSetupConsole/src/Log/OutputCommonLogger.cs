using System;
using SelroLia.DOCs.Common.Interfaces;

namespace ServerSetup.Console.Log
{
    /// <summary>
    /// Messages of external processes run by the setup actions (backup, restore, drop), shown on
    /// the console and kept in the setup log.
    /// </summary>
    public class OutputCommonLogger : ICommonLogger
    {
        public Guid UniqueGuid { get; } = Guid.NewGuid();

        public void WriteMessage(string message)
        {
            Helpers.OutputHelper.Write($"    {message}");
            SetupLogger.NLog.Info($"    {message}");
        }
    }
}
