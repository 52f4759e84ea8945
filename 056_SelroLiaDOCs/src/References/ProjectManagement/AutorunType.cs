/*
 * Autorun settings: disabled, enabled, inherited or precheck; Disabled is the default.
 */
namespace SelroLia.DOCs.References.ProjectManagement
{
	public enum AutorunType
	{
		Disabled = 0,
		Enabled = 1,
		Inherited = 2,
		Precheck = 3
	}
}
