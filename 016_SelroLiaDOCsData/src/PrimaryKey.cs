/*
 * Identifies an object by an integer Id, which is written as an XML attribute and is data member 1
 * in the contract. Equality and the hash code depend on Id alone. KnownType lets a GuidKey be sent
 * wherever a PrimaryKey is declared.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    [KnownType(typeof(GuidKey))]
    public class PrimaryKey
    {
        #region Конструкторы

        public PrimaryKey() { }

        public PrimaryKey(int id)
        {
            Id = id;
        }

        public PrimaryKey(PrimaryKey source)
        {
            this.Id = source.Id;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// EmitDefaultValue and DefaultValue(0) leave an Id of 0 out of both the data contract and
        /// the XML output.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute]
        [DefaultValue(0)]
        public virtual int Id
        {
            get;
            set;
        }

        #endregion

        #region Методы

        public override bool Equals(object obj)
        {
            // Any PrimaryKey, including a GuidKey, compares by Id only. Any other object falls
            // back to object.Equals, which is reference equality.
            return !(obj is PrimaryKey primaryKey) ? base.Equals(obj) : Id == primaryKey.Id;
        }

        public override int GetHashCode()
        {
            // Keys with equal Ids always share a hash code, which matches Equals.
            return Id;
        }

        public override string ToString()
        {
            return Id.ToString();
        }

        #endregion
    }
}
