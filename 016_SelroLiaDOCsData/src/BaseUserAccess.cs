/*
 * Abstract access record that adds only a user id to the base fields.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public abstract class BaseUserAccess : BaseAccess
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual int UserID { get; set; }
	}
}
