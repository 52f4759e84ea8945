/*
 * Chooses which scroll bars show: none, horizontal, vertical or both.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum ScrollBars
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
