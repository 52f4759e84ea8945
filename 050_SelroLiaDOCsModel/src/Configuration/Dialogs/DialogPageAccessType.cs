/*
 * Sets whether the users listed for a dialog page are denied access or are the only ones allowed.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum DialogPageAccessType
    {
        DeniedForPageUsers,
        AllowedOnlyForPageUsers
    }
}
