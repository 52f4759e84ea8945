/*
 * Marks a dialog as built for Windows or for the web.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum DialogType
    {
        Windows,
        Web
    }
}
