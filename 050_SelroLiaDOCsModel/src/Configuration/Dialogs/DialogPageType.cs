/*
 * Marks a dialog page as a user, system or external page.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum DialogPageType
    {
        User,
        System,
        External
    }
}
