/*
 * Identifies an object by reference id and object id, with value equality, ordering and the text
 * form "[ref:obj]". ObjectKeyCollection is a list of keys that prints them joined by commas.
 * KnownType lets ObjectFlag stand in for an ObjectKey during data contract serialization.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[KnownType(typeof(ObjectFlag))]
	public class ObjectKey : System.IComparable<ObjectKey>, System.IEquatable<ObjectKey>
	{
		public ObjectKey()
		{
		}

		public ObjectKey(int referenceId, int objectId)
		{
			ReferenceId = referenceId;
			ObjectId    = objectId;
		}

        /// <summary>
        /// The reference id comes from the object's GroupId and the object id from Key.Id; a null
        /// object throws.
        /// </summary>
        public ObjectKey(ReferenceDataObject ro)
		{
			ReferenceId = ro.GroupId;
			ObjectId    = ro.Key.Id;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int ReferenceId
		{
			get;
			set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ObjectId
		{
			get;
			set;
		}

		public override bool Equals(object obj)
		{
			var k = obj as ObjectKey;
			if (k == null)
			{
				// Anything that is not an ObjectKey falls back to reference equality.
				return base.Equals(obj);
			}
			return Equals(k);
		}

		public override int GetHashCode()
		{
			// XOR keeps equal keys equal, but [3:5] and [5:3] both hash to 6.
			return ReferenceId ^ ObjectId;
		}

        public override string ToString()
        {
            return $"[{ReferenceId}:{ObjectId}]";
        }

        /// <summary>
        /// Null sorts first, since this instance returns 1. Otherwise it compares ReferenceId, then
        /// ObjectId, so [1:9] comes before [2:1].
        /// </summary>
        public int CompareTo(ObjectKey other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = ReferenceId.CompareTo(other.ReferenceId);
            if (result == 0)
            {
                result = ObjectId.CompareTo(other.ObjectId);
            }
            return result;
        }

        public bool Equals(ObjectKey other)
		{
            return other != null && other.ReferenceId == ReferenceId && other.ObjectId == ObjectId;
        }
    }

	/// <summary>
	/// A list of keys for data contract use; the collection attribute makes it serialize as a plain
	/// collection.
	/// </summary>
	[CollectionDataContract]
	public class ObjectKeyCollection : System.Collections.Generic.List<ObjectKey>
	{
		public ObjectKeyCollection()
		{
		}

		public ObjectKeyCollection(int capacity)
			: base(capacity)
		{
		}

        public override string ToString()
        {
            // Joins the keys as in "[1:2], [1:3]"; an empty list gives an empty string.
            return string.Join(", ", this.Select(obj => obj.ToString()));
        }
    }
}
