/*
 * Sort orders: by table name, by writes or reads, or by one then the other.
 */
namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public enum SortByStyle
    {
        TableName = 0,
        Writes = 1,
        Reads = 2,
        WritesReads = 3,
        ReadsWrites = 4,
    }
}
