/*
 * Loads server plugins once from the semicolon-separated "Plugins" setting and keeps them in a
 * static list that the other methods read. Each listed assembly must expose an IAppServerPlugin.
 * The plugin is created, registered and given a fresh Id; a failure is logged as a warning and
 * skips only that file. When a connection opens, the plugins are asked in load order and the first
 * refusal decides the outcome. Plugins with a client-side assembly are reported to clients by that
 * Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Server.Plugins
{
    internal static class PluginManager
    {
        private class RegisteredPlugin
        {
            public string FilePath { get; set; }

            public PluginInfo Info { get; set; }

            public IAppServerPlugin PluginInstance { get; set; }
        }

        private static List<RegisteredPlugin> _plugins;

        /// <summary>
        /// Later calls do nothing once the list exists, even an empty one. The list is created
        /// before the setting is read, so a missing setting also counts as loaded.
        /// </summary>
        public static void RegisterPlugins()
        {
            if (_plugins != null)
            {
                return;
            }

            _plugins = new List<RegisteredPlugin>();

            string[] pluginsPath = GetPluginsFilePaths();

            if (pluginsPath.IsNullOrEmpty())
            {
                return;
            }

            foreach (string file in pluginsPath)
            {
                try
                {
                    Type type = new AssemblyLoader(file).GetInterfaceInAssembly<IAppServerPlugin>(true);
                    if (Activator.CreateInstance(type) is not IAppServerPlugin plugin)
                    {
                        throw new InvalidOperationException(type?.Name);
                    }

                    // The plugin is added to the list only after Register returns without
                    // throwing.
                    plugin.Register();

                    _plugins.Add(new RegisteredPlugin
                    {
                        FilePath = file,

                        Info = new PluginInfo
                        {
                            Id = Guid.NewGuid(),

                            ClientSideAssembly = plugin.GetClientSideAssembly(),
                        },

                        PluginInstance = plugin
                    });
                }
                catch (Exception exception)
                {
                    NLogHelper.Log.Warn(exception, string.Format(Strings.Texts.ErrorWhileLoadingPlugin, file));
                }
            }
        }

        /// <summary>
        /// RegisterPlugins must have run first, since _plugins stays null until then. Example: with
        /// plugins A and B where A refuses, B is never asked and the result is (false, A's reason,
        /// A's path). With no plugins, or when all of them accept, the result is (true, "", "").
        /// </summary>
        public static async Task<(bool IsValid, string Reason, string PluginPath)> OnOpeningConnection(ConnectionParameters connectionParameters, AppServer server)
        {
            foreach (RegisteredPlugin plugin in _plugins)
            {
                // Each plugin gets a callback bound to its own Id, so its client messages reach
                // the matching client-side part.
                ClientPluginCallback callback = new ClientPluginCallback(plugin.Info.Id, server);

                PluginResult result = await plugin.PluginInstance.OnOpeningConnection(connectionParameters, callback).ConfigureAwait(false);
                if (result.Success)
                {
                    continue;
                }

                return (result.Success, result.Reason, plugin.FilePath);
            }

            return (true, string.Empty, string.Empty);
        }

        /// <summary>
        /// Only plugins that supply a client-side assembly are returned.
        /// </summary>
        public static List<PluginInfo> GetClientSidePlugins()
        {
            return _plugins.Where(x => x.Info.ClientSideAssembly != null).Select(x => x.Info).ToList();
        }

        private static string[] GetPluginsFilePaths()
        {
            string plugins = new ConfigurationManagerHelper(Assembly.GetExecutingAssembly()).GetStringSetting("Plugins");
            if (string.IsNullOrEmpty(plugins))
            {
                return [];
            }

            // Empty entries are dropped: "a.dll;;b.dll;" gives two paths. Entries are not trimmed.
            return plugins.Split([';'], StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
