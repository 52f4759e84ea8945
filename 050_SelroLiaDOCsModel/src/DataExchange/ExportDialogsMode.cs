/*
 * Chooses which dialogs to export: none, client dialogs, web dialogs or all.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public enum ExportDialogsMode
    {
        None,
        ClientDialogs,
        WebDialogs,
        All
    }
}
