/*
 * Declares a disposable server that holds a ServiceServer channel, raises an event with each
 * cancelled request id, answers cancellation checks and removes per-request readers.
 */
using System;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
    public interface IWcfServer : IDisposable
    {
        ServiceServer Channel { get; }

        event Action<Guid> OnRequestCancelled;

        bool IsCancelled(Guid requestId);

        void RemoveReader(Guid requestId);
    }
}
