namespace SelroLia.DOCs.UI.Utils.Controls
{
	/// <summary>
	/// Pack addresses of this library's resource dictionaries of controls.
	/// </summary>
	internal static class ControlsResourcesNames
	{
		public const string Bar = "/SelroLia.DOCs.UI.Utils;component/Controls/BarStyles.xaml";
	}
}
