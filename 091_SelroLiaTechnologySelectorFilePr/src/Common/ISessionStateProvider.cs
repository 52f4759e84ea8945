/*
 * Per-session state contracts: an observer exposes its session id and receives state changes;
 * Subscribe returns an IDisposable handle.
 */
using System;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.Common
{
    public interface ISessionStateObserver<TState>
    {
        Guid SessionId { get; }

        void OnStateChanged(TState state);
    }

    public interface ISessionStateProvider<TState>
    {
        IDisposable Subscribe(ISessionStateObserver<TState> observer);
    }
}
