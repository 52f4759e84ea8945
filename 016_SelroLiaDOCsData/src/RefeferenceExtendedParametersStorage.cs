/*
 * Identifies the pairing of an extended parameter storage with a group by their two Guids,
 * optionally with a primary key Pk. StorageId and GroupId are data members that no constructor
 * sets and that play no part in equality or hashing.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class RefeferenceExtendedParametersStorage
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Pk { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Guid StorageGuid { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int StorageId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Guid GroupGuid { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual int GroupId { get; set; }

		public RefeferenceExtendedParametersStorage(Guid storageGuid, Guid groupGuid)
		{
			StorageGuid = storageGuid;
			GroupGuid = groupGuid;
		}

		public RefeferenceExtendedParametersStorage(int pk, Guid storageGuid, Guid groupGuid) : this(storageGuid, groupGuid)
		{
			Pk = pk;
		}

		public override string ToString()
		{
			return $"{StorageGuid}.{GroupGuid}";
		}

		public override int GetHashCode()
		{
			// Shift binds tighter than XOR, so this is (storage hash << 16) ^ group hash.
			return StorageGuid.GetHashCode() << 16 ^ GroupGuid.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			RefeferenceExtendedParametersStorage storage = obj as RefeferenceExtendedParametersStorage;

			// Two objects match when they share a nonzero Pk or when both Guids agree. If Pk is 0
			// on either side, only the Guids decide.
			return storage != null && (Pk != 0 && Pk == storage.Pk || StorageGuid == storage.StorageGuid && GroupGuid == storage.GroupGuid);
		}
	}
}
