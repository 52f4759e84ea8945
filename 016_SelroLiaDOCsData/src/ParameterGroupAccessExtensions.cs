using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Reads of a server-side group that the data layer asks for: whether access rights are
	/// checked on it (bit 1 of CheckAccess) and the groups a link joins.
	/// </summary>
	public static class ParameterGroupAccessExtensions
	{
		public static bool IsAccessEnabled(this ParameterGroup group)
		{
			return AccessRightsHelper.CheckAccess(group.CheckAccess);
		}

		public static bool IsAccessDisabled(this ParameterGroup group)
		{
			return !group.IsAccessEnabled();
		}

		/// <summary>
		/// The first group (A) of a link; 0 when that reference was deleted.
		/// </summary>
		public static int GetMasterGroupId(this ParameterGroup group)
		{
			return group.MasterGroupId;
		}

		/// <summary>
		/// The second group (B) of a link; 0 when that reference was deleted.
		/// </summary>
		public static int GetSlaveGroupId(this ParameterGroup group)
		{
			return group.SlaveGroupId;
		}
	}
}
