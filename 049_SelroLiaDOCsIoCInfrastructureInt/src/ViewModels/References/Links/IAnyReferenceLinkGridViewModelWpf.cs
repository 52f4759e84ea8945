/*
 * Declares three grid view model contracts, each initialized from a base IGridViewModel. The first
 * adds assignment actions. The WPF and Avalonia base variants have identical members, and each
 * also creates an IReferenceViewProvider.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References.Links
{
	public interface IAnyReferenceLinkGridViewModelWpf : ISupportAssignmentActions
	{
		void Initialize(IGridViewModel baseGridViewModel);
	}

	public interface IAnyReferenceLinkBaseGridViewModelWpf
	{
		void Initialize(IGridViewModel baseGridViewModel);

		IReferenceViewProvider CreateReferenceViewProvider();
	}

	public interface IAnyReferenceLinkBaseGridViewModelAvalonia
	{
		void Initialize(IGridViewModel baseGridViewModel);

		IReferenceViewProvider CreateReferenceViewProvider();
	}
}
