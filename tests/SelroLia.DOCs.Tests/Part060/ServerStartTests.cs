using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part060
{
    public partial class ServerStartTests
    {
        // The server program, run as a user runs it, reads its settings file, connects to its
        // database, finds no protection key, serves its services over gRPC on the configured port
        // and stops on Ctrl+C.
        [Fact]
        public void ServerStartsOnItsSettingsAndServesClients()
        {
            string name = "docs_srv060_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                var (exitCode, output) = WithServer(name, (port, log) =>
                {
                    Assert.Contains("No protection key found", log);

                    // A client of another contract version gets the server's version
                    // fault over gRPC, before any login.
                    var client = ServiceManager.Create<ConfigurationClient>(new ClientSettings("127.0.0.1:" + port,
                        CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                    try
                    {
                        var fault = Assert.Throws<ServiceDetailException>(() => client.GetConfigurations(
                            new ConnectionParameters { ContractVersion = 1, Login = "user", Host = "test" }));
                        Assert.Contains(nameof(FaultType.VersionError), fault.Type);
                    }
                    finally
                    {
                        ((IDisposable)client).Dispose();
                    }
                });

                // Ctrl+C in its terminal stops the services and ends the program.
                Assert.True(exitCode == 0, "exit code " + exitCode + "\n" + output);
                Assert.Contains("Services successfully stopped", output);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
            }
        }

        // On the product database the setup made, a client of the current contract (016's App
        // client over 059's gRPC transport) is refused when it gives a password no user has, and,
        // with the administrator's own password, for want of the licence its configuration needs:
        // no protection key is present; so is a login with an access token the server issued for
        // that password, and a token it did not issue is refused. The system login is the event service's: the server asks
        // the event service whether the token is its own, and with none reached it is refused.
        [Fact]
        public void LoginsAreRefusedForAWrongPasswordAndForWantOfALicence()
        {
            WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
            {
                var client = ServiceManager.Create<AppClient>(new ClientSettings("127.0.0.1:" + port,
                    CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                try
                {
                    ServiceDetailException Login(string password, string login = "Administrator", string token = null) => Assert.Throws<ServiceDetailException>(() => client.Connect(new ConnectionParameters
                    {
                        ContractVersion = FormatVersion.Server, Login = login, Password = password, Host = "test", ConfigurationGuid = configuration, AccessToken = token,
                    }));

                    // Before its login a client lists the configurations it may choose.
                    var configurations = ServiceManager.Create<ConfigurationClient>(new ClientSettings("127.0.0.1:" + port,
                        CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                    try
                    {
                        Assert.Contains(configurations.GetConfigurations(new ConnectionParameters
                        {
                            ContractVersion = FormatVersion.Server, Login = "Administrator", Password = SelroLia.DOCs.Common.Encryption.MD5HashString.EmptyStringHash, Host = "test",
                        }), c => c.Key == configuration);
                    }
                    finally
                    {
                        ((IDisposable)configurations).Dispose();
                    }

                    Assert.Equal(nameof(FaultType.AccessDenied), Login("wrong").Type);
                    Assert.Equal(nameof(FaultType.LicenseIsBusy), Login(SelroLia.DOCs.Common.Encryption.MD5HashString.EmptyStringHash).Type);
                    // An access token the server issued for the password logs the same user in.
                    var tokens = client.GenerateAuthToken("test", new ConnectionParameters
                    {
                        ContractVersion = FormatVersion.Server, Login = "Administrator", Password = SelroLia.DOCs.Common.Encryption.MD5HashString.EmptyStringHash, Host = "test",
                    });
                    Assert.Equal(nameof(FaultType.LicenseIsBusy), Login(null, null, tokens.AccessToken).Type);
                    Assert.Equal(nameof(FaultType.AccessDenied), Login(null, null, tokens.AccessToken + "x").Type);
                    Assert.Equal(nameof(FaultType.ServiceConnectionError), Login(ConsoleProgram.GetFreePort().ToString(), "$System").Type);
                }
                finally
                {
                    ((IDisposable)client).Dispose();
                }
            }));
        }

        // A server plug-in lets a connection in only when its client side answers "yes"; the server
        // asks it through the client's plug-in channel and refuses the login with the plug-in's
        // reason before the password is checked. The GuardNT plug-in listed first finds no guard
        // driver here: it is left out with a warning and the server goes on.
        [Fact]
        public void APluginRefusesAConnectionItsClientSideDoesNotAnswerFor()
        {
            string folder = Path.GetDirectoryName(typeof(ServerStartTests).Assembly.Location);
            WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
            {
                Assert.Contains("SelroLia.DOCs.Server.GuardNT.dll", log);
                foreach (string answer in new[] { "no", "yes" })
                {
                    var client = ServiceManager.Create<AppClient>(new ClientSettings("127.0.0.1:" + port,
                        CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                    client.NotifyPlugin += (sender, request) => new System.Threading.Tasks.ValueTask<PluginNotificationData>(
                        new PluginNotificationData { Plugin = request.Plugin, Data = answer });
                    try
                    {
                        var fault = Assert.Throws<ServiceDetailException>(() => client.Connect(new ConnectionParameters
                        {
                            ContractVersion = FormatVersion.Server, Login = "Administrator", Password = "wrong", Host = "test", ConfigurationGuid = configuration,
                        }));
                        // Let in, the login goes on and is refused for its password.
                        Assert.Equal(nameof(FaultType.AccessDenied), fault.Type);
                        Assert.Equal(answer == "no", (fault.Error?.ToString() ?? string.Empty).Contains("Reason: client answered no"));
                    }
                    finally
                    {
                        ((IDisposable)client).Dispose();
                    }
                }
            }, Path.Combine(folder, "SelroLia.DOCs.Server.GuardNT.dll") + ";" + typeof(ClientAnswerPlugin).Assembly.Location));
        }

        // Makes a product database with the setup console and calls test with its name and the
        // base client configuration the setup imports.
        internal static void WithProductDatabase(Action<string, Guid> test, string prefix = "docs_login_")
        {
            string folder = Path.Combine(Path.GetTempPath(), "docs-login-" + Guid.NewGuid().ToString("N"));
            string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
            Directory.CreateDirectory(folder);
            try
            {
                var (exitCode, output) = SetupConsole.CreateProductDatabase(folder, name);
                Assert.True(exitCode == 0, output);
                test(name, new Guid(XDocument.Load(Path.Combine(Path.GetDirectoryName(SetupConsole.SamplePath), "..", "ServerSetup", "ru", "ClientConfigurations.xml"))
                    .Descendants("Guid").First().Value));
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
                Directory.Delete(folder, true);
            }
        }

        // Runs the server program on the database with its settings file written for a free port,
        // calls test with the port and the program's output once it listens, then stops it with
        // Ctrl+C and gives its exit code and output.
        internal static (int ExitCode, string Output) WithServer(string database, Action<int, string> test, string plugins = null)
        {
            string program = Path.Combine(Path.GetDirectoryName(typeof(ServerStartTests).Assembly.Location), "SelroLia.DOCs.Server.exe");
            string programSettings = File.ReadAllText(program + ".config");
            using (var settings = new SettingsFileScope("ApplicationServerService.config", PathHelper.AppDataFolderType.Local))
            try
            {
                // The server's plug-ins are named by its program's Plugins setting.
                if (plugins != null)
                {
                    var config = XDocument.Parse(programSettings);
                    config.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "Plugins"), new XAttribute("value", plugins)));
                    config.Save(program + ".config");
                }

                int port = ConsoleProgram.GetFreePort();
                new ServerConfiguration
                {
                    Platform = DatabaseServerType.PostgreSql,
                    Server = "127.0.0.1",
                    DatabasePort = 5432,
                    Database = database,
                    UseWindowsIdentity = false,
                    Login = "postgres",
                    Password = "postgres",
                    Port = port,
                    HttpEnabled = false,
                }.Save();

                // In a terminal (script's pseudo-terminal), where Ctrl+C stops it.
                using (var server = ConsoleProgram.Start(program, port, settings.TempFolder))
                {
                    test(port, server.Output);
                    return server.Stop();
                }
            }
            finally
            {
                File.WriteAllText(program + ".config", programSettings);
            }
        }
    }

    // The plug-in the server program loads from the test assembly (its Plugins setting names it).
    public sealed class ClientAnswerPlugin : IAppServerPlugin
    {
        public void Register()
        {
        }

        public async System.Threading.Tasks.Task<PluginResult> OnOpeningConnection(ConnectionParameters connectionParameters, IClientPluginCallback callback)
        {
            string answer = await callback.NotifyClientPlugin(connectionParameters.Login).ConfigureAwait(false);
            return new PluginResult { Success = answer == "yes", Reason = "client answered " + answer };
        }

        public byte[] GetClientSideAssembly() => null;
    }
}
