/*
 * Marks a working page as built for Windows or for the web.
 */
namespace SelroLia.DOCs.Model.Configuration.WorkingPages
{
    public enum WorkingPageType
    {
        Windows,
        Web
    }
}
