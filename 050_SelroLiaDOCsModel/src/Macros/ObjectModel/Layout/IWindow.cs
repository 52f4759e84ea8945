/*
 * Window handle for macros. Items can be found or reloaded by name or by predicate, or the whole
 * window can be reloaded; the async forms take an optional cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	public interface IWindow
	{
		string Name { get; }

		void ReloadItem(string name);

		ILayoutItem FindItem(string name);

		void Reload();

		Task ReloadAsync(CancellationToken token = default);

		void ReloadItems(Predicate<ILayoutItem> layoutItemPredicate);

		Task ReloadItemsAsync(Predicate<ILayoutItem> layoutItemPredicate, CancellationToken token = default);
	}
}
