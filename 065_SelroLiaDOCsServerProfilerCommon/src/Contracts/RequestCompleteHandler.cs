/*
 * Callback type that receives the profiler service and the raw RequestInfo of a completed request.
 */
using SelroLia.DOCs.Database.Profiler;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public delegate void RequestCompleteDelegate(ServerProfilerService profiler, RequestInfo requestInfo);
}
