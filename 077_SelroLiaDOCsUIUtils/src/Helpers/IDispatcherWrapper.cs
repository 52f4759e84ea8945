using System;
using System.Windows.Threading;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    /// <summary>
    /// The UI thread's dispatcher as DispatcherHelper uses it: the plain one or one that records
    /// profiling events around each call.
    /// </summary>
    public interface IDispatcherWrapper
    {
        /// <summary>
        /// Whether the dispatcher's thread is still running.
        /// </summary>
        bool IsAlive { get; }

        bool CheckAccess();

        object Invoke(Delegate method, DispatcherPriority priority, params object[] args);

        DispatcherOperation BeginInvoke(Action action, DispatcherPriority priority);

        DispatcherOperation BeginInvoke<T>(Func<T> action, DispatcherPriority priority);

        DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args);
    }
}
