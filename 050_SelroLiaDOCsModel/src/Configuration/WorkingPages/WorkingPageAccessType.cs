/*
 * The same denied/allowed-only choice as DialogPageAccessType, applied to working pages.
 */
namespace SelroLia.DOCs.Model.Configuration.WorkingPages
{
    public enum WorkingPageAccessType
    {
        DeniedForPageUsers,
        AllowedOnlyForPageUsers
    }
}
