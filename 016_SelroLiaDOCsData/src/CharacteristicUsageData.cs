/*
 * A serializable value type that carries four integer ids, copies them from another instance, and
 * compares and hashes by those ids so instances can serve as dictionary or set keys.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Equality compares all four ids field by field.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{CharacteristicId} -> {LinkGroupId} -> {ObjectId} {ClassId}")]
	public class CharacteristicUsageData : IEquatable<CharacteristicUsageData>
	{
		public CharacteristicUsageData()
		{
		}

		/// <summary>
		/// Throws on null instead of producing an all-zero copy.
		/// </summary>
		public CharacteristicUsageData(CharacteristicUsageData other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			CharacteristicId = other.CharacteristicId;
			LinkGroupId = other.LinkGroupId;
			ObjectId = other.ObjectId;
			ClassId = other.ClassId;
		}

		/// <summary>
		/// EmitDefaultValue false drops a zero id from the serialized output, so it reads back as
		/// zero.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int CharacteristicId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int LinkGroupId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int ObjectId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int ClassId { get; set; }

		public bool Equals(CharacteristicUsageData other)
		{
			// All four ids are compared field by field.
			return other != null
				&& CharacteristicId == other.CharacteristicId
				&& LinkGroupId == other.LinkGroupId
				&& ObjectId == other.ObjectId
				&& ClassId == other.ClassId;
		}

		public override int GetHashCode()
		{
			// Multiplication binds before XOR, so each later id is scaled by its own constant
			// first; ids 1,1,0,0 give 1 ^ 397 = 396.
			return CharacteristicId ^ 397 * LinkGroupId ^ 157609 * ObjectId ^ 62570773 * ClassId;
		}

		public override bool Equals(object obj)
		{
			// The as-cast yields null for null or unrelated types, making them unequal.
			var other = obj as CharacteristicUsageData;
			return other != null && Equals(other);
		}
	}
}
