namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// One link row reduced to its keys: the link type and the master and slave objects with their
	/// groups. The constructor takes them in the order link, master group, master object, slave
	/// group, slave object.
	/// </summary>
	public class SimpleLink
	{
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
