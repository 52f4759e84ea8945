/*
 * Access record for a link: reference, object and user ids plus its own LinkID; AccessTypeID is
 * always Link.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class LinkAccess : BaseReferenceUserObjectItemAccess
	{
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual int LinkID { get; set; }

		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.Link;
	}
}
