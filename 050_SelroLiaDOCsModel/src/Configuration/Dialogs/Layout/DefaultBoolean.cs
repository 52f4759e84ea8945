/*
 * Three-state boolean with Default at 0, so an unset field reads as Default, not False.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }
}
