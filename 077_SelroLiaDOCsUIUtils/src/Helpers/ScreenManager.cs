using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// The screen's scaling as the icons are drawn for it.
	/// </summary>
	public static class ScreenManager
	{
		/// <summary>
		/// True when the system scale is not 100 % (96 dots per inch).
		/// </summary>
		public static bool UsingDpiScale => ScreenScaleManager.GetSystemScaleInfo().Scale != 1f;
	}
}
