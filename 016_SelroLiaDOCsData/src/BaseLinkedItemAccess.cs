/*
 * Abstract base for linked-item access: it adds a link id and three X ids to the reference and
 * object ids. Their Order values, 300 to 303, place them after the inherited members.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public abstract class BaseLinkedItemAccess : BaseReferenceObjectItemAccess
	{
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual int LinkID { get; set; }

		[DataMember(Order = 301, EmitDefaultValue = false)]
		public virtual int XReferenceID { get; set; }

		[DataMember(Order = 302, EmitDefaultValue = false)]
		public virtual int XObjectID { get; set; }

		[DataMember(Order = 303, EmitDefaultValue = false)]
		public virtual int XAccessObjectID { get; set; }
	}
}
