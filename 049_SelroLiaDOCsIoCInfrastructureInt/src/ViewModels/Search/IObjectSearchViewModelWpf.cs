/*
 * WPF object search view model initialized from a base grid view model. It creates process command
 * and report providers and fills a data object passed as plain object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IObjectSearchViewModelWpf
	{
		void Initialize(IGridViewModel baseViewModel);
		IProcessCommandProvider CreateProcessCommandProvider();
		IReportProvider CreateReportProvider();
		void FillDataObject(object dataObject);
	}
}
