/*
 * Supplies the reference a view works with, identified by object, integer id and Guid. It also
 * gives the parameter group, the prototype mode flag and an initialization flag that callers can
 * set.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using System;
using SelroLia.DOCs.Model.Structure;
using System.Threading.Tasks;
using System.Threading;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceDataProvider
  {
    Reference Reference { get; }
    int ReferenceId { get; }
    bool PrototypeMode { get; }
    ParameterGroup ParameterGroup { get; }
    Guid ReferenceGuid { get; }
    bool IsInitialized { get; set; }

    void ChangeReference(Reference reference);
    bool HasAnyLinkToFiles();
    /// <summary>
    /// The file-link check comes in a blocking form and a ValueTask form, and only the second one
    /// can be cancelled.
    /// </summary>
    ValueTask<bool> HasAnyLinkToFilesAsync(CancellationToken token);
    bool GetHasReferenceHierarchy();
    bool LinkBelongsToConfigurationSettings(ComplexHierarchyLink link);
  }
}
