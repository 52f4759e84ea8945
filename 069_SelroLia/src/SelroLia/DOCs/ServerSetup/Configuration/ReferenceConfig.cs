/*
 * Defines the per-file entries loaded by ConfigurationFile. Each type is itself a list of the
 * Configuration products it belongs to, plus a file name and a version that defaults to the
 * matching Consts.Versions value. ReferenceConfig also carries the update, delete, set and
 * existence-check overrides and its flags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
    [Serializable]
    [DataContract]
    public class ReferenceConfig : List<Configuration>
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public virtual string FileName { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public List<ForceUpdateInfo> ForceUpdate { get; set; } = new List<ForceUpdateInfo>();

        [DataMember(EmitDefaultValue = false, Order = 6)]
        public List<ForceDeleteInfo> ForceDelete { get; set; } = new List<ForceDeleteInfo>();

        [DataMember(EmitDefaultValue = false, Order = 7)]
        public List<ForceSetPropertyInfo> ForceSet { get; set; } = new List<ForceSetPropertyInfo>();

        [DataMember(EmitDefaultValue = false, Order = 8)]
        public List<CheckExistsInfo> CheckExists { get; set; } = new List<CheckExistsInfo>();

        /// <summary>
        /// Declared after the lists but given orders 2 to 4, so DataContract serialization places
        /// Special, HasLoops and Version right after FileName.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public virtual SpecialReference Special { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public virtual bool HasLoops { get; set; }

        /// <summary>
        /// ConfigurationFile may later raise this to the highest ForceUpdate version or set it to
        /// Consts.NextVersionMark.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public virtual string Version { get; set; } = Consts.Versions.ReferenceConfig;

        [DataMember(EmitDefaultValue = false, Order = 9)]
        public virtual bool UpdateOnly { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ServerEventConfig : List<Configuration>
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        [XmlAttribute("file")]
        public virtual string FileName { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        [XmlAttribute("version")]
        public virtual string Version { get; set; } = Consts.Versions.ServerEventConfig;
    }

    [Serializable]
    [DataContract]
    public class WorkingPageConfig : List<Configuration>
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        [XmlAttribute("file")]
        public virtual string FileName { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        [XmlAttribute("version")]
        public virtual string Version { get; set; } = Consts.Versions.WorkingPageConfig;
    }

    [Serializable]
    [DataContract]
    public class ClientConfigurationConfig : List<Configuration>
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        [XmlAttribute("file")]
        public virtual string FileName { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        [XmlAttribute("version")]
        public virtual string Version { get; set; } = Consts.Versions.ClientConfigurationConfig;
    }
}
