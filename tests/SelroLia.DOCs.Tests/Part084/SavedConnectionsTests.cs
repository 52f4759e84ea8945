/*
 * Round-trips the login's saved connections through ConnectionParameterManager, stored in the
 * current user's registry under the product's Connections key. The constructor and Dispose both
 * delete that key tree, passing false so a missing key is not an error. Every test therefore
 * starts and ends with nothing saved. Save writes through one manager, and a fresh manager that
 * calls Load reads back what the next login would offer.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.PdmFramework.Login;
using Xunit;

namespace SelroLia.DOCs.Tests.Part084
{
    // The login window's saved connections (HKCU <product>\Connections, Mono's registry here): what a
    // connect saves is what the next login offers and auto-connects with.
    public class SavedConnectionsTests : IDisposable
    {
        static readonly string ConnectionsKey = ProductConfiguration.RegistryKey + "\\Connections";

        /// <summary>
        /// Clearing in the constructor as well removes entries left by an earlier run that did not
        /// reach Dispose.
        /// </summary>
        public SavedConnectionsTests() => Registry.CurrentUser.DeleteSubKeyTree(ConnectionsKey, false);

        public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(ConnectionsKey, false);

        /// <summary>
        /// A fresh instance means every value read comes from the registry, not from the manager
        /// that saved it.
        /// </summary>
        static ConnectionParameterManager Loaded()
        {
            var manager = new ConnectionParameterManager();
            manager.Load();
            return manager;
        }

        /// <summary>
        /// Both remember flags default to true, so a saved user keeps its name and password unless
        /// a test says otherwise.
        /// </summary>
        static ConnectionParameters Connect(string server, string user, string password, bool rememberLogin = true, bool rememberPassword = true)
            => new ConnectionParameters
            {
                ServerName = server, UserName = user, Password = password,
                RememberLogin = rememberLogin, RememberPassword = rememberPassword,
            };

        [Fact]
        public void SavedConnection_IsWhatTheNextLoginConnectsWith()
        {
            var configuration = Guid.NewGuid();
            var connect = Connect("docs-server", "Ivanov", "secret");
            connect.AutoConnect = true;
            connect.ConfigurationKey = configuration;
            connect.ProxyAddress = "127.0.0.1";
            connect.ProxyPort = 3128;
            connect.Communication = CommunicationMode.GRPC;
            connect.CompressionAlgorithm = CompressionAlgorithm.ZSTD;
            // The second argument is stored as LastServerAddress under the Connections key, as
            // checked at the end of this test.
            new ConnectionParameterManager().Save(connect, "127.0.0.1:5561");

            var next = Loaded();
            Assert.True(next.AutoConnect);
            var parameters = next.GetConnectionParameters();
            Assert.Equal("docs-server", parameters.ServerName);
            Assert.Equal("Ivanov", parameters.UserName);
            // The password is kept as its MD5 hash and sent as such.
            Assert.Equal(MD5HashString.Encrypt("secret"), parameters.Password);
            // PasswordEncrypted tells the connection that Password already holds the hash and must
            // not be hashed again.
            Assert.True(parameters.PasswordEncrypted);
            Assert.Equal(configuration, parameters.ConfigurationKey);
            Assert.Equal(("127.0.0.1", 3128), (parameters.ProxyAddress, parameters.ProxyPort));
            Assert.Equal(CommunicationMode.GRPC, parameters.Communication);
            Assert.Equal(CompressionAlgorithm.ZSTD, parameters.CompressionAlgorithm);
            // The serializer was never set on the saved parameters, so it reads back as null.
            Assert.Null(parameters.DataSerializerAlgorithm);
            using (var key = Registry.CurrentUser.OpenSubKey(ConnectionsKey))
                Assert.Equal("127.0.0.1:5561", key.GetValue("LastServerAddress"));
        }

        [Fact]
        public void LastUsedServerComesFirst_AndServerNamesMatchIgnoringCase()
        {
            // "ALPHA" matches the earlier "alpha" ignoring case and replaces it with its own
            // spelling. Being saved last, it is listed before "beta".
            var manager = new ConnectionParameterManager();
            manager.Save(Connect("alpha", "u1", "p"));
            manager.Save(Connect("beta", "u2", "p"));
            manager.Save(Connect("ALPHA", "u1", "p2"));

            var next = Loaded();
            Assert.Equal(new[] { "ALPHA", "beta" }, next.Servers.Select(s => s.ServerName));
            // The same user saved again replaces the old entry.
            Assert.Single(next.Servers[0].Users);
            // GetConnectionParameters takes the first server's user, so it returns the hash of the
            // newest password, "p2".
            Assert.Equal(MD5HashString.Encrypt("p2"), next.GetConnectionParameters().Password);
        }

        // What the next login can connect with unasked: a server user only with a remembered
        // password, a Windows user always.
        [Theory]
        [InlineData("Ivanov", true, true, true)]
        [InlineData("Ivanov", true, false, false)]   // name kept, password not: asked again
        [InlineData("Ivanov", false, false, false)]  // user not remembered: dropped from the server
        [InlineData(null, false, false, true)]       // Windows user: kept, no password
        public void ConnectingUnasked_NeedsARememberedUserAndPassword(string user, bool rememberLogin, bool rememberPassword, bool connects)
        {
            // A Windows user (null name) is saved with a null password.
            new ConnectionParameterManager().Save(Connect("docs-server", user, user == null ? null : "secret", rememberLogin, rememberPassword));

            var parameters = Loaded().GetConnectionParameters();
            // A null result means the login cannot connect without asking.
            Assert.Equal(connects, parameters != null);
            if (connects)
                Assert.Equal(user, parameters.UserName);
        }

        [Fact]
        public void WithNothingSaved_ThisMachineIsOfferedWithWindowsAuthentication()
        {
            // An empty key still yields one server, this machine, whose null user name means
            // Windows authentication.
            var manager = Loaded();
            var server = Assert.Single(manager.Servers);
            Assert.Equal(Environment.MachineName, server.ServerName);
            Assert.Null(manager.GetConnectionParameters().UserName);
        }
    }
}
