/*
 * Reports the license id, maximum count, accessible count and connection count. hostId defaults to
 * 0.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Server.DatabaseObjects
{
    public interface IProductUsage
    {
        LicenseId License { get; }
        int GetAccessibleCount();
        int MaxCount { get; }
        int GetConnectionCount(int hostId = 0);
    }
}
