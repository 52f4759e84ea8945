/*
 * Anything that holds a reference object view model.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectViewModelContainer
  {
    IReferenceObjectViewModel ReferenceObjectViewModel { get; }
  }
}
