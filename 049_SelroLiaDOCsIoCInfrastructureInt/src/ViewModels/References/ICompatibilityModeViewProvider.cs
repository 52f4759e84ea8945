/*
 * Decides, per window Guid and connection, whether to open in compatibility mode. It also
 * asynchronously creates a reference object view model in that mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface ICompatibilityModeViewProvider
    {
        bool OpenInCompatibilityMode(Guid windowId, ServerConnection connection);

        Task<IReferenceObjectViewModel> CreateObjectViewModelInCompatibilityModeAsync(ICreatingReferenceObjectArgs creatingObjectArgs, IReferenceDataProvider dataProvider, CancellationToken cancellationToken);
    }
}
