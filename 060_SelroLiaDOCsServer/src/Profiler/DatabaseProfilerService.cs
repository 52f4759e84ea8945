/*
 * Forwards each profiler request record from the database layer to ProfilerServerImpl.Push and
 * adds nothing of its own.
 */
using SelroLia.DOCs.Database.Profiler;

namespace SelroLia.DOCs.Server.Profiler
{
    class DatabaseProfilerService : IDatabaseProfilerService
    {
        public void Push(SelroLia.DOCs.Database.Profiler.RequestInfo request)
        {
            ProfilerServerImpl.Push(request);
        }
    }
}
