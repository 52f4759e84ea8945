/*
 * Places a group element before or after its text, or uses Default.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum GroupElementLocation
    {
        Default,
        BeforeText,
        AfterText,
    }
}
