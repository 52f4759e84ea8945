/*
 * Pairs a version string with its client update packages for data-contract serialization, where
 * Order puts Version before Packages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.ServerConfig
{
    [DataContract]
    [Serializable]
    public class VersionUpdateInfo
    {
        public VersionUpdateInfo()
        {
        }

        public VersionUpdateInfo(string version, List<ClientUpdateInfo> packages)
        {
            Version = version;
            Packages = packages;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null Version or Packages, as the parameterless
        /// constructor leaves them, is left out of the output.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Version { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual List<ClientUpdateInfo> Packages { get; set; }

    }
}
