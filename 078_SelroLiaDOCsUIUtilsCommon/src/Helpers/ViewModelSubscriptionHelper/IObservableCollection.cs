using System.Collections.Generic;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper
{
	/// <summary>
	/// Stands for any ObservableCollection&lt;T&gt; (or a class derived from it) when types are
	/// matched (TypeHelper), so that one collection adapter can serve them all.
	/// </summary>
	public interface IObservableCollection<T> : IEnumerable<T>
	{
	}
}
