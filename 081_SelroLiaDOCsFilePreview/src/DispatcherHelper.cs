/*
 * Captures one thread's WPF dispatcher in a static field and runs delegates synchronously on it;
 * Initialize must run first on that thread, or each Invoke dereferences a null field.
 */
using System;
using System.Windows.Threading;

namespace SelroLia.DOCsFilePreview
{
    internal static class DispatcherHelper
    {
        private static Dispatcher _dispatcher;

        public static void Initialize()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void Invoke(Action action)
        {
            _dispatcher.Invoke(action);
        }

        public static T Invoke<T>(Func<T> func)
        {
           return _dispatcher.Invoke<T>(func);
        }

        public static bool IsMainDispatcher()
        {
            return _dispatcher == Dispatcher.CurrentDispatcher;
        }
    }
}
