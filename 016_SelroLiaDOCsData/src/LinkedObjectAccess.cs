/*
 * Linked-object access record: the linked-item fields plus a user id, and AccessTypeID always
 * reports LinkedObjects.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class LinkedObjectAccess : BaseLinkedItemAccess
	{
		[DataMember(Order = 400, EmitDefaultValue = false)]
		public virtual int UserID { get; set; }

		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.LinkedObjects;
	}
}
