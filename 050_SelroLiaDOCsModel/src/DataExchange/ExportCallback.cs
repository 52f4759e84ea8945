/*
 * Reports export messages and progress as counter of totalCount, and returns a bool.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public delegate bool ExportCallback(string[] messages, int counter, int totalCount);
}
