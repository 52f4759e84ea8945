/*
 * Describes a foreign key: its name, the referenced master table, delete and update actions, its
 * column pairs and a flag that can stop automatic creation. It is serialized as XML, with Fields
 * written as a list of Field elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public class ForeignKeyInfo : ICloneable
    {
        public ForeignKeyInfo()
        {
            // по умолчанию - самое безобидное действие
            DeleteAction = ForeignKeyActionType.NoAction;
            UpdateAction = ForeignKeyActionType.NoAction;
        }

        [XmlAttribute("Name")]
        public string Name { set; get; }

        [XmlAttribute("MasterTable")]
        public string MasterTable { set; get; }

        [XmlAttribute("DeleteAction")]
        [DefaultValue(ForeignKeyActionType.NoAction)]
        public ForeignKeyActionType DeleteAction { get; set; }

        [XmlAttribute("UpdateAction")]
        [DefaultValue(ForeignKeyActionType.NoAction)]
        public ForeignKeyActionType UpdateAction { get; set; }

        /// <summary>
        /// A value of exactly 1 makes TableInfoExtensions leave this key out of foreign-key
        /// creation; any other value does not.
        /// </summary>
        [XmlAttribute("DisableAutoCreation")]
        [DefaultValue(0)]
        public int DisableAutoCreation { get; set; }

        [XmlArray]
        [XmlArrayItem("Field")]
        public List<ForeignKeyFieldInfo> Fields { get; set; }

        public override string ToString()
        {
            return Name;
        }

        #region ICloneable Members

        /// <summary>
        /// The Fields list is passed through CloneHelper.Clone and cast back with as, so a result
        /// of any other type leaves Fields null in the copy.
        /// </summary>
        public object Clone()
        {
            return new ForeignKeyInfo
            {
                DeleteAction = this.DeleteAction,
                DisableAutoCreation = this.DisableAutoCreation,
                Fields = CloneHelper.Clone(this.Fields, false) as List<ForeignKeyFieldInfo>,
                MasterTable = this.MasterTable,
                Name = this.Name,
                UpdateAction = this.UpdateAction,
            };
        }

        #endregion
    }
}
