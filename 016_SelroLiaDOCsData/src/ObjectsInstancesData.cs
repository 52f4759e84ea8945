using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// A row of the objects instances table: the master reference whose objects have instances,
	/// the reference that holds the instances, and the links and class that join the two.
	/// ParameterGroupsGateway fills it for both groups of the pair.
	/// </summary>
	[DataContract]
	public class ObjectsInstancesData
	{
		[DataMember(Order = 1)]
		public int MasterReferenceID { get; set; }

		[DataMember(Order = 2)]
		public int InstancesReferenceID { get; set; }

		/// <summary>
		/// Link from an instance to its master object.
		/// </summary>
		[DataMember(Order = 3)]
		public int LinkToObjectID { get; set; }

		/// <summary>
		/// Hierarchy link of the instances.
		/// </summary>
		[DataMember(Order = 4)]
		public int LinkToHierarchyID { get; set; }

		/// <summary>
		/// Class given to new instances.
		/// </summary>
		[DataMember(Order = 5)]
		public int InstanceMainClassID { get; set; }

		[DataMember(Order = 6)]
		public int LinkToInstancesMappingID { get; set; }

		/// <summary>
		/// Link to the alternative representation.
		/// </summary>
		[DataMember(Order = 7)]
		public int LinkToAltRepID { get; set; }

		public ObjectsInstancesData Clone() => (ObjectsInstancesData)MemberwiseClone();

		/// <summary>
		/// The ids of the pair, for error and log messages.
		/// </summary>
		public string ToLogString() =>
			$"{nameof(ObjectsInstancesData)}: MasterReferenceID={MasterReferenceID}, InstancesReferenceID={InstancesReferenceID}, " +
			$"LinkToObjectID={LinkToObjectID}, LinkToHierarchyID={LinkToHierarchyID}, InstanceMainClassID={InstanceMainClassID}, " +
			$"LinkToInstancesMappingID={LinkToInstancesMappingID}, LinkToAltRepID={LinkToAltRepID}";
	}
}
