/*
 * Chooses Auto, Pixel or Star sizing, with Auto at 0 as the default.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum SizeType
    {
        Auto,
        Pixel,
        Star
    }
}
