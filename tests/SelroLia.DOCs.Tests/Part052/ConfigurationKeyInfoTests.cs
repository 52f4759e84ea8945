using System;
using System.Linq;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.InstanceFinder;
using Xunit;

namespace SelroLia.DOCs.Tests.Part052
{
    // The instance finder over entries written into Mono's registry (HKLM), as an installer leaves
    // them: SOFTWARE\IxviVel\<product>\<language> with the setup values. Mono gives key names back
    // in lower case, so the keys here are lower case.
    [Collection(RegistryCollection.Name)]
    public class ConfigurationKeyInfoTests : IDisposable
    {
        readonly string _product = "docs test " + Guid.NewGuid().ToString("N");

        void Write(string root, string language, string version, string directory, string instance)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(root + @"\" + _product + @"\" + language))
            {
                key.SetValue("SetupProductVersion", version);
                key.SetValue("SetupDirectory", directory);
                if (instance != null)
                    key.SetValue("SetupInstanceName", instance);
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxviVel\" + _product, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\IxviVel\" + _product, false);
        }

        [Fact]
        public void FindsInstalledInstancesOfBothRegistryViews()
        {
            Write(@"SOFTWARE\IxviVel", "ru_srv1", "17.1", "/opt/docs/srv1", "srv1");
            Write(@"SOFTWARE\IxviVel", "en", "17.0", "/opt/docs", null);
            // The same installation seen again through the 32-bit view counts once.
            Write(@"SOFTWARE\WOW6432Node\IxviVel", "en", "17.0", "/opt/docs", null);

            var found = ConfigurationKeyInfo.GetAllProductsKeys().Where(x => x.ProductName == _product)
                .OrderBy(x => x.Language).ToList();

            Assert.Equal(2, found.Count);
            Assert.Equal("en", found[0].Language);
            Assert.Null(found[0].InstanceName);
            Assert.Equal("17.0", found[0].Version);
            // The instance name is cut from the end of the language key.
            Assert.Equal("ru", found[1].Language);
            Assert.Equal("srv1", found[1].InstanceName);
            Assert.Equal("17.1", found[1].Version);
            Assert.Equal("/opt/docs/srv1", found[1].SetupDirectory);
        }
    }

    [Collection(RegistryCollection.Name)]
    public class ServerInfosFromRegistryTests : IDisposable
    {
        readonly string _product = "docs server test " + Guid.NewGuid().ToString("N");

        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxviVel\" + _product, false);

        // The servers of an installed product: one subkey a server kind, with its port, SQL server
        // and database.
        [Fact]
        public void ReadsServerKindsWithTheirPorts()
        {
            string language = @"SOFTWARE\IxviVel\" + _product + @"\ru";
            using (var key = Registry.LocalMachine.CreateSubKey(language))
                key.SetValue("SetupProductVersion", "17.1");
            using (var key = Registry.LocalMachine.CreateSubKey(language + @"\Server"))
            {
                key.SetValue("Port", 21321);
                key.SetValue("Server", "127.0.0.1");
                key.SetValue("Database", "docs");
                key.SetValue("ServiceName", "DOCs test service " + Guid.NewGuid().ToString("N"));
            }
            using (var key = Registry.LocalMachine.CreateSubKey(language + @"\FileServer"))
                key.SetValue("Port", 21322);
            var keys = ConfigurationKeyInfo.GetAllProductsKeys().Where(x => x.ProductName == _product).ToList();

            var servers = DOCsInstanceInformationProvider.GetServersInfosFromRegistry(keys);

            Assert.Equal(2, servers.Count);
            Assert.Equal(ServerConfigurationTypes.ApplicationServer, servers[0].ServerType);
            Assert.Equal(21321, servers[0].Port);
            Assert.Equal("127.0.0.1", servers[0].SqlServer);
            Assert.Equal("docs", servers[0].Database);
            // The service named there is not installed, so nothing is known of it.
            Assert.Null(servers[0].ServiceInfo.ServiceName);
            Assert.Equal(ServiceState.None, servers[0].ServiceInfo.State);
            Assert.Equal(ServerConfigurationTypes.FileServer, servers[1].ServerType);
            Assert.Equal(21322, servers[1].Port);
            Assert.Null(servers[1].Database);
            Assert.Same(keys[0], servers[1].Key);
        }
    }

    [Collection(RegistryCollection.Name)]
    public class SeparateServersAndClientsTests : IDisposable
    {
        readonly string _product = "docs product test " + Guid.NewGuid().ToString("N");

        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxviVel\" + _product, false);

        // Only DOCs products count, and the word Server after the name makes a server.
        [Fact]
        public void SortsDocsProductsIntoServersAndClients()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IxviVel\" + _product + @"\ru"))
                key.SetValue("SetupProductVersion", "17.1");
            var key0 = ConfigurationKeyInfo.GetAllProductsKeys().Single(x => x.ProductName == _product);
            var server = key0.UpdateValue(productName: ServerServiceName.ApplicationServer + " 17");
            var client = key0.UpdateValue(productName: ProductDetails.Name + " 17");
            var other = key0.UpdateValue(productName: "SelroLia CAD 17");

            DOCsInstanceInformationProvider.SeparateDocsServersAndClients(new[] { server, client, other }, out var clients, out var servers);

            Assert.Same(server, servers.Single());
            Assert.Same(client, clients.Single());
        }
    }

    // Tests that write under HKLM\SOFTWARE\IxviVel run one at a time: the finder reads every key
    // there while another test may be removing its own.
    [CollectionDefinition(Name)]
    public class RegistryCollection
    {
        public const string Name = "Mono registry SOFTWARE\\IxviVel";
    }
}
