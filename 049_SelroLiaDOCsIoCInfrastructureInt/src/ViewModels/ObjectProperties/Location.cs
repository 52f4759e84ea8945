/*
 * Placement values; None comes first, so it is zero and the enum's default.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties
{
	public enum Location
	{
		None,

		Right,
		Bottom,
		Float,

        RightTop,
        RightBottom,

        LeftTop,
        LeftBottom,

        Top,
        BottomLeft,
        BottomRight
	}
}
