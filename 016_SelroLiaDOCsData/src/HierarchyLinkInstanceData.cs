/*
 * Serializable pair of instance ids, the source structure object instance and the parent object
 * instance, held in HierarchyLinkData.InstanceData.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class HierarchyLinkInstanceData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int SourceStructureObjectInstanceId { get; set; }

	    [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int ParentObjectInstanceId { get; set; }
    }
}
