using System.Windows.Threading;
using SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    /// <summary>
    /// Makes the wrapper of the calling thread's dispatcher: with profiling options, the tracing
    /// wrapper and its profiler; without, the plain wrapper and a control that does not profile.
    /// </summary>
    internal static class DispatcherWrapperFactory
    {
        public static (IDispatcherWrapper, IDispatcherProfilingControl) Create(ProfilingOptions profilingOptions)
        {
            var dispatcher = new DispatcherWrapper(Dispatcher.CurrentDispatcher);
            if (profilingOptions == null)
                return (dispatcher, new NoProfilingControl());

            return TracingDispatcherFactory.Create(dispatcher, profilingOptions);
        }

        private sealed class NoProfilingControl : IDispatcherProfilingControl
        {
            public bool IsSupportProfiling => false;
        }
    }
}
