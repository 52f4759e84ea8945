/*
 * View model for one reference object entry. It adds the entry's hierarchy link, grouped and full
 * sets of hierarchy links, its object instance and flags for applicability changes and conflicts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectViewModel : IReferenceEntryViewModel, IReferenceObjectSource
  {
    /// <summary>
    /// The grouped links come as a read-only collection, while the full set can only be enumerated.
    /// </summary>
    ReadOnlyCollection<ComplexHierarchyLink> GroupedHierarchyLinks { get; }
    IEnumerable<ComplexHierarchyLink> AllHierarchyLinks { get; }
    bool CanGroup { get; set; }
    ComplexHierarchyLink HierarchyLink { get; }
    ReferenceObjectInstance ObjectInstance { get; }
    bool ApplicabilityChanged { get; set; }
    bool ApplicabilityConflict { get; set; }

    bool HasLinkedFiles();

    bool CanAddHierarchyLink(ComplexHierarchyLink link);
    void ChangeHierarchyLink(ComplexHierarchyLink link);
  }
}
