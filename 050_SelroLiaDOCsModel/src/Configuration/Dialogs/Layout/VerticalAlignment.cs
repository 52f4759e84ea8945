/*
 * Layout vertical alignment with Default at 0; unlike the Dialogs version, it has no Stretch.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum VerticalAlignment
    {
        Default,
        Top,
        Center,
        Bottom
    }
}
