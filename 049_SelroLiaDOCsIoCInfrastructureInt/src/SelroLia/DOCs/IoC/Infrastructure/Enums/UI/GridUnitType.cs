namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	/// <summary>
	/// Auto is zero, so an unset unit type means Auto. IGridLength pairs it with Value.
	/// </summary>
	public enum GridUnitType
	{
		/// <summary>
		/// Auto - size is sum of height of window. Ex. item1.Height = "300", item2.Height = "Auto", item3.Height = "10" - item2 height is Window.Height - 300 - 10
		/// </summary>
		Auto,
		/// <summary>
		/// Pixel - Size is literal value, ex. Height = "25".
		/// </summary>
		Pixel,
		/// <summary>
		/// Star - Size is a weighted proportion of available space. Height="10*" - 10 pieces the size of available height and so on.
		/// </summary>
		Star
	}
}
