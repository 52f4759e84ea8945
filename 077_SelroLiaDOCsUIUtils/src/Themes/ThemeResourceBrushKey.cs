namespace SelroLia.DOCs.UI.Utils.Themes
{
	/// <summary>
	/// The brushes a theme's container (ThemeContainer) derives from the theme's own ones.
	/// </summary>
	public enum ThemeResourceBrushKey
	{
		Background,
		PanelBackground,
		ContainerBackground,
		WindowBackground,
		PanelWindowBackground,
		ContainerWindowBackground,
		Row,
		AlternativeRow,
		Foreground,
		Border,
		AlternativeContextMenuBackground,
		MiddleContextMenuBackground
	}
}
