/*
 * Names a side for placement, with Default at 0 as the unset value.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum Location
    {
        Default,
        Left,
        Right,
        Top,
        Bottom
    }
}
