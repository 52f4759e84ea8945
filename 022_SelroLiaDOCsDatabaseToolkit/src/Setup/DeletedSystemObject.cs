/*
 * Only one member, UserLicenses, which has the value 0.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	public enum DeletedSystemObject
	{
		UserLicenses
	}
}
