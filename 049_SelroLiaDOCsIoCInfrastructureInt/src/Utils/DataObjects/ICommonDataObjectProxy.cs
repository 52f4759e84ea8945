/*
 * Data object proxy that loads asynchronously with cancellation. It accepts provider proxies
 * through Add, which returns a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects
{
	public interface ICommonDataObjectProxy
	{
		Task LoadAsync(CancellationToken cancellationToken);

		bool Add(ICommonDataProviderProxy dataProvider);
	}
}
