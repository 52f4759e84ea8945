/*
 * Serializable bundle of access groups and access entries with an inherit flag and a parent access
 * object id. The constructor creates both lists empty. Groups can be replaced only from this class
 * or a subclass.
 */
namespace SelroLia.DOCs.Data
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class AccessRights
	{
		[DataMember(Order = 1, EmitDefaultValue = false)] 
		public virtual List<AccessGroup> Groups { get; protected set; }

		[DataMember(Order = 2, EmitDefaultValue = false)] 
		public virtual List<AccessObject> Objects { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)] 
		public virtual bool Inherit { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)] 
		public virtual int ParentAccessObjectId { get; set; }

		public AccessRights()
		{
			Groups = new List<AccessGroup>();
			Objects = new List<AccessObject>();
		}
    }
}
