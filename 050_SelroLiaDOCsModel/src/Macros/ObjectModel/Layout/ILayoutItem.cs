/*
 * A named window element that can be reloaded synchronously, or asynchronously with a cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	public interface ILayoutItem
	{
		string Name { get; }

		void Reload();

		Task ReloadAsync(CancellationToken token);
	}
}
