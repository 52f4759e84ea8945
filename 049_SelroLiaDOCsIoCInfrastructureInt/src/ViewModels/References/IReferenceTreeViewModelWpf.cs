/*
 * WPF-side counterpart of the reference tree. Once Initialize gives it the base tree view model,
 * it inserts data according to an insert action, builds insert data proxies, supplies file preview
 * panels and creates reference view and view selection providers.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceTreeViewModelWpf
  {
    void Initialize(IReferenceTreeViewModel baseReferenceTreeViewModel);
    Task<bool> InsertDataObjects(IInsertData insertData, InsertAction insertAction, CancellationToken cancellationToken);
    Task<IInsertData> CreateInsertDataProxy(IInsertData insertData, CancellationToken cancellationToken);
    IPanel GetFilePreviewPanelViewModel(string key, IViewModel owner);

    /// <summary>
    /// Both data-provider methods take an untyped object, so the caller decides what the data
    /// object is.
    /// </summary>
    void AddReferenceObjectDataDataProvider(object dataObject);

    void AddCatalogFolderDataObjectDataProvider(object dataObject);

    IReferenceViewProvider CreateReferenceViewProvider();

    IViewSelectionProvider CreateViewSelectionProvider();
  }
}
