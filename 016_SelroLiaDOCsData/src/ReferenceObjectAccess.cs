/*
 * Access record for an object under a reference, with user id and direction; AccessTypeID is
 * always Object.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class ReferenceObjectAccess : BaseReferenceUserObjectItemAccess
	{
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual AccessDirection AccessDirection { get; set; }

		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.Object;
	}
}
