/*
 * Reference-level access record whose AccessTypeID is always Owner; it adds no fields.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class OwnerAccess : BaseReferenceAccess
	{
		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.Owner;
	}
}
