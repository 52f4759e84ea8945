/*
 * Dialog alignment that, unlike Layout.HorizontalAlignment, has Stretch and no Default.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }
}
