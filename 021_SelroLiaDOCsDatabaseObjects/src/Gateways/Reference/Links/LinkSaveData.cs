/*
 * Holds a master and slave id as passed in, plus a Real pair that exchanges them when swapped is
 * true.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links
{
	internal struct LinkSaveData
	{
		public LinkSaveData(int masterId, int slaveId, bool swapped)
		{
			this.MasterId     = masterId;
			this.SlaveId      = slaveId;
			// For example, (5, 9, true) gives RealMasterId 9 and RealSlaveId 5, while MasterId
			// stays 5.
			this.RealMasterId = swapped ? slaveId : masterId;
			this.RealSlaveId  = swapped ? masterId : slaveId;
		}

		// Properties

		public int MasterId { get; }

		public int SlaveId { get; }

		public int RealMasterId { get; }

		public int RealSlaveId { get; }

		// Overrides

		public override string ToString() => $"Master:{MasterId}/{RealMasterId} Slave:{SlaveId}/{RealSlaveId}";
	}
}
