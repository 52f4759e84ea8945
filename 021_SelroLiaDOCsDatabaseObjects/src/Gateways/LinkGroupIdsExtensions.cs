using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// The master and slave group ids of a link group as stored in its definition. Which side the
	/// access rights flow from (swapped links) is decided by the callers, not here.
	/// </summary>
	public static class LinkGroupIdsExtensions
	{
		public static int GetMasterGroupId(this ParameterGroup linkGroup) => linkGroup.MasterGroupId;

		public static int GetSlaveGroupId(this ParameterGroup linkGroup) => linkGroup.SlaveGroupId;
	}
}
