/*
 * Binds an implementation to a base IGridViewModel and a server connection.
 */
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;

public interface IInitializableGridViewModel
{
    void Initialize(IGridViewModel baseGridViewModel, ServerConnection connection);
}
