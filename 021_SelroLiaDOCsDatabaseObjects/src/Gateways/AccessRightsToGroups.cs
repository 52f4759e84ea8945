using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// How a link reference passes access rights between the two groups it links; the value is
	/// the link group's CheckAccess. Both direction bits together make a bidirectional link.
	/// </summary>
	[Flags]
	public enum AccessRightsToGroups
	{
		/// <summary>
		/// Rights are not passed through the link.
		/// </summary>
		None = 0,

		/// <summary>
		/// The master group's rights pass to the linked objects.
		/// </summary>
		LinkedMaster = 1,

		/// <summary>
		/// The slave group's rights pass to the linked objects (the groups swap roles).
		/// </summary>
		LinkedSlave = 2,

		LinkedBidirectional = LinkedMaster | LinkedSlave,
	}
}
