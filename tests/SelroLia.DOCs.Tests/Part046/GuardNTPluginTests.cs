using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Server.GuardNT;
using Xunit;

namespace SelroLia.DOCs.Tests.Part046
{
    public class GuardNTPluginTests
    {
        // What the client-side plug-in answers to the server's request (its access level as text).
        private sealed class ClientReply : IClientPluginCallback
        {
            private readonly string _reply;
            public ClientReply(string reply) { _reply = reply; }
            public Task<string> NotifyClientPlugin(string data) => Task.FromResult(_reply);
        }

        // No guard driver here, so the server plug-in is not registered and its level stays 0.

        [Fact]
        public async Task ConnectionWithTheServersLevelIsAccepted()
        {
            var plugin = new AppServerPlugin();

            PluginResult result = await plugin.OnOpeningConnection(null, new ClientReply("0"));

            Assert.True(result.Success);
            Assert.Equal(string.Empty, result.Reason);
        }

        [Fact]
        public async Task ConnectionWithAnotherLevelIsRefusedWithBothLevels()
        {
            var plugin = new AppServerPlugin();

            PluginResult result = await plugin.OnOpeningConnection(null, new ClientReply("3"));

            Assert.False(result.Success);
            Assert.Equal("Client access level = 3, Server access level = 0", result.Reason);
        }

        // The server hands its client side out as the bytes of the assembly beside it; the client
        // loads them and finds the plug-in there.
        [Fact]
        public void ClientSideAssemblyCarriesTheClientPlugin()
        {
            byte[] bytes = new AppServerPlugin().GetClientSideAssembly();

            Assert.NotNull(bytes);
            Type pluginType = Assembly.Load(bytes).GetTypes().Single(t => typeof(IClientSidePlugin).IsAssignableFrom(t));
            Assert.Equal("SelroLia.DOCs.GuardNT.ClientSide.ClientSidePlugin", pluginType.FullName);
        }
    }
}
