/*
 * Exposes a typed collection adapter through the non-generic ICollectionChangedAdapter by casting
 * the incoming object to T and forwarding the subscription; a non-T argument makes the cast throw.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters
{
    internal sealed class CollectionChangedAdapterWrapper<T> : ICollectionChangedAdapter
    {
        private readonly ICollectionChangedAdapter<T> _adapter;

        public CollectionChangedAdapterWrapper(ICollectionChangedAdapter<T> adapter)
        {
            _adapter = adapter;
        }

        public IDisposable Subscribe(object collection, Action<object, CollectionChangedArgs> handler)
        {
            var obj = (T)collection;
            return _adapter.Subscribe(obj, handler);
        }
    }
}
