using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Ties a reference that supports object instances (the master reference) to the parts made
	/// for it: the instances reference, its main class and the link groups between them. An id of
	/// 0 means that optional link was not created. The master and the instances group share one
	/// such object.
	/// </summary>
	[DataContract]
	public class ObjectsInstancesData
	{
		[DataMember(Order = 1)]
		public virtual int MasterReferenceID { get; set; }

		[DataMember(Order = 2)]
		public virtual int InstancesReferenceID { get; set; }

		[DataMember(Order = 3)]
		public virtual int LinkToObjectID { get; set; }

		[DataMember(Order = 4)]
		public virtual int LinkToHierarchyID { get; set; }

		[DataMember(Order = 5)]
		public virtual int InstanceMainClassID { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int LinkToInstancesMappingID { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual int LinkToAltRepID { get; set; }

		/// <summary>
		/// All ids in one line, for log and error messages.
		/// </summary>
		public string ToLogString()
			=> $"MasterReferenceID={MasterReferenceID}, InstancesReferenceID={InstancesReferenceID}, LinkToObjectID={LinkToObjectID}, " +
			   $"LinkToHierarchyID={LinkToHierarchyID}, InstanceMainClassID={InstanceMainClassID}, " +
			   $"LinkToInstancesMappingID={LinkToInstancesMappingID}, LinkToAltRepID={LinkToAltRepID}";
	}
}
