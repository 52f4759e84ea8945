namespace SelroLia.DOCs.UI.Utils
{
	/// <summary>
	/// Content shown with an icon (the tree list's node image, IconSelector).
	/// </summary>
	public interface IIconContent
	{
		IconShell Icon { get; }
	}
}
