/*
 * Builds IDisposable wrappers: one that runs a given action when disposed, and one that disposes a
 * group of items through SafeDisposeMany. SafeDisposeMany disposes every non-null item in array
 * order, collects any exceptions, and rethrows them together as an AggregateException after the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Extensions
{
    public static class DisposableExtensions
    {
        public static IDisposable DoOnDispose(Action action) =>
            new DoOnDisposeImpl(action);

        public static IDisposable Combine(params IDisposable[] items) =>
            new CombinedDisposable(items);

        /// <summary>
        /// Items from second follow those from first in the array, so they are disposed after them.
        /// </summary>
        public static IDisposable Combine(this IDisposable first, params IDisposable[] second) =>
            new CombinedDisposable(first.AsEnumerable().Concat(second).ToArray());

        class DoOnDisposeImpl : IDisposable 
        {
            public DoOnDisposeImpl(Action action) { _action = action; }

            public void Dispose() => _action();

            private readonly Action _action;
        }

        private class CombinedDisposable : IDisposable
        {
            private readonly IDisposable[] _disposables;
            public CombinedDisposable(IDisposable[] disposables) => _disposables = disposables;
            public void Dispose() => _disposables.SafeDisposeMany();
        }

        // Не бросает исключения при дисповании, а аггрегирует их и бросает вместе
        public static void SafeDisposeMany(params IDisposable[] disposables)
        {
            // With exactly one item, its exception propagates unchanged rather than wrapped in an
            // AggregateException; a null single item is skipped.
            if (disposables.Length == 1) // in case of one - we do not need auxiliary Lists
            {
                disposables[0]?.Dispose();
                return;
            }

            // Stays null unless some Dispose throws, so an empty array or a fully successful run
            // allocates no list and throws nothing.
            List<Exception> exceptions = null;
            for (int i = 0; i < disposables.Length; ++i)
            {
                try
                {
                    disposables[i]?.Dispose();
                }
                catch (Exception ex)
                {
                    (exceptions ?? (exceptions = new List<Exception>())).Add(ex);
                }
            }

            // After all disposables - we throw list if it's not empty
            if (exceptions != null)
            {
                throw new AggregateException(exceptions);
            }
        }

        public static void SafeDisposeMany(this IEnumerable<IDisposable> disposables) => SafeDisposeMany(disposables.ToArray());
    }
}
