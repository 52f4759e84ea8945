/*
 * Passes calls through to a WPF Dispatcher and counts each BeginInvoke or Invoke call in a private
 * counter. CheckAccess and IsAlive report on the dispatcher and its thread without counting. The
 * internal members are visible to the unit-test assembly named in the attribute below.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("SelroLia.DOCs.InstanceFinder.Wpf.UnitTest")]

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
    public class DispathcerWrapper
    {
        public DispathcerWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// True while the thread that owns the dispatcher is still running.
        /// </summary>
        internal bool IsAlive => _dispatcher.Thread.IsAlive;

        public DispatcherOperation BeginInvoke(Delegate action)
        {
            Trace();

            return _dispatcher.BeginInvoke(action);
        }

        internal DispatcherOperation BeginInvoke(Delegate action, DispatcherPriority priority)
        {
            Trace();
            return _dispatcher.BeginInvoke(action, priority);
        }

        internal DispatcherOperation BeginInvoke(Delegate method, object[] args)
        {
            Trace();
            return _dispatcher.BeginInvoke(method, args);
        }

        internal bool CheckAccess()
        {
            return _dispatcher.CheckAccess();
        }

        internal object Invoke(Delegate method, object[] args)
        {
            Trace();
            return _dispatcher.Invoke(method, args);
        }

        /// <summary>
        /// Called first by each invoke overload, so the counter grows once per queued or
        /// synchronous call.
        /// </summary>
        void Trace()
        {
            ++_invokeCnt;
        }

        private int _invokeCnt;

        private Dispatcher _dispatcher;
    }
}
