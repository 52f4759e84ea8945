/*
 * Names one key column of an index and its sort order; index comparison matches the sort order as
 * a plain string, exactly and with case.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public class IndexFieldInfo : ICloneable
    {
        public IndexFieldInfo()
        {
        }

        [XmlAttribute("FieldName")]
        public string FieldName { set; get; }

        [XmlAttribute("SortOrder")]
        public string SortOrder { set; get; }

        #region ICloneable Members

        public object Clone()
        {
            return new IndexFieldInfo
            {
                FieldName = this.FieldName,
                SortOrder = this.SortOrder,
            };
        }

        #endregion

	    public override string ToString()
	    {
		    return FieldName;
	    }
    }
}
