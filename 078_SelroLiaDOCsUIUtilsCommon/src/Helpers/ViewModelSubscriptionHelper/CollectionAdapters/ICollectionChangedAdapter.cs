using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters
{
	/// <summary>
	/// Watches changes of a collection; disposing the result ends the subscription.
	/// </summary>
	public interface ICollectionChangedAdapter<in TCollection>
	{
		IDisposable Subscribe(TCollection collection, Action<object, CollectionChangedArgs> handler);
	}

	/// <summary>
	/// The same for a collection of any type.
	/// </summary>
	public interface ICollectionChangedAdapter
	{
		IDisposable Subscribe(object collection, Action<object, CollectionChangedArgs> handler);
	}
}
