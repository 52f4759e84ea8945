/*
 * Abstract access record adding a user id to the reference and object ids.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public abstract class BaseReferenceUserObjectItemAccess : BaseReferenceObjectItemAccess
	{
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual int UserID { get; set; }
	}
}
