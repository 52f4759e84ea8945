/*
 * Product comparison view model, initialized with an owner view model and a server connection. It
 * has flags that pick which product groups appear and an untyped settings object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IProductsComparisonViewModel : IViewModelWithInitialization
  {
    void Initialize(IViewModel owner, ServerConnection connection);
    bool ShowEqualProducts { get; set; }
    bool ShowDifferentProducts { get; set; }
    bool ShowDeletedInDesignContext { get; set; }
    object ComparisonSettings { get; set; }
  }
}
