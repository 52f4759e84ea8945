/*
 * Two-state service status with explicit values: Active is 0, Inactive is 1.
 */
namespace SelroLia.DOCs.Common.Enums
{
	public enum LinuxServiceStatus
	{
		Active = 0,
		Inactive = 1
	}
}
