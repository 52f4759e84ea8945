/*
 * Contract for a server task run synchronously against a settable database gateway. A task exposes
 * a rating, parameters and markers, and checks whether another task can replace it or merge with
 * it.
 */
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    public interface IServerTask
    {
        bool CanExecute { get; }

        long TaskMarker { get; }

        ConcurrentHashSet<long> TaskMarkers { get; }

        DatabaseGateway Database { get; set; }

        int Rating { get; set; }

        ServerTaskParams TaskParams { get; }

        bool CanBeReplacedBy( IServerTask task );

        bool CanBeMergedWith( IServerTask task );

        void RunSynchronously();
    }
}
