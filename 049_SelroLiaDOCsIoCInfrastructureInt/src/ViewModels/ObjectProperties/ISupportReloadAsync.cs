/*
 * Asynchronous reload that a cancellation token can stop.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties
{
    public interface ISupportReloadAsync
    {
        Task ReloadAsync(CancellationToken cancellationToken);
    }
}
