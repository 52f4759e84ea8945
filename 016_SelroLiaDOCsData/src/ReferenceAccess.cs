/*
 * Reference-level access record that adds a user id and always reports AccessTypeID Reference.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class ReferenceAccess : BaseReferenceAccess
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual int UserID { get; set; }

		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.Reference;
	}
}
