/*
 * Lets a server plugin send a string to its client-side part. The data is tagged with the plugin's
 * Id and written through the application server's NotifyPlugin channel, and the Data of the reply
 * is returned to the plugin.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Services;

namespace SelroLia.DOCs.Server.Plugins
{
    class ClientPluginCallback : IClientPluginCallback
    {
        private readonly AppServer _appServer;
        private readonly Guid _plugin;

        public ClientPluginCallback(Guid plugin, AppServer appServer)
        {
            _appServer = appServer;
            _plugin = plugin;
        }

        public async Task<string> NotifyClientPlugin(string data)
        {
            PluginNotificationData result = await _appServer.NotifyPlugin.WriteAsync(new PluginNotificationData
            {
                Plugin = _plugin,
                Data = data
            }).ConfigureAwait(false);

            return result.Data;
        }
    }
}
