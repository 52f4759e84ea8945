/*
 * Orients tabs horizontally or vertically, or leaves Default at 0.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum TabOrientation
    {
        Default,
        Horizontal,
        Vertical
    }
}
