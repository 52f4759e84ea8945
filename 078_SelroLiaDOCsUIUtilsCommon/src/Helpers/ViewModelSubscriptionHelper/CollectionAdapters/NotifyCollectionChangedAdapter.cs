/*
 * Turns INotifyCollectionChanged events into CollectionChangedArgs for a handler. Subscribe
 * returns an EventWrapper that attaches through one static weak event manager shared by all
 * wrappers, translates each event and detaches on Dispose.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters
{
    internal class NotifyCollectionChangedAdapter : ICollectionChangedAdapter<INotifyCollectionChanged>
    {
        /// <summary>
        /// The last two lambdas attach and detach the handler on CollectionChanged.
        /// </summary>
        private static readonly WeakEventManagerEx<INotifyCollectionChanged, NotifyCollectionChangedEventHandler, object, NotifyCollectionChangedEventArgs> _manager =
            new WeakEventManagerEx<INotifyCollectionChanged, NotifyCollectionChangedEventHandler, object, NotifyCollectionChangedEventArgs>(
                x => x.OnEvent,
                (x, y) => { x.CollectionChanged += y; },
                (x, y) => { x.CollectionChanged -= y; });

        public IDisposable Subscribe(INotifyCollectionChanged collection, Action<object, CollectionChangedArgs> handler) => new EventWrapper(collection, handler);

        private class EventWrapper : IDisposable
        {
            private readonly INotifyCollectionChanged _collection;
            private readonly Action<object, CollectionChangedArgs> _handler;

            private bool _disposed;

            public EventWrapper(INotifyCollectionChanged collection, Action<object, CollectionChangedArgs> handler)
            {
                _collection = collection;
                _handler = handler;

                // Attaches at construction, so the handler may be called as soon as Subscribe
                // returns.
                _manager.SubscribeEvent(_collection, _collection_CollectionChanged);
            }

            /// <summary>
            /// Events translated to null, such as Move, are dropped without calling the handler.
            /// </summary>
            private void _collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                var args = GetArgs(e);
                if (args == null)
                    return;

                _handler(sender, args);
            }

            /// <summary>
            /// Add, Remove and Replace map NewItems to added and OldItems to removed, and a missing
            /// list becomes empty. Example: replacing A with B gives added [B] and removed [A].
            /// Reset has no item lists, so both lists are empty and both by-memory flags are true.
            /// Any other action value throws.
            /// </summary>
            private CollectionChangedArgs GetArgs(NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        var oldItems = e.OldItems?.Cast<object>().ToList();
                        var newItems = e.NewItems?.Cast<object>().ToList();
                        return new CollectionChangedArgs(newItems, oldItems);
                    case NotifyCollectionChangedAction.Move:
                        return null;
                    case NotifyCollectionChangedAction.Reset:
                        return new CollectionChangedArgs(null, null, true, true);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// The disposed flag makes repeated Dispose calls detach only once.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                    return;

                _disposed = true;

                _manager.UnSubscribeEvent(_collection, _collection_CollectionChanged);
                GC.SuppressFinalize(this);
            }
        }
    }
}
