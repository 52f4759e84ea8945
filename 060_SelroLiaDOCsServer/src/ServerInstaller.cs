/*
 * Builds the Windows service installer for the server from the saved server configuration. It sets
 * the service account, name, description and start mode, then works out which services on this
 * machine the server service must depend on. The database host is read from the configured server
 * string, and only when that host names this machine are the matching SQL Server, Oracle or
 * PostgreSQL services added. A running service named hasplms is added either way. Any failure is
 * appended to a log file in the temp folder and rethrown with that path.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.IO;
using System.ServiceProcess;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Server;

[RunInstaller(true)]
public class ServerInstaller : Installer
{
    public ServerInstaller()
    {
        try
        {
            ProductConfiguration.SetCurrentThreadCulture();

            var processInstaller = new ServiceProcessInstaller();
            var installer = new ServiceInstaller();

            var config = new ServerConfiguration();
            config.Load();
            // The configured account type is cast straight to ServiceAccount; a user name and
            // password are only applied for the User account.
            processInstaller.Account = (ServiceAccount)config.AuthorizationSettings.AccountType;
            if (processInstaller.Account == ServiceAccount.User)
            {
                processInstaller.Username = config.AuthorizationSettings.UserName;
                processInstaller.Password = config.AuthorizationSettings.Password;
            }

            installer.ServiceName = ServerConfiguration.ServiceName;
            installer.Description = string.Format(
                Strings.Texts.ApplicationServerInstallerDescription,
                ProductConfiguration.GetSetupPlatformName());
            installer.StartType = (ServiceStartMode)config.StartMode;

            var isLocal = true;

            // For example, "localhost:1433\SQLEXPRESS" splits into ["localhost:1433",
            // "SQLEXPRESS"], and the host becomes "localhost" once the text after a colon is
            // dropped and the rest is lowercased.
            var parts = config.Server.Split(new[] { '\\', '/' });
            parts[0] = parts[0].Split(':')[0].ToLower();

            // A server string that starts with a slash leaves an empty first part, which counts as
            // not local.
            if (parts[0].Length == 0)
            {
                isLocal = false;
            }

            var hosts = new[] { ".", "local", "localhost", Environment.MachineName.ToLower() };
            if (!hosts.Contains(parts[0]))
            {
                isLocal = false;
            }

            string? databaseServiceName = null;
            string? databaseClientServiceName = null;
            switch (config.Platform)
            {
                case DatabaseServerType.SqlServer:
                    // A named instance takes the last path segment, so "localhost\SQLEXPRESS"
                    // gives "MSSQL$SQLEXPRESS"; a bare host uses the default instance service.
                    databaseServiceName = parts.Length > 1 ? $"MSSQL${parts.Last()}" : "MSSQLSERVER";
                    break;
                case DatabaseServerType.Oracle:
                    // When several homes are found, the last server home and the last client home
                    // win, because each match overwrites the earlier one.
                    foreach (var oracleHome in OracleHomesFinder.FindOracleHomes(true))
                    {
                        if (oracleHome is OracleServerHome oracleServerHome)
                        {
                            databaseServiceName = $"OracleService{oracleServerHome.SID}";
                        }

                        if (oracleHome is OracleClientHome oracleClientHome)
                        {
                            databaseClientServiceName = $"Oracle{oracleClientHome.HomeName}TNSListener";
                        }
                    }
                    break;
                case DatabaseServerType.PostgreSql:
                    // PostgreSQL services are matched by the configured database port, and the
                    // first match supplies the service name.
                    var postgresServices = PostgrePathHelper.FindPostgreSqls().Where(s => s.ServicePort == config.DatabasePort);
                    if (postgresServices.Any())
                    {
                        databaseServiceName = postgresServices.First().ServiceID;
                    }
                    break;
            }

            // Dependencies already on the installer are kept, and new ones are appended to them.
            var services = new List<string>(installer.ServicesDependedOn);
            foreach (var controller in ServiceController.GetServices())
            {
                if (string.Equals(controller.ServiceName, "hasplms", StringComparison.CurrentCultureIgnoreCase))
                {
                    services.Add(controller.ServiceName);
                }
                else if (isLocal)
                {
                    // Database services are only considered when the database runs on this
                    // machine, because a dependency on a remote host's service could not be
                    // satisfied here.
                    if (!string.IsNullOrWhiteSpace(databaseServiceName)
                        && string.Equals(controller.ServiceName, databaseServiceName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        services.Add(controller.ServiceName);
                    }
                    else if (config.Platform == DatabaseServerType.Oracle
                             && !string.IsNullOrWhiteSpace(databaseClientServiceName)
                             && string.Equals(
                                 controller.ServiceName,
                                 databaseClientServiceName,
                                 StringComparison.CurrentCultureIgnoreCase))
                    {
                        services.Add(controller.ServiceName);
                    }
                }
            }

            // The installer's dependency list is only replaced when at least one service was
            // collected.
            if (services.Any())
            {
                installer.ServicesDependedOn = services.ToArray();
            }

            Installers.Add(installer);
            Installers.Add(processInstaller);
        }
        catch (Exception ex)
        {
            // The log is appended to rather than overwritten, so repeated failed installs pile up
            // in the same file.
            var logFilePath = Path.Combine(Path.GetTempPath(), InstallServiceLogFileName);
            using (var exceptionFile = File.AppendText(logFilePath))
            {
                exceptionFile.Write(ex.ToString());
            }
            throw new Exception($"File exception log: '{logFilePath}'", ex);
        }
    }

    private const string InstallServiceLogFileName = "SelroLia.DOCs INSTALL_SERVICE.log";
}
