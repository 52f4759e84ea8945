using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.FileServerConfig
{
    /// <summary>
    /// A named file storage of the file server: the folder it keeps files in, and whether it is
    /// the general (shared) one.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlType("FileStorage")]
    public class Storage : ICloneable
    {
        public Storage()
        {
            Name = string.Empty;
            Path = string.Empty;
        }

        public Storage(string name, string path, bool general)
        {
            Name = name;
            Path = path;
            General = general;
        }

        public Storage(Storage source)
        {
            Name = source.Name;
            Path = source.Path;
            General = source.General;
            FullTextSearchIndexingEnabled = source.FullTextSearchIndexingEnabled;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("name")]
        public virtual string Name { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("path")]
        public virtual string Path { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute("general")]
        public virtual bool General { get; set; }

        /// <summary>
        /// Whether files of this storage are indexed for full-text search.
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute("fullTextSearchIndexingEnabled")]
        public virtual bool FullTextSearchIndexingEnabled { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public Storage Clone()
        {
            return new Storage(this);
        }
    }
}
