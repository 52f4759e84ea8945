/*
 * Picks a user control name for a filter column and term view model, and also hands back, through
 * an out parameter, the repository item that goes with it.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Search;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectFilterTemplateProvider
  {
    string GetUserControlName(FilterItemParameter column, IReferenceObjectTermViewModel viewModel, out IRepositoryItem repositoryItem);
  }
}
