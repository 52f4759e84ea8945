using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.Tests.Part052;
using Xunit;

namespace SelroLia.DOCs.Tests.Part047
{
    // The instance finder's window lists what 052 reads from the registry: one row a server of an
    // installed product and one a client. Mono's registry gives key names back in lower case, so
    // no product name matches the finder's name pattern and its full refresh finds none here; the
    // rows are built from the entries this test writes, read through 052 as the refresh reads them.
    [Collection(RegistryCollection.Name)]
    public class InstanceListTests : IDisposable
    {
        readonly string _product = "t22 docs " + Guid.NewGuid().ToString("N");
        readonly string _folder = Path.Combine(Path.GetTempPath(), "t22_finder_" + Guid.NewGuid().ToString("N"));

        public InstanceListTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxviVel\" + _product, false);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void InstalledServersAndClients_AreListedWithTheirSettings()
        {
            string language = @"SOFTWARE\IxviVel\" + _product + @"\ru_main";
            using (var key = Registry.LocalMachine.CreateSubKey(language))
            {
                key.SetValue("SetupProductVersion", "17.1");
                key.SetValue("SetupDirectory", _folder);
                key.SetValue("ProgramFolder", _folder);
                key.SetValue("SetupInstanceName", "main");
            }
            using (var key = Registry.LocalMachine.CreateSubKey(language + @"\Server"))
            {
                key.SetValue("Port", 21321);
                key.SetValue("Server", "127.0.0.1");
                key.SetValue("Database", "docs");
                key.SetValue("ServiceName", "t22 service " + Guid.NewGuid().ToString("N"));
            }
            // The client program the finder looks for, with a file version of its own.
            var client = Path.Combine(_folder, "SelroLia.DOCs.Client.exe");
            File.Copy(typeof(InstancesController).Assembly.Location, client);
            var fileVersion = FileVersionInfo.GetVersionInfo(client).FileVersion;

            var keys = ConfigurationKeyInfo.GetAllProductsKeys().Where(x => x.ProductName == _product).ToList();
            using (var controller = new InstancesController(new FifoActionExecutor("t22 finder")))
            {
                controller.Fill(keys.Select(x => new ClientConfigurationInfo(x)).ToList(), DOCsInstanceInformationProvider.GetServersInfosFromRegistry(keys));

                var server = Assert.Single(controller.Main.Servers.Items);
                Assert.Equal(("main", "ru", "21321"), (server.InstanceName, server.Language, server.Port));
                Assert.Equal(("127.0.0.1", "docs"), (server.SqlServer, server.Database));
                Assert.Equal(_folder, server.SetupDirectory);
                Assert.True(server.IsSetupPathExist);
                // The service it names is not installed: it can be neither started nor stopped.
                Assert.Null(server.ServiceName);
                Assert.False(server.CanStart || server.CanStop);
                Assert.Equal("17.1", server.VersionInfo.InstalledVersion);
                Assert.Null(server.VersionInfo.IsVersionOk);

                var clientRow = Assert.Single(controller.Main.Clients.Items);
                Assert.Equal(("main", _folder), (clientRow.Instance, clientRow.SetupDirectory));
                Assert.Equal(fileVersion, clientRow.VersionInfo.FileVersion);
                // The program's file version is not the installed 17.1.
                Assert.False(clientRow.VersionInfo.IsVersionOk);
            }
        }
    }
}
