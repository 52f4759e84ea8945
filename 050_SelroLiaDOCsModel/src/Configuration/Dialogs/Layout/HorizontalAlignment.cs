/*
 * Layout alignment with Default at 0 and Near/Far in place of Left/Right.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum HorizontalAlignment
    {
        Default,
        Near,
        Center,
        Far
    }
}
