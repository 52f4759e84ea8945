/*
 * Adapts a plain delegate to ITimerAction by invoking it on each Run.
 */
using System;

namespace SelroLia.DOCs.Common.Helpers.Timers
{
    public class DelegateTimerAction : ITimerAction
    {
        private readonly Action _action;

        public DelegateTimerAction(Action action)
        {
            _action = action;
        }

        public void Run()
        {
            _action();
        }
    }
}
