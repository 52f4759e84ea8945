/*
 * Sizing to content. WidthAndHeight is 3, which is numerically Width | Height, without [Flags].
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum WindowSizeToContent
	{
		Manual = 0,
		Width = 1,
		Height = 2,
		WidthAndHeight = 3
	}
}
