/*
 * Supplies a reference view provider for an owner view model.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface IEntrancesTreeViewModelWpf
    {
        IReferenceViewProvider GetViewProvider(IViewModel owner);
    }
}
