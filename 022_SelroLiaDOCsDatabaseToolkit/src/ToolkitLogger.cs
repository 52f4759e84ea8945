/*
 * Exposes NLogHelper's shared NLog logger to code within this assembly.
 */
using NLog;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class ToolkitLogger
    {
        internal static readonly Logger NLog = NLogHelper.Log;
    }
}
