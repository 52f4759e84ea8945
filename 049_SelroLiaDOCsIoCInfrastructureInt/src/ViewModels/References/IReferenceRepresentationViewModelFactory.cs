/*
 * Builds representation view models, either around a given hierarchical data object or, with no
 * argument, as a default one.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceRepresentationViewModelFactory
  {
    IReferenceRepresentationViewModel CreateRepresentation(IHierarchicalDataObjectViewModel referenceEntryViewModel);

    IReferenceRepresentationViewModel CreateDefault();
  }
}
