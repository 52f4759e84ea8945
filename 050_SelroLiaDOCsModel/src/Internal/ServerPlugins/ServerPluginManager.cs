/*
 * Loads the client-side counterparts of the plugins the server lists and routes plugin
 * notifications to them. Either registration method runs once per instance. The dictionary is
 * created before the list is fetched, so later calls return immediately even if fetching or
 * loading failed. For each plugin, Load instantiates the first exported class implementing
 * IClientSidePlugin, calls Register and stores the instance by plugin id. A failure for one plugin
 * is swallowed so the others still load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.ServerPlugins
{

    internal class ServerPluginManager
    {
        public void RegisterPlugins( AppClient server )
        {
            if ( _plugins != null )
                return;

            _plugins = new Dictionary<Guid, IClientSidePlugin>();

            List<PluginInfo> loadedPluginsInfo = server.GetPlugins();

            Load( loadedPluginsInfo );
        }

        public async ValueTask RegisterPluginsAsync( AppClient server, CancellationToken token )
        {
            if ( _plugins != null )
                return;

            _plugins = new Dictionary<Guid, IClientSidePlugin>();

            List<PluginInfo> loadedPluginsInfo = await server.GetPluginsAsync( token ).ConfigureAwait( false );

            Load( loadedPluginsInfo );
        }

        private void Load( List<PluginInfo> plugins )
        {
            foreach ( PluginInfo pi in plugins )
            {
                try
                {
                    IClientSidePlugin clientSidePlugin = (IClientSidePlugin)Activator.CreateInstance( GetInterface<IClientSidePlugin>( Assembly.Load( pi.ClientSideAssembly ) ) );

                    clientSidePlugin.Register();
                    // A duplicate plugin id overwrites the earlier instance.
                    _plugins[ pi.Id ] = clientSidePlugin;
                }
                catch { }
            }
        }

        /// <summary>
        /// Requires a prior registration call, because _plugins stays null until then. An unknown
        /// plugin id gets a reply carrying only the id.
        /// </summary>
        internal PluginNotificationData NotifyPlugin( PluginNotificationData e )
        {
            if ( _plugins.TryGetValue( e.Plugin, out IClientSidePlugin plugin ) )
            {
                string data = plugin.ProcessRequest( e.Data );

                return new PluginNotificationData { Plugin = e.Plugin, Data = data };
            }

            return new PluginNotificationData { Plugin = e.Plugin };
        }

        /// <summary>
        /// Returns null when no exported class implements T. CreateInstance then throws, and the
        /// exception is caught in Load.
        /// </summary>
        private static Type GetInterface<T>( Assembly assembly )
        {
            Type interfaceType = typeof( T );

            foreach ( var type in assembly.GetExportedTypes().Where( x => x.IsClass ) )
            {
                if ( interfaceType.IsAssignableFrom( type ) )
                    return type;
            }

            return null;
        }

        private Dictionary<Guid, IClientSidePlugin> _plugins;
    }
}
