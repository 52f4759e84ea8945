/*
 * Serializable record of a revision name change for a logical object identified by a Guid: the old
 * and the new name.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class RevisionNameChange
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual Guid LogicalObjectGuid
		{
			get;
			set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual string OldRevisionName
		{
			get;
			set;
		}

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual string NewRevisionName
		{
			get;
			set;
		}
	}
}
