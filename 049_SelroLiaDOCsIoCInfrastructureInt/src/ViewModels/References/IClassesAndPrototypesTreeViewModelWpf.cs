/*
 * Its single member receives the view selection collection and a cancellation token before
 * asynchronous initialization.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface IClassesAndPrototypesTreeViewModelWpf
    {
        void BeforeInitializeAsync(IViewSelectionCollection viewSelections, CancellationToken token);
    }
}
