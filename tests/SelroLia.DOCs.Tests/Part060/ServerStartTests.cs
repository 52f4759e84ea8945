using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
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
    public class ServerStartTests
    {
        // The server program, run as a user runs it, reads its settings file, connects to its
        // database, finds no protection key and serves its services over gRPC on the configured
        // port.
        [Fact]
        public void ServerStartsOnItsSettingsAndServesClients()
        {
            string name = "docs_srv060_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                WithServer(name, (port, log) =>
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
        // no protection key is present.
        [Fact]
        public void LoginsAreRefusedForAWrongPasswordAndForWantOfALicence()
        {
            string folder = Path.Combine(Path.GetTempPath(), "docs-login-" + Guid.NewGuid().ToString("N"));
            string name = "docs_login_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Directory.CreateDirectory(folder);
            try
            {
                var (exitCode, output) = SetupConsole.CreateProductDatabase(folder, name);
                Assert.True(exitCode == 0, output);
                // The base client configuration the setup imports.
                var configuration = new Guid(XDocument.Load(Path.Combine(Path.GetDirectoryName(SetupConsole.SamplePath), "..", "ServerSetup", "ru", "ClientConfigurations.xml"))
                    .Descendants("Guid").First().Value);

                WithServer(name, (port, log) =>
                {
                    var client = ServiceManager.Create<AppClient>(new ClientSettings("127.0.0.1:" + port,
                        CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                    try
                    {
                        ServiceDetailException Login(string password) => Assert.Throws<ServiceDetailException>(() => client.Connect(new ConnectionParameters
                        {
                            ContractVersion = FormatVersion.Server, Login = "Administrator", Password = password, Host = "test", ConfigurationGuid = configuration,
                        }));

                        Assert.Equal(nameof(FaultType.AccessDenied), Login("wrong").Type);
                        Assert.Equal(nameof(FaultType.LicenseIsBusy), Login(string.Empty).Type);
                    }
                    finally
                    {
                        ((IDisposable)client).Dispose();
                    }
                });
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
                Directory.Delete(folder, true);
            }
        }

        // Runs the server program on the database with its settings file written for a free port,
        // and calls test with the port and the program's output once it listens.
        private static void WithServer(string database, Action<int, string> test)
        {
            using (var settings = new SettingsFileScope("ApplicationServerService.config", PathHelper.AppDataFolderType.Local))
            {
                int port = GetFreePort();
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

                var output = new StringBuilder();
                string program = Path.Combine(Path.GetDirectoryName(typeof(ServerStartTests).Assembly.Location), "SelroLia.DOCs.Server.exe");
                var startInfo = new ProcessStartInfo("mono", "\"" + program + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = settings.TempFolder,
                };

                using (var process = Process.Start(startInfo))
                {
                    process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    try
                    {
                        bool listening = WaitForPort(port, process, TimeSpan.FromSeconds(90));
                        string log;
                        lock (output) log = output.ToString();

                        Assert.True(listening, log);
                        test(port, log);
                    }
                    finally
                    {
                        if (!process.HasExited)
                            process.Kill();
                        process.WaitForExit(10000);
                    }
                }
            }
        }

        private static bool WaitForPort(int port, Process process, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < timeout && !process.HasExited)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return true;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(500);
                }
            }

            return false;
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

    }
}
