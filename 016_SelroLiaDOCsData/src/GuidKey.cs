/*
 * Pairs the integer id of PrimaryKey with a Guid so that a key can name an object by either value
 * or by both. A GuidKey is empty only when the id is 0 and the Guid is Guid.Empty. Equality with
 * another GuidKey needs equal Guids and equal ids, and ToString prints only the parts that are
 * set. KeyExtensions adds IsEmpty checks that also accept a null key.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class GuidKey : PrimaryKey
    {
        #region Конструкторы

        public GuidKey() { }

        public GuidKey(int id) : base(id) { }

        public GuidKey(int id, Guid guid)
            : base(id)
        {
            Guid = guid;
        }

        public GuidKey(Guid guid)
        {
            Guid = guid;
        }

        public GuidKey(GuidKey source)
            : base(source)
        {
            Guid = source.Guid;
        }

        #endregion

        #region Свойства

        [DataMember(Order = 100, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual Guid Guid
        {
            get;
            set;
        }

        #endregion

        #region Описание полей

        public static readonly string[] FieldNames = { "Id", "Guid" };

        /// <summary>
        /// The id of no object (a key not yet saved, or no parent).
        /// </summary>
        public const int EmptyId = 0;

        #endregion

        #region Методы

        public bool IsEmpty
        {
            get
            {
                return Id == 0 && Guid == Guid.Empty;
            }
        }

        public override bool Equals(object obj)
        {
            // Against a non-GuidKey the base rule applies, so GuidKey(5, g) equals PrimaryKey(5).
            // Against another GuidKey, different Guids give false, and equal Guids fall through to
            // the id comparison.
            return !(obj is GuidKey guidKey) || Guid == guidKey.Guid ? base.Equals(obj) : false;
        }

        public override int GetHashCode()
        {
            // The XOR combines both parts, so two keys with the same Guid but different ids
            // usually hash apart.
            return Guid.GetHashCode() ^ base.GetHashCode();
        }

        public override string ToString()
        {
            // Examples: id 0 with Guid g prints g, id 5 with no Guid prints "5", and id 5 with g
            // prints "5 [g]".
            if (IsEmpty) return "empty";

            if (Id == 0)
            {
                return Guid.ToString();
            }

            if (Guid == Guid.Empty)
            {
                return base.ToString();
            }

            return string.Format("{0} [{1}]", base.ToString(), Guid);
        }

        #endregion
    }

    public static class KeyExtensions
    {
        /// <summary>
        /// Looks at the id alone, so a PrimaryKey that holds only a Guid still counts as empty
        /// here.
        /// </summary>
        public static bool IsEmpty(this PrimaryKey key)
        {
            return key == null || key.Id == 0;
        }

        /// <summary>
        /// The compiler picks this overload when the static type is GuidKey, so both the id and the
        /// Guid are checked.
        /// </summary>
        public static bool IsEmpty(this GuidKey key)
        {
            return key == null || key.IsEmpty;
        }
    }
}
