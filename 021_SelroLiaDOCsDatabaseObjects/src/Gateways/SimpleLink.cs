namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// One row of a link between two objects: the link (its parameter group), the master object
	/// with its group and the slave object with its group.
	/// </summary>
	public class SimpleLink
	{
		/// <summary>
		/// Arguments in this order: link id, master group, master object, slave group, slave object.
		/// </summary>
		public SimpleLink(int linkId, int masterGroupId, int masterId, int slaveGroupId, int slaveId)
		{
			LinkID = linkId;
			MasterGroupID = masterGroupId;
			MasterID = masterId;
			SlaveGroupID = slaveGroupId;
			SlaveID = slaveId;
		}

		public int LinkID { get; }

		public int MasterGroupID { get; }

		public int MasterID { get; }

		public int SlaveGroupID { get; }

		public int SlaveID { get; }
	}
}
