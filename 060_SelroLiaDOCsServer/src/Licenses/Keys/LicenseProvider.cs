/*
 * Provider choice backed by int: Auto 0, Sentinel 1, Guardant 2.
 */
namespace SelroLia.DOCs.Server.Licenses.Keys;

internal enum LicenseProvider
{
	Auto,
	Sentinel,
	Guardant,
}
