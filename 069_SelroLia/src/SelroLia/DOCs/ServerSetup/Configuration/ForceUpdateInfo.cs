/*
 * Holds one Update override of a reference: the version it targets and the append mode, which
 * defaults to All.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
    [Serializable]
    [DataContract]
    public class ForceUpdateInfo
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public virtual string Version { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public virtual AppendModeOverride AppendOverride { get; set; } = AppendModeOverride.All;
    }
}
