/*
 * Places tabs on one side or nowhere; Top is 0, so it is the default.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum TabLocation
    {
        Top,
        Left,
        Right,
        Bottom,
        None
    }
}
