/*
 * Says whether a tooltip's content is plain text or a formula.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum ToolTipType
    {
        Text,
        Formula
    }
}
