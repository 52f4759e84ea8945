/*
 * Describes a table index: its name, clustered and unique flags, key columns and included columns.
 * Both lists use Field item elements but sit under separate XML array elements named after their
 * properties. Clone copies the name and flags and passes both lists through CloneHelper.Clone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public class IndexInfo : ICloneable
    {
        public IndexInfo()
        {
        }

        [XmlAttribute("Name")]
        public string Name { set; get; }

        [XmlAttribute("Clustered")]
        [DefaultValue(false)]
        public bool Clustered { get; set; }

        [XmlAttribute("Unique")]
        [DefaultValue(false)]
        public bool Unique { set; get; }

        /// <summary>
        /// An index with no entries here is skipped when index creation queries are built.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Field")]
        public List<IndexFieldInfo> Fields { set; get; }

        [XmlArray]
        [XmlArrayItem("Field")]
        public List<IndexIncludedFieldInfo> IncludedFields { set; get; }

        #region ICloneable Members

        public object Clone()
        {
            return new IndexInfo
            {
                Clustered = this.Clustered,
                Fields = CloneHelper.Clone(this.Fields, false) as List<IndexFieldInfo>,
                IncludedFields = CloneHelper.Clone(this.IncludedFields, false) as List<IndexIncludedFieldInfo>,
                Name = this.Name,
                Unique = this.Unique,
            };
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
