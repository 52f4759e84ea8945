/*
 * Chooses a normal or an incremental export.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public enum ExportMode
    {
        Normal,
        Incremental
    }
}
