/*
 * Window states with explicit values from 0 to 3, where FullScreen is 3.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum WindowState
	{
		Normal = 0,
		Minimized = 1,
		Maximized = 2,
		FullScreen = 3
	}
}
