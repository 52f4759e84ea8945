/*
 * Provider proxy loaded asynchronously from a given data object. It is queried by format name, and
 * both queries take an autoConvert flag.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects
{
	public interface ICommonDataProviderProxy
	{
		Task LoadAsync(object dataObject, CancellationToken cancellationToken);
		bool GetDataPresent(string format, bool autoConvert);
		object GetData(string format, bool autoConvert);
	}
}
