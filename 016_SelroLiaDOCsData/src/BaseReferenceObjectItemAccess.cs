/*
 * Abstract access record adding an object id under the inherited reference id.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public abstract class BaseReferenceObjectItemAccess : BaseReferenceAccess
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual int ObjectID { get; set; }
	}
}
