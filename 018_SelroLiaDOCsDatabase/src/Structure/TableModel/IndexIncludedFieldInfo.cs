/*
 * Names one included, non-key column of an index; index comparison matches it by name only,
 * ignoring case.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public class IndexIncludedFieldInfo : ICloneable
    {
        public IndexIncludedFieldInfo()
        {
        }

        [XmlAttribute("FieldName")]
        public string FieldName { set; get; }

        public override string ToString()
        {
            return FieldName;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new IndexIncludedFieldInfo
            {
                FieldName = this.FieldName,
            };
        }
        #endregion
    }
}
