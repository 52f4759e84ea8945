namespace SelroLia.DOCs.UI.Utils
{
	/// <summary>
	/// The form an icon object of an <see cref="IconShell"/> has.
	/// </summary>
	public enum IconType
	{
		Svg,
		Icon,
		ImageSource,
		BitmapSource,
		DrawingBrush
	}
}
