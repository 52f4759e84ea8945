using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    /// <summary>
    /// All UI-thread helpers here require one of the Initialize overloads to have run first;
    /// otherwise CheckDispatcher throws InvalidOperationException.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// Gets dispatcher what automatically set for UI thread after call <see cref="Initialize()"/> method.
        /// </summary>
        public static IDispatcherWrapper UIDispatcher { get; private set; }

        public static IDispatcherProfilingControl ProfilingControl { get; private set; }

        /// <summary>
        /// Gets if current thread is runner by <see cref="UIDispatcher"/>.
        /// </summary>
        public static bool IsUIThread => UIDispatcher?.CheckAccess() ?? false;

        #region UI thread methods

        /// <summary>
        /// Run action in UI thread.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            // A null action is a silent no-op here, unlike RunAsync and Run, which pass it on to
            // the dispatcher.
            if (action == null)
                return;
            CheckDispatcher();
            // On the UI thread the action runs inline and at once, so the caller sees its effects
            // before this method returns; from other threads it is only queued.
            if (UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        public static Task CheckBeginInvokeOnUIAsync(Action action)
        {
            if (action == null)
                return Task.CompletedTask;
            CheckDispatcher();
            if (UIDispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            // The returned task completes when the queued action has run on the UI thread.
            return UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal).Task;
        }

        public static async Task CheckBeginInvokeOnUIAsync(Func<Task> action)
        {
            if (action == null)
                return;
            CheckDispatcher();
            // Awaiting the queued DispatcherOperation completes when the outer delegate returns
            // its Task, so that inner Task is awaited after it.
            if (UIDispatcher.CheckAccess())
                await action();
            else
            {
                var op = UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                await op;
                await (Task)op.Result;
            }
        }

        private static void CheckDispatcher()
        {
            if (UIDispatcher == null)
            {
                StringBuilder sb = new StringBuilder("The DispatcherHelper is not initialized.");
                sb.AppendLine();
                sb.Append("Call DispatcherHelper.Initialize() in the static App constructor.");
                throw new InvalidOperationException(sb.ToString());
            }
        }

        /// <summary>
        /// Executes an action on the UI thread asynchronously.
        /// </summary>
        public static DispatcherOperation RunAsync(Action action)
        {
            CheckDispatcher();
            return UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Executes an action on the UI thread asynchronously.
        /// </summary>
        public static DispatcherOperation RunAsync(Action action, DispatcherPriority priority)
        {
            CheckDispatcher();
            return UIDispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// Executes an action on the UI thread asynchronously.
        /// </summary>
        public static DispatcherOperation RunAsync<T>(Func<T> action)
        {
            CheckDispatcher();
            return UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Executes an action on the UI thread synchronously.
        /// </summary>
        public static void Run(Action action)
        {
            CheckDispatcher();
            if (UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Blocks the calling thread until the UI thread runs the action; calling this from
                // a thread the UI thread is itself waiting on would deadlock.
                var op = UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                op.Wait();
            }
        }

        /// <summary>
        /// Executes an action on the UI thread synchronously.
        /// </summary>
        public static T Run<T>(Func<T> action)
        {
            CheckDispatcher();
            if (UIDispatcher.CheckAccess())
            {
                return action();
            }
            else
            {
                var op = UIDispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                op.Wait();
                // The dispatcher returns the delegate result as object, so it is cast back to T
                // here.
                return (T)op.Result;
            }
        }

        /// <summary>
        /// Executes an action on the UI thread synchronously.
        /// </summary>
        public static void RunInUIThread(Action action)
        {
            // Off the UI thread this only queues at Background priority and returns at once, so
            // despite the summary the call is synchronous only on the UI thread.
            if (IsUIThread) action();
            else
                RunAsync(
                        () =>
                        {
                            action();
                        },
                        DispatcherPriority.Background);
        }

        #endregion

        /// <summary>
        /// Initializes DispatcherHelper class. This method should call in the static App constructor file.
        /// </summary>
        public static void Initialize()
        {
            // Reinitializes when there is no live dispatcher, or when the current one supports
            // profiling, so a parameterless call replaces a profiling wrapper with a plain one.
            if (UIDispatcher?.IsAlive == true && !(ProfilingControl?.IsSupportProfiling ?? false)) return;
            (UIDispatcher, ProfilingControl) = DispatcherWrapperFactory.Create(null);
        }

        /// <summary>
        /// Initializes DispatcherHelper class. This method should call in the static App constructor file.
        /// </summary>
        public static void Initialize(ProfilingOptions profilingOptions)
        {
            // The mirror rule: a live wrapper is kept only if it already supports profiling;
            // otherwise a profiling-capable one is created.
            if (UIDispatcher?.IsAlive == true && ProfilingControl?.IsSupportProfiling == true) return;
            (UIDispatcher, ProfilingControl) = DispatcherWrapperFactory.Create(profilingOptions);
        }

        /// <summary>
        /// Replaces only the dispatcher; ProfilingControl keeps its previous value, which may be
        /// null, and the other Initialize overloads treat a null value as not supporting
        /// profiling.
        /// </summary>
        public static void Initialize(IDispatcherWrapper dispatcher) => UIDispatcher = dispatcher;
    }
}
