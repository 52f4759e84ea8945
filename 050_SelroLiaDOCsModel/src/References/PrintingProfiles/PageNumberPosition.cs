/*
 * Where a page number is printed: nowhere, or left, center or right at the top or bottom.
 */
namespace SelroLia.DOCs.Model.References.PrintingProfiles
{
    public enum PageNumberPosition
    {
        None,
        LeftTop,
        CenterTop,
        RightTop,
        LeftBottom,
        CenterBottom,
        RightBottom
    }
}
