using System.Collections.Generic;
using SelroLia.DOCs.Model.InstanceFinder;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// An installation the welcome page offers to take the settings from; the one without a key
    /// stands for a new installation.
    /// </summary>
    internal sealed class VersionInstance
    {
        public ConfigurationKeyInfo ConfigurationKey { get; set; }

        /// <summary>
        /// The installation's servers, read from the registry when it is first chosen.
        /// </summary>
        public List<ServerConfigurationInfo> ServersConfiguration { get; set; }

        public override string ToString()
        {
            if (ConfigurationKey == null)
                return string.Empty;

            var text = ConfigurationKey.ProductName + " " + ConfigurationKey.Version;
            return string.IsNullOrEmpty(ConfigurationKey.InstanceName) ? text : text + " [" + ConfigurationKey.InstanceName + "]";
        }
    }
}
