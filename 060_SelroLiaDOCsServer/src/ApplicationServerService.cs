using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.Server;

/// <summary>
/// The application server's service: its configuration, log and the versions it announces to
/// clients. Starting and stopping the service hosts is in ApplicationServerService.Hosting.cs.
/// </summary>
internal sealed partial class ApplicationServerService
{
    /// <summary>
    /// Version of the client contract this server serves; the client sends the same number
    /// (ConnectionParameters.ContractVersion) and gets it back in the connection result.
    /// </summary>
    public const int ContractVersion = 180003000;

    internal static readonly Logger NLog = NLogHelper.Log;

    private readonly string _serviceName;

    public ApplicationServerService(string serviceName)
    {
        ProductConfiguration.SetCurrentThreadCulture();
        _serviceName = serviceName;
    }

    /// <summary>
    /// The server's settings; loaded when the service starts (until then the defaults, with a
    /// random token seed and sensitive-data key).
    /// </summary>
    public static ServerConfiguration Config { get; } = new ServerConfiguration();

    /// <summary>
    /// Product version of the client update package, announced to clients when automatic update
    /// is enabled and the package exists; otherwise empty.
    /// </summary>
    public static string VersionAvailableForUpdate { get; private set; } = string.Empty;
}
