/*
 * Named representation of a reference, identified by a Guid and typed by
 * ReferenceRepresentationType, wrapping a hierarchical object and giving an integer object id.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Enums.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceRepresentationViewModel
  {
    string Name { get; }
    IHierarchicalDataObjectViewModel Object { get; }
    ReferenceRepresentationType Type { get; }
    Guid Guid { get; }

    int GetObjectId();
  }
}
