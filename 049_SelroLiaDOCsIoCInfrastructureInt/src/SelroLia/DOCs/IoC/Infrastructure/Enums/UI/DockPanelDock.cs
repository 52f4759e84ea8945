/*
 * Docking side of a panel. None is last, with value 4, not 0.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum DockPanelDock
	{
		Left,
		Bottom,
		Right,
		Top,
		None
	}
}
