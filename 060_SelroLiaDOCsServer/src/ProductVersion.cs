using System.Diagnostics;

namespace SelroLia.DOCs.Server;

/// <summary>
/// The server's product version, as announced to clients (connection result, version faults).
/// </summary>
internal static class ProductVersion
{
    /// <summary>
    /// Product version of the server program; read once.
    /// </summary>
    public static string Initialized { get; } = ReadVersion();

    private static string ReadVersion()
    {
        var assembly = typeof(ProductVersion).Assembly;
        try
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion ?? assembly.GetName().Version.ToString();
        }
        catch (Exception)
        {
            return assembly.GetName().Version.ToString();
        }
    }
}
