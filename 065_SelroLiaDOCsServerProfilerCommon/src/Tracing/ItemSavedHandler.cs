/*
 * Callback type that receives a single ServerRequestInfo item.
 */
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    public delegate void ItemSavedDelegate(ServerRequestInfo item);
}
