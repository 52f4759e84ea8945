/*
 * Anything that can supply a reference object.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectSource
  {
    ReferenceObject ReferenceObject { get; }
  }
}
