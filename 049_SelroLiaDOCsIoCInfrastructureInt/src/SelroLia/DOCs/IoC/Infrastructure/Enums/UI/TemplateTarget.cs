/*
 * Whether a template targets a grid or a dialog.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum TemplateTarget
	{
		Grid,
		Dialog
	}
}
