/*
 * Models installable setup items and the lists that group them for serialization. Configuration
 * carries a caption, a key name and included, installed and required flags, plus an in-memory
 * Dependencies list that neither serializer reads or writes. IncludeDependencies marks an item
 * and, recursively, everything it depends on. ServerEventConfig, WorkingPageConfig and
 * ClientConfigurationConfig are each a list of Configuration items with a file name and a version
 * string that is set when the object is constructed.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    [Serializable]
    public class Configuration
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("caption")]
        public virtual string Caption { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("included")]
        public virtual bool Included { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute("installed")]
        public virtual bool Installed { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute("keyName")]
        public virtual string KeyName { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        [XmlAttribute("required")]
        public virtual bool Required { get; set; }

        /// <summary>
        /// Excluded from both DataContract and XML serialization, so the dependency graph is never
        /// loaded from a file and has to be built in code after reading.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public virtual List<Configuration> Dependencies { get; set; } = new List<Configuration>();

        /// <summary>
        /// Walks depth-first. If A depends on B and C, and B also depends on C, then C is marked
        /// twice, once through each path, because the Included flag is set but never checked. The
        /// graph therefore must have no cycles, or the recursion never ends.
        /// </summary>
        public void IncludeDependencies()
        {
            Included = true;
            Dependencies.ForEach(d => d.IncludeDependencies());
        }
    }

    [DataContract]
    [Serializable]
    public class ServerEventConfig : List<Configuration>
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("file")]
        public virtual string FileName { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("version")]
        public virtual string Version { get; set; } = "12.5.36.8";
    }

    [DataContract]
    [Serializable]
    public class WorkingPageConfig : List<Configuration>
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("file")]
        public virtual string FileName { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("version")]
        public virtual string Version { get; set; } = "12.5.36.8";
    }

    [DataContract]
    [Serializable]
    public class ClientConfigurationConfig : List<Configuration>
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("file")]
        public virtual string FileName { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("version")]
        public virtual string Version { get; set; } = "13.0.1.364";
    }
}
