using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// One row of the ObjectsInstances table: ties a source reference (MasterReferenceID) to the
	/// reference of its instances and to the links and class made for them. An id of 0 means
	/// that optional link was not created.
	/// </summary>
	[DataContract]
	public class ObjectsInstancesData
	{
		[DataMember(Order = 1)]
		public int MasterReferenceID { get; set; }

		[DataMember(Order = 2)]
		public int InstancesReferenceID { get; set; }

		[DataMember(Order = 3)]
		public int LinkToObjectID { get; set; }

		[DataMember(Order = 4)]
		public int LinkToHierarchyID { get; set; }

		[DataMember(Order = 5)]
		public int InstanceMainClassID { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public int LinkToInstancesMappingID { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public int LinkToAltRepID { get; set; }
	}
}
