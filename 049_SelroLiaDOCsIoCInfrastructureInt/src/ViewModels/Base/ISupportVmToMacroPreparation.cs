/*
 * Prepares an array of reference object view models against a target Filter and reports the
 * outcome as a bool.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportVmToMacroPreparation
    {
        bool PrepareVms(Filter targetFilter, IReferenceObjectViewModel[] vms);
    }
}
