/*
 * Pairs one master column with one slave column of a foreign key, with equality and hashing that
 * ignore case in both names.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public class ForeignKeyFieldInfo : ICloneable
    {
        public ForeignKeyFieldInfo()
        {
        }

        [XmlAttribute("MasterField")]
        public string MasterField { set; get; }

        [XmlAttribute("SlaveField")]
        public string SlaveField { set; get; }

        #region ICloneable Members

        public object Clone()
        {
            return new ForeignKeyFieldInfo
            {
                MasterField = MasterField,
                SlaveField = SlaveField,
            };
        }

        #endregion

        public override string ToString()
        {
            return String.Format("{0}/{1}", MasterField, SlaveField);
        }

        /// <summary>
        /// Any other argument, null included, falls through to object's reference comparison, which
        /// yields false because it is not this instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            ForeignKeyFieldInfo fkfInfo = obj as ForeignKeyFieldInfo;

            if (fkfInfo != null)
            {
                return String.Equals(MasterField, fkfInfo.MasterField, StringComparison.OrdinalIgnoreCase) &&
                       String.Equals(SlaveField, fkfInfo.SlaveField, StringComparison.OrdinalIgnoreCase);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Combines the two case-insensitive hashes, shifting the master hash 16 bits, so names
        /// differing only in case hash alike as Equals requires, and swapping master and slave
        /// usually changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(MasterField) << 16) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(SlaveField);
        }
    }
}
