/*
 * Takes a view model at initialization and asynchronously wraps given insert data in another
 * IInsertData, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface IApplicabilityGridViewModelWpf
    {
        void Initialize(IViewModel viewModel);

        Task<IInsertData> CreateInsertDataProxy(IInsertData insertData, CancellationToken cancellationToken);
    }
}
