/*
 * Dispatches design context events, one event or a read-only list at a time; the async forms take
 * a cancellation token with no default, so callers must pass one.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events
{
    internal interface IDesignContextEventDispatcher
    {
        void Dispatch(IReadOnlyList<DesignContextEvent> events);

        void Dispatch(DesignContextEvent @event);

        Task DispatchAsync(
            IReadOnlyList<DesignContextEvent> events,
            CancellationToken cancellationToken);

        Task DispatchAsync(
            DesignContextEvent @event,
            CancellationToken cancellationToken);
    }
}
