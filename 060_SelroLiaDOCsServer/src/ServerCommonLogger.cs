/*
 * Implements ICommonLogger by writing messages to NLog at Info level and exposing a fixed
 * identifier.
 */
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Server;

internal class ServerCommonLogger : ICommonLogger
{
    public Guid UniqueGuid => _uniqueGuid;

    public void WriteMessage(string message) => _logger.Info(message);

    /// <summary>
    /// Static, so every instance reports the same value.
    /// </summary>
    private static readonly Guid _uniqueGuid =
        new Guid("3D226CFC-F680-42D9-928E-7487057B591D");

    private static readonly global::NLog.Logger _logger = NLog.Extensions.NLogHelper.Log;
}
