/*
 * Abstract access record that adds a reference id to the base fields.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public abstract class BaseReferenceAccess : BaseAccess
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual int ReferenceID { get; set; }
	}
}
