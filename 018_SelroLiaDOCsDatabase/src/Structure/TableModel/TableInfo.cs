/*
 * Root of the table schema model: a table's name, primary-key constraint name, sequence name, and
 * lists of fields, indexes and foreign keys. The lists serialize under Fields, Indexes and
 * ForeignKeys elements. Clone copies the names and passes each list through CloneHelper.Clone,
 * casting it back with as.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public partial class TableInfo : ICloneable
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds only the constraint name; the key columns are the fields whose InPrimaryKey is
        /// set.
        /// </summary>
        [XmlAttribute("PrimaryKey")]
        public string PrimaryKey { get; set; }

        [XmlAttribute("SequenceName")]
        public string SequenceName { get; set; }

        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<FieldInfo> Fields { get; set; }

        [XmlArray("Indexes")]
        [XmlArrayItem("Index")]
        public List<IndexInfo> Indexes { get; set; }

        [XmlArray("ForeignKeys")]
        [XmlArrayItem("ForeignKey")]
        public List<ForeignKeyInfo> ForeignKeys { get; set; }


        #region ICloneable Members

        public object Clone()
        {
            return new TableInfo
            {
                Name = Name,
                PrimaryKey = PrimaryKey,
                SequenceName = SequenceName,
                Fields = CloneHelper.Clone(Fields, false) as List<FieldInfo>,
                Indexes = CloneHelper.Clone(Indexes, false) as List<IndexInfo>,
                ForeignKeys = CloneHelper.Clone(ForeignKeys, false) as List<ForeignKeyInfo>,
            };
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
