/*
 * Declares a search layout view model that holds a tree, a grid and a content view model. Its
 * settings go out through ToSettings and come back in through FromSettings as
 * ISearchViewTypeSettingsData.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface ISearchViewModel : ILayoutViewModel, ISupportDefaultCommand
	{
		IReferenceTreeViewModel TreeViewModel { get; }
		IReferenceGridViewModel GridViewModel { get; }
		ILayoutViewModel ContentViewModel { get; }
		bool IsOwnerNavigationBarVisible { get; set; }

		ISearchViewTypeSettingsData ToSettings(CancellationToken token);

		void RestoreOwnerState();
		void SaveOwnerState();
		Task CreateContentViewModel(CancellationToken cancellationToken);
		IDataObjectViewModel GetFocusedObject();
		/// <summary>
		/// reloadColumns is false unless passed. Search returns void, whereas
		/// CreateContentViewModel and FromSettings are awaitable.
		/// </summary>
		void Search(bool reloadData, bool reloadColumns = false);
		Task FromSettings(ISearchViewTypeSettingsData data, CancellationToken cancellationToken);
	}
}
