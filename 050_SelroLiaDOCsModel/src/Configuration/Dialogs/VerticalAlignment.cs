/*
 * Dialog vertical alignment including Stretch, matching Dialogs.HorizontalAlignment.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }
}
