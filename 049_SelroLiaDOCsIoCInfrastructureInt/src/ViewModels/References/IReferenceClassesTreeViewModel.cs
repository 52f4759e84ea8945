/*
 * Tree view model that is also a grid view model, exposing the provider of the classes it
 * displays.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceClassesTreeViewModel : ITreeViewModel, IGridViewModel
  {
    IClassesDataProvider DataProvider { get; }
  }
}
