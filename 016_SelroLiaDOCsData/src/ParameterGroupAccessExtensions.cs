using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Reads of a server-side group that the data layer asks for: whether access rights are
	/// checked on it (bit 1 of CheckAccess).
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
	}
}
