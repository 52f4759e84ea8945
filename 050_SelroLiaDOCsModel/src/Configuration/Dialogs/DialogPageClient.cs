/*
 * Names the client a dialog page targets, with Default at 0.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum DialogPageClient
    {
        Default,
        SelroLiaDOCs,
        SelroLiaDOCsClient
    }
}
