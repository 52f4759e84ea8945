/*
 * Forwards every call to one WPF Dispatcher so that DispatcherHelper can reach the UI thread
 * through IDispatcherWrapper; IsAlive, which Initialize reads, tells whether that dispatcher's
 * thread is still running.
 */
using System;
using System.Windows.Threading;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    /// <summary>
    /// Обертка вокруг стандартного диспетчера.
    /// </summary>
    internal class DispatcherWrapper : IDispatcherWrapper
    {
        readonly Dispatcher _dispatcher;

        /// <summary>
        /// The dispatcher must not be null, since every member dereferences it.
        /// </summary>
        public DispatcherWrapper(Dispatcher dispatcher) => _dispatcher = dispatcher;

        public bool IsAlive => _dispatcher.Thread.IsAlive;

        public DispatcherOperation BeginInvoke(Action action, DispatcherPriority priority) =>
            _dispatcher.BeginInvoke(action, priority);

        public DispatcherOperation BeginInvoke<T>(Func<T> action, DispatcherPriority priority) =>
            _dispatcher.BeginInvoke(action, priority);

        public DispatcherOperation BeginInvoke(
            Delegate method, DispatcherPriority priority, params object[] args) => _dispatcher.BeginInvoke(method, priority, args);

        public bool CheckAccess() => _dispatcher.CheckAccess();

        /// <summary>
        /// Unlike BeginInvoke, this blocks the caller until the method has run on the dispatcher
        /// thread.
        /// </summary>
        public object Invoke(Delegate method, DispatcherPriority priority, params object[] args) => _dispatcher.Invoke(method, priority, args);
    }
}
