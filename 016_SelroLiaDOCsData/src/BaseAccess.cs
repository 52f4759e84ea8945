/*
 * Abstract root of the typed access records. It carries the primary key, the group id and guid,
 * the edit date and the inheritance kind. AccessTypeID is computed and excluded from
 * serialization. It returns the enum default here, and each concrete subclass overrides it with
 * its own kind.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public abstract class BaseAccess
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int PrimaryKey { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int AccessGroupID { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual DateTime EditDate { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Guid AccessGroupGuid { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual AccessInheritedFrom InheritedFrom { get; set; }

		[IgnoreDataMember]
		public virtual AccessTypeID AccessTypeID => default(AccessTypeID);
	}
}
