/*
 * Callback type that receives a completed request as a ServerRequestInfo.
 */
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    public delegate void RequestCompleteDelegate(ServerRequestInfo request);
}
