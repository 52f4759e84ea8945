using System.Diagnostics;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Server.Common.Hosting;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.Server.MaintenanceDatabase;
using SelroLia.DOCs.Server.Plugins;
using SelroLia.DOCs.Server.Profiler;
using SelroLia.DOCs.Server.Services;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.Server;

/// <summary>
/// Start and stop of the application server: settings, database connection parameters, licence
/// key, plug-ins, full-text index handlers, scheduled database maintenance and the RPC hosts of
/// the application, auto-update, configuration, profiler and mail services.
/// </summary>
internal sealed partial class ApplicationServerService : IServiceImplementation
{
    private ServerContainment _server;
    private MaintenanceTaskExecutor _maintenanceTaskExecutor;

    /// <summary>
    /// A new connection to the server's database, with the parameters set at start; the
    /// connection opens with the first database session on it (a session opens its own).
    /// </summary>
    public static DatabaseGateway CreateDatabaseConnection() => DatabaseGateway.CreateDefaultGateway(false);

    public void Start()
    {
        ProductConfiguration.SetCurrentThreadCulture();
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        // The settings are read first: everything below (database, ports, tasks) takes them.
        Config.Load();

        DatabaseGateway.SetDefaultConnectionParameters(Config.Platform, Config.Server,
            Config.UseWindowsIdentity ? null : Config.Login,
            Config.UseWindowsIdentity ? null : Config.Password,
            Config.Database, Config.DatabasePort);

        VersionAvailableForUpdate = GetVersionAvailableForUpdate();

        // Reads the protection key; sessions then take their licences from it.
        Licenses.LicenseManager.Initialize();
        PluginManager.RegisterPlugins();
        FullTextSearchEventSubscription.Create();

        _maintenanceTaskExecutor = MaintenanceTaskExecutor.Start(CreateDatabaseConnection(), Config.Tasks);

        // The requests the client method sessions record go to the profilers connected to the
        // Profiler service.
        SelroLia.DOCs.Database.Profiler.DatabaseProfiler.RegisterAndStart(typeof(Profiler.DatabaseProfilerService));

        var services = new[]
        {
            new ServiceConfiguration(typeof(AppServerImpl)),
            new ServiceConfiguration(typeof(AutoUpdateServerImpl)),
            new ServiceConfiguration(typeof(ConfigurationServerImpl)),
            new ServiceConfiguration(typeof(ProfilerServerImpl)),
            new ServiceConfiguration(typeof(AppMailServerImpl)),
        };

        _server = new ServerSettings(services, Config.Port, Config.HttpEnabled, Config.HttpPort,
                instanceName: ServerConfiguration.InstanceName,
                domainSettings: new DomainSettings { SPN = Config.SPN ?? string.Empty, LdapUrl = Config.LdapUrl ?? string.Empty })
            .Run(message => NLog.Info(message));

        NLog.Info($"'{_serviceName}' started on port {Config.Port}");
    }

    public void Stop()
    {
        try
        {
            ProductConfiguration.SetCurrentThreadCulture();
            NLog.Info("Stopping services hosts");

            // If Start failed before the hosts were created there is nothing to shut down.
            _server?.ShutdownAsync().Wait();
            _maintenanceTaskExecutor?.Stop();
            SelroLia.DOCs.Database.Profiler.DatabaseProfiler.StopService();
            EventServerConnection.Stop();

            NLog.Info("Services successfully stopped");
        }
        catch (Exception e)
        {
            NLog.Error(e, "Stop of the application server failed");
        }

        NLog.Info($"'{_serviceName}' stopped");
        NLogHelper.EndWork();
    }

    public string GetConsoleTitle()
    {
        var title = "Server";
        var instanceName = ProductConfiguration.GetSetupInstanceName();
        if (!string.IsNullOrWhiteSpace(instanceName))
            title += " [" + instanceName + "]";

        return title + $" Port: {Config.Port} {FrameworkInfoManager.GetInfo()} | Нажмите Ctrl+L для очистки окна";
    }

    public void Dispose()
    {
        _server?.Dispose();
        _server = null;
    }

    /// <summary>
    /// The product version of the update package when automatic update is enabled and the
    /// package exists; otherwise empty, so clients are offered no update.
    /// </summary>
    private static string GetVersionAvailableForUpdate()
    {
        var autoUpdate = Config.AutoUpdate;
        if (autoUpdate == null || !autoUpdate.Enabled || string.IsNullOrEmpty(autoUpdate.PackagePath) || !File.Exists(autoUpdate.PackagePath))
            return string.Empty;

        return FileVersionInfo.GetVersionInfo(autoUpdate.PackagePath).ProductVersion ?? string.Empty;
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        NLog.Error(args.ExceptionObject as Exception, "UnhandledException");
    }

    private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
    {
        NLog.Error(args.Exception, "UnobservedTaskException");
        args.SetObserved();
    }
}
